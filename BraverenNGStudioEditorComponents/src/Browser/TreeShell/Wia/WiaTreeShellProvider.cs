/*
 * Supplies the browser tree for one WIA device. It builds a two-level root: a localized label node
 * with an empty identifier holds a single drive node, which is named after the device and has the
 * identifier "root". It also turns WiaImportRecords into import objects bound to the same device.
 * The device is stored before Reload runs, so InitRootFolderItem can read it.
 */
using System.Linq;
using System.Text;
using Braveren.LocalizationTools;
using Braveren.NGStudio.EditorComponents.Import.Device.Wia;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.ThumbnailGenerator.Wia;

namespace Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.Wia
{
    internal class WiaTreeShellProvider : TreeShellProvider
    {
        #region members
        private readonly WiaDevice _device;
        #endregion

        #region constructor
        public WiaTreeShellProvider(WiaDevice device, ImportSourceModel model, bool checkBoxVisible)
            : base("WiaTreeShellProvider", model, checkBoxVisible)
        {
            _device = device;
            Reload();
        }

        #endregion

        #region properties
        protected override FolderItem InitRootFolderItem()
        {
            // The label's resource key depends on the UI mode flag; either way the label node
            // carries no device data.
            string rootText = LocalizationHelper.GetString
            (
                ImportEnvironment.JohanssonUIMode ? 
                "Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.TreeShellHelper.RootText(Johansson)" :
                "Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.TreeShellHelper.RootText(Pacino)"
            );

            // The empty identifier makes LoadImportRecords produce nothing for this label node.
            WiaFolderItem wiaRoot = new WiaFolderItem(
                rootText,
                string.Empty,
                null,
                FolderType.root,
                _device,
                this);


            // The drive type makes the WiaFolderItem constructor skip its root and folder setup,
            // and the identifier "root" is what later device queries receive.
            WiaFolderItem rootItem = new WiaFolderItem(
                _device.Name,
                "root",
                null,
                FolderType.drive,
                _device,
                this);

            wiaRoot.Children.Add(rootItem);
            return wiaRoot;
         }

        /// <summary>
        /// Any record that is not a WiaImportRecord yields null rather than an exception.
        /// </summary>
        public override IImportObject CreateImportObject(ImportRecord record)
        {
            IImportObject importObject = null;
            WiaImportRecord wiaImportRecord = record as WiaImportRecord;
            if (wiaImportRecord != null)
            {
                importObject = new WiaImportObject(wiaImportRecord, _device);
            }

            return importObject;
        }


        public override void RenameItem(FolderItem folderItem, string newName)
        {
            //there is no, operation to change name of file from device
        }
        #endregion
    }
}
