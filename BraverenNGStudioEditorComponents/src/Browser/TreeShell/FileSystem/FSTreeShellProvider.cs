using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;
using Braveren.LocalizationTools;
using Braveren.NGStudio.EditorComponents.Import.Device.Wpd;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;

namespace Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.FileSystem
{
    /// <summary>
    /// Tree provider over the local file system: a synthetic root holding the special folders and
    /// then the drives, each loading its subfolders and media files through FSFolderItem, and
    /// last the portable devices' nodes from their own trees.
    /// </summary>
    public class FSTreeShellProvider : TreeShellProvider
    {
        #region members
        private readonly List<string> _includeDrives;
        private readonly List<string> _excludeDrives;
        private readonly Func<DriveInfo, bool> _driveFilter;
        private readonly List<ISpecialFolder> _specialFolders;
        private readonly Dispatcher _dispatcher;
        #endregion

        #region constructor
        /// <summary>
        /// includeDrives, when given, limits the drives to those listed; excludeDrives leaves the
        /// listed ones out; driveFilter, when given, keeps only the drives it accepts. Drive names
        /// match with or without a trailing separator ("C:" or "C:\").
        /// </summary>
        public FSTreeShellProvider(string id, ImportSourceModel model, bool checkBoxVisible,
            List<string> includeDrives, List<string> excludeDrives, Func<DriveInfo, bool> driveFilter,
            List<ISpecialFolder> specialFolders, Dispatcher dispatcher)
            : base(id, model, checkBoxVisible)
        {
            _includeDrives = includeDrives;
            _excludeDrives = excludeDrives;
            _driveFilter = driveFilter;
            _specialFolders = specialFolders;
            _dispatcher = dispatcher;
            wpdModelList = new List<WpdModel>();
        }
        #endregion

        #region properties
        /// <summary>
        /// The portable devices' models, whose trees are shown beside this one.
        /// </summary>
        public List<WpdModel> wpdModelList { get; set; }
        #endregion

        #region methods
        protected override FolderItem InitRootFolderItem()
        {
            string rootText = LocalizationHelper.GetString
            (
                ImportEnvironment.JohanssonUIMode ?
                "Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.TreeShellHelper.RootText(Johansson)" :
                "Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.TreeShellHelper.RootText(Pacino)"
            );
            FSFolderItem root = new FSFolderItem(rootText, string.Empty, null, FolderType.root, this);

            if (_specialFolders != null)
            {
                foreach (ISpecialFolder specialFolder in _specialFolders)
                {
                    ReportLoading(specialFolder.Path);
                    root.Children.Add(new FSFolderItem(specialFolder.Label, specialFolder.Path, root, FolderType.specialFolder, this));
                }
            }

            foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
            {
                if (IsDriveShown(driveInfo))
                {
                    ReportLoading(driveInfo.Name);
                    root.Children.Add(new FSFolderItem(driveInfo.Name, driveInfo.Name, root, FolderType.drive, this));
                }
            }

            // The portable devices follow the drives. Each device node keeps its own provider, so
            // selecting it sets that device's DisplayedFolder, which ShellControl watches.
            foreach (WpdModel wpdModel in wpdModelList)
            {
                foreach (FolderItem deviceItem in wpdModel.TreeShellProvider.Root.Children)
                {
                    root.Children.Add(deviceItem);
                }
            }
            return root;
        }

        public override IImportObject CreateImportObject(ImportRecord record)
        {
            ImportFileRecord fileRecord = record as ImportFileRecord;
            return (fileRecord == null) ? null : new ImportFileObject(fileRecord);
        }

        /// <summary>
        /// Renames the folder on disk and then the node. Disk errors (access denied, a folder of
        /// that name exists) reach the caller, which reports them.
        /// </summary>
        public override void RenameItem(FolderItem folderItem, string newName)
        {
            if (folderItem == null || folderItem.FolderType != FolderType.folder || string.IsNullOrEmpty(newName))
            {
                return;
            }

            string oldPath = folderItem.Identifier.TrimEnd('\\', '/');
            string newPath = Path.Combine(Path.GetDirectoryName(oldPath), newName.Trim());
            if (oldPath == newPath)
            {
                return;
            }

            try
            {
                Directory.Move(oldPath, newPath);
            }
            catch (Exception)
            {
                // The edited text is bound to the node's name; it goes back to the folder's.
                folderItem.DisplayName = Path.GetFileName(oldPath);
                throw;
            }
            folderItem.Identifier = newPath;
            folderItem.DisplayName = Path.GetFileName(newPath);
            OnFolderRenamed(folderItem);
        }

        private bool IsDriveShown(DriveInfo driveInfo)
        {
            // Floppy drives are left out: reading them stalls the tree.
            if (FileNameUtils.IsFDD(driveInfo.Name))
            {
                return false;
            }
            if (_includeDrives != null && !_includeDrives.Exists(drive => FileNameUtils.CompareDir(drive, driveInfo.Name)))
            {
                return false;
            }
            if (_excludeDrives != null && _excludeDrives.Exists(drive => FileNameUtils.CompareDir(drive, driveInfo.Name)))
            {
                return false;
            }
            return _driveFilter == null || _driveFilter(driveInfo);
        }

        /// <summary>
        /// Tells the subscribers, on the dispatcher's thread, which folder the tree is reading.
        /// </summary>
        private void ReportLoading(string path)
        {
            if (_dispatcher == null || _dispatcher.CheckAccess())
            {
                OnFolderItemsLoading(path);
            }
            else
            {
                _dispatcher.BeginInvoke(new Action<string>(OnFolderItemsLoading), path);
            }
        }
        #endregion
    }
}
