/*
 * Builds the folder nodes of a WIA device's browser tree and fills them from the WiaDevice on
 * demand. The constructor sets up each node by its folder type. A root node counts as already
 * loaded and hides its checkbox. A folder node takes FirstLevel from its parent and its checkbox
 * visibility from the shell provider, and gets a placeholder child when the device reports
 * subfolders. LoadFolderItems swaps that placeholder for real nodes built with the same device and
 * provider. LoadImportRecords builds records only for files whose extension counts as an asset.
 */
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.Device.Wia;

namespace Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.Wia
{
    class WiaFolderItem : FolderItem
    {
        #region members
        /// <summary>
        /// Null on placeholder children, so only real folder, drive and root nodes can reach the
        /// device calls.
        /// </summary>
        private WiaDevice _device = null;
        #endregion

        #region constructor

        public WiaFolderItem(string name, string identifier, FolderItem parent, FolderType folderType, WiaDevice device, ITreeShellProvider shellProvider)
            : base(name, identifier, parent, folderType, shellProvider)
        {
            _device = device;
            this.ToolTip = name;

            if (this.FolderType == FolderType.root)
            {
                IsSubfoldersLoaded = true;
                CheckBoxVisible = System.Windows.Visibility.Collapsed;
                FirstLevel = this;
            }


            // Drive and dummy nodes match neither branch and keep whatever the base class sets.
            if (this.FolderType == FolderType.folder)
            {
                // A folder with no parent becomes its own FirstLevel; otherwise every descendant
                // shares its ancestor's FirstLevel.
                FirstLevel = (parent == null) ? this : parent.FirstLevel;

                if (ShellProvider.CheckBoxVisible)
                    CheckBoxVisible = System.Windows.Visibility.Visible;
                else
                    CheckBoxVisible = System.Windows.Visibility.Collapsed;

                {
                    // Each folder node built asks the device once whether it has subfolders, so
                    // building N children costs N device queries.
                    HasChildren = _device.IsChildFolderExist(this.Identifier);

                    if (HasChildren)
                    {
                        IsSubfoldersLoaded = false;
                        // The placeholder has type dummy and a null device and provider, so its
                        // own constructor skips both branches and never touches the device.
                        this._children.Add(new WiaFolderItem("dummy", "dummy", this, FolderType.dummy, null, null));
                    }
                    else
                    {
                        IsSubfoldersLoaded = true;
                    }
                }
            }
        }
        #endregion
        
        #region methods
        /// <summary>
        /// Rebuilds the child list from scratch, replacing any placeholder. A null or empty device
        /// result leaves the node with no children.
        /// </summary>
        protected override void LoadFolderItems()
        {
            this._children.Clear();

            var folderDeviceItems = _device.GetFolderDeviceItems(Identifier);

            if (folderDeviceItems != null && folderDeviceItems.Length > 0)
            {
                foreach(var item in folderDeviceItems)
                {

                    FolderItem wiaFolderItem = new WiaFolderItem(item.Name, item.Identifier, this, FolderType.folder, _device, this.ShellProvider);

                    this._children.Add(wiaFolderItem);
                }
            }
        }

        /// <summary>
        /// An empty Identifier, as on the root node, yields no records. Files whose extension is
        /// not an asset type are skipped, so three files of which one is an asset give one record.
        /// </summary>
        protected override void LoadImportRecords()
        {
            this._importRecords.Clear();

            if (Identifier != string.Empty)
            {
                var fileDeviceItems = _device.GetFileDeviceItems(Identifier);

                if (fileDeviceItems.Length > 0)
                {
                    ImportRecord importRecord;

                    foreach (var item in fileDeviceItems)
                    {
                        if (FileExtHelper.Instance.FileIsAsset(item.Extension))
                        {
                            var assetType = FileExtHelper.Instance.GetFileAssetType(item.Extension);

                            importRecord = new WiaImportRecord(((Import.DeviceManagement.DeviceItems.WiaFileDeviceItem)item), assetType);
                            _importRecords.Add(importRecord);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing for WIA nodes; children load only through LoadFolderItems.
        /// </summary>
        public override void ForceLoadFolderItems()
        {
            return;
        }
        #endregion
    }
}
