/*
 * Turns one WpdFileDeviceItem into an ImportItem. Size and times are read straight from the item.
 * Duplicates are tracked in the device's duplication container, keyed by the item's folder and
 * object identifiers. Copy waits out a pause and then asks the item to transfer itself.
 */
using System;
using System.Threading;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.ItemDuplicationManagement;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Wpd
{
    /// <summary>
    /// Imports one file of a portable device: the device transfers it to the destination path.
    /// </summary>
    public class WpdItem : ImportItem
    {
        private WpdFileDeviceItem _deviceItem;
        private MediaImportFileMetaData _fileMetaData;

        public WpdItem(WpdDevice device, WpdFileDeviceItem item, ImportSettings settings)
            : base(device, settings)
        {
            _deviceItem = item;
            // The metadata holds only the file size; nothing else about the device file is known
            // before the copy.
            _fileMetaData = new MediaImportFileMetaData();
            _fileMetaData.FileSize = item.ItemSize;
        }

        public override MediaImportFileMetaData FileMetaData
        {
            get { return _fileMetaData; }
        }

        public override ImportItemType ItemType
        {
            get { return ImportItemType.File; }
        }

        public override long Size
        {
            get { return _deviceItem.ItemSize; }
        }

        public override DateTime CreationTime
        {
            get { return _deviceItem.CreationDateTime; }
        }

        public override string FileName
        {
            // Name has no extension and Extension keeps its dot, so "clip" and ".mp4" give
            // "clip.mp4".
            get { return string.Format("{0}{1}", _deviceItem.Name, _deviceItem.Extension); }
        }

        /// <summary>
        /// A file counts as imported when this device's container holds its folder and object
        /// identifiers.
        /// </summary>
        public override bool ItemDuplicationCheck()
        {
            DeviceDuplicationContainer container = this._itemDuplicationChanger.GetDuplicationContainer(this.Device);
            return container != null && container.ItemExist(_deviceItem.ParentIdentifier, _deviceItem.Identifier);
        }

        public override void AddIgnoreDuplicateItem()
        {
            // Records this file's identifiers under the current import file, so that
            // ItemDuplicationCheck finds it afterwards.
            this._itemDuplicationChanger.AddImportedItem(this.Device, _deviceItem.ParentIdentifier, _deviceItem.Identifier,
                                                         this._mediaImportAccess.CurrentImportFile);
        }

        /// <summary>
        /// The object identifier stands for the path: a device file has no file system path.
        /// </summary>
        public override string GetSourceFilePath()
        {
            return _deviceItem.Identifier;
        }

        protected override MediaImportFilePostMetaData Copy()
        {
            // While paused, Copy polls every 20 ms. Cancelling ends the wait, and the copy is then
            // skipped.
            while (this.IsCanceled == false && this.IsPaused == true)
            {
                Thread.Sleep(20);
            }

            // Progress jumps to the full size in one step, and only when the transfer reports
            // success. A failed or cancelled copy leaves the transferred count unchanged.
            if (this.IsCanceled == false && _deviceItem.Transfer(this.GetDestinationFilePath()))
            {
                this.SetTransferedBytesCount(this.Size);
            }
            // The post metadata is empty whether or not the transfer succeeded, so callers cannot
            // learn the outcome from this return value.
            return new MediaImportFilePostMetaData();
        }
    }
}
