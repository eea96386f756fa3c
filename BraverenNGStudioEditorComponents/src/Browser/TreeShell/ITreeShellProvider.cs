/*
 * Defines the kinds of folder a tree can hold and the contract a folder-tree provider meets. The
 * provider exposes the root, displayed and last checked folders. It looks up, selects, creates and
 * renames folders, switches items into edit mode, and tracks which folders are checked for import.
 * Events report the start of a check-folder scan, each scanned folder and the end, plus selection
 * changes, renames and item loading.
 */
using System.Collections.Generic;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell
{
    /// <summary>
    /// The first member, root, is zero, so an unset FolderType reads as root.
    /// </summary>
    public enum FolderType
    {
        root,
        drive,
        specialFolder,
        folder,
        dummy,
        /// <summary>
        /// A folder whose checkbox is shown or hidden by itself, not with the tree's.
        /// </summary>
        user
    }

    public interface ITreeShellProvider
    {
        string Id { get; }
        ImportSourceModel SourceModel { get; }
        FolderItem DisplayedFolder { get; set; }
        FolderItem LastCheckedFolder { get; set; }
        FolderItem Root { get; }
        bool IsEditAllowed { get; set; }
        /// <summary>
        /// Exposed together with ForceCancelCreateCheckedList, giving callers both a settable flag
        /// and a method to interrupt building the checked list.
        /// </summary>
        bool StopCreateCheckedList { get; set; }
        string SavedFolder { get; set; }

        void ForceCancelCreateCheckedList();
        List<FolderItem> GetFolderList();
        void Reload();
        /// <summary>
        /// Takes both a path and a first-folder string, and reports its outcome as a bool.
        /// </summary>
        bool SelectFolder(string selectedPath, string firstFolder);
        FolderItem GetFolder(string folderPath);
        FolderItem GetFolder(string identifier, string firstFolder);
        IImportObject CreateImportObject(ImportRecord record);
        /// <summary>
        /// newValue is a nullable bool, so null can be passed as well as true or false. This is the
        /// same type GetDirCheckedStatus reports through checkedStatus.
        /// </summary>
        void SetCheckedItemsForImport(FolderItem startFolder, bool? newValue);
        /// <summary>
        /// Returns two results through out parameters: a nullable checked status, and whether the
        /// directory is empty.
        /// </summary>
        void GetDirCheckedStatus(FolderItem folder, out bool? checkedStatus, out bool directoryEmpty);
        void SetItemInEditMode(FolderItem folderItem);
        void SetItemInEditMode(FolderItem folderItem, int milliseconds);
        void CreateNewFolder(FolderItem parentFolderItem);
        void RenameItem(FolderItem folderItem, string newName);

        bool CheckBoxVisible { get; set; }
        bool IsEnabledSetSpecialCheckItem { get; set; }

        event EventHandlerT<string> CheckFoldersScanStarted;
        event EventHandlerT<string> CheckFolderScaned;
        event EventHandlerT<string> CheckFoldersScanFinished;
        event EventHandlerT<FolderItem> SelectedFolderChanged;
        event EventHandlerT<FolderItem> FolderRenamed;
        event EventHandlerT<string> FolderItemsLoading;

        /// <summary>
        /// Takes the same string payload that the FolderItemsLoading event carries.
        /// </summary>
        void OnFolderItemsLoading(string message);
    }
}
