using System.Collections.Generic;
using Braveren.LocalizationTools;
using Braveren.NGStudio.EditorComponents.Import.Device.Wpd;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using PortableDeviceApi;

namespace Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.Wpd
{
    /// <summary>
    /// Tree provider for a portable device: a synthetic root holding one drive node for the device,
    /// with a folder node per folder object and the file objects as the folders' files, all read
    /// from the device at once when the tree is built.
    /// </summary>
    internal class WpdTreeShellProvider : TreeShellProvider
    {
        #region members
        private readonly WpdDevice _device;
        #endregion

        #region constructor
        public WpdTreeShellProvider(WpdDevice device, ImportSourceModel model, bool checkBoxVisible)
            : base("WpdTreeShellProvider", model, checkBoxVisible)
        {
            // The device must be assigned before Reload, which builds the root from it.
            _device = device;
            Reload();
        }
        #endregion

        #region methods
        protected override FolderItem InitRootFolderItem()
        {
            PortableDeviceObject[] objects = _device.GetObjects();
            List<WpdFileDeviceItem> files = new List<WpdFileDeviceItem>();
            foreach (PortableDeviceObject deviceObject in objects)
            {
                if (!deviceObject.IsFolder)
                {
                    files.Add(new WpdFileDeviceItem(_device, deviceObject.Id, deviceObject.ParentId, deviceObject.Name,
                        deviceObject.Size, deviceObject.DateCreated));
                }
            }

            string rootText = LocalizationHelper.GetString
            (
                ImportEnvironment.JohanssonUIMode ?
                "Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.TreeShellHelper.RootText(Johansson)" :
                "Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.TreeShellHelper.RootText(Pacino)"
            );
            WpdFolderItem root = new WpdFolderItem(rootText, string.Empty, null, FolderType.root, files, this);

            // The drive node stands for the device's own object, whose children are the top-level
            // objects.
            WpdFolderItem deviceItem = new WpdFolderItem(_device.Name, PortableDevice.DeviceObjectId, null,
                FolderType.drive, files, this);
            AddFolders(deviceItem, objects, files);
            root.Children.Add(deviceItem);
            root.ForceLoadFolderItems();
            return root;
        }

        private void AddFolders(WpdFolderItem folder, PortableDeviceObject[] objects, List<WpdFileDeviceItem> files)
        {
            foreach (PortableDeviceObject deviceObject in objects)
            {
                if (deviceObject.IsFolder && deviceObject.ParentId == folder.Identifier)
                {
                    WpdFolderItem child = new WpdFolderItem(deviceObject.Name, deviceObject.Id, folder, FolderType.folder,
                        files, this);
                    AddFolders(child, objects, files);
                    folder.Children.Add(child);
                }
            }
            folder.ForceLoadFolderItems();
        }

        /// <summary>
        /// Returns null for any record that is not a WpdImportRecord.
        /// </summary>
        public override IImportObject CreateImportObject(ImportRecord record)
        {
            WpdImportRecord wpdImportRecord = record as WpdImportRecord;
            return (wpdImportRecord == null) ? null : new WpdImportObject(wpdImportRecord);
        }

        /// <summary>
        /// Does nothing: files on the device are not renamed.
        /// </summary>
        public override void RenameItem(FolderItem folderItem, string newName)
        {
        }
        #endregion
    }
}
