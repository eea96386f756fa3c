using System.Collections.Generic;
using Braveren.NGStudio.EditorComponents.Import.Device.Wpd;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems;

namespace Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.Wpd
{
    /// <summary>
    /// Folder node of a portable device's tree. Its media are the device's files whose folder
    /// identifier is this node's; its subfolders are added by whoever builds the tree, so nothing
    /// is loaded lazily.
    /// </summary>
    public class WpdFolderItem : FolderItem
    {
        #region members
        private readonly IEnumerable<WpdFileDeviceItem> _deviceFiles;
        #endregion

        #region constructor
        public WpdFolderItem(string name, string identifier, FolderItem parent, FolderType folderType,
            IEnumerable<WpdFileDeviceItem> deviceFiles, ITreeShellProvider shellProvider)
            : base(name, identifier, parent, folderType, shellProvider)
        {
            _deviceFiles = deviceFiles;
            ToolTip = name;
            IsSubfoldersLoaded = true;
            FirstLevel = (parent == null) ? this : parent.FirstLevel;
            CheckBoxVisible = (folderType != FolderType.root && shellProvider != null && shellProvider.CheckBoxVisible)
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed;
        }
        #endregion

        #region methods
        /// <summary>
        /// Keeps HasChildren in step with the subfolders added.
        /// </summary>
        protected override void LoadFolderItems()
        {
            HasChildren = _children.Count > 0;
        }

        /// <summary>
        /// The device's files in this folder whose extension is a known asset type.
        /// </summary>
        protected override void LoadImportRecords()
        {
            _importRecords.Clear();
            if (_deviceFiles == null)
            {
                return;
            }
            foreach (WpdFileDeviceItem item in _deviceFiles)
            {
                if (item.ParentIdentifier == Identifier && FileExtHelper.Instance.FileIsAsset(item.Extension))
                {
                    _importRecords.Add(new WpdImportRecord(item, FileExtHelper.Instance.GetFileAssetType(item.Extension)));
                }
            }
        }

        public override void ForceLoadFolderItems()
        {
            LoadFolderItems();
        }
        #endregion
    }
}
