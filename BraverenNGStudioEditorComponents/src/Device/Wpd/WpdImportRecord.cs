using System;
using Braveren.AppFramework;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.NGStudio.EditorComponents.Import.Browser.PathRequest;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.ItemDuplicationManagement;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Wpd
{
    /// <summary>
    /// Import record for one file on a portable device; name, size and date come from the file item.
    /// The file is read through a local cached copy.
    /// </summary>
    public class WpdImportRecord : ImportRecord
    {
        private WpdFileDeviceItem _item;

        public WpdImportRecord(WpdFileDeviceItem item, ImportItemAssetType assetType)
            : base(item.Identifier)
        {
            _item = item;
            AssetType = assetType;
            _filePathRequest = new WpdFilePathRequest(item);
        }

        public WpdFileDeviceItem FileDeviceItem
        {
            get { return _item; }
        }

        public override string DisplayName
        {
            get { return _item.Name; }
            set { throw new InvalidOperationException("DisplayName"); }
        }

        public override long Size
        {
            get { return _item.ItemSize; }
        }

        public override DateTime CreateTime
        {
            get { return _item.CreationDateTime; }
        }

        public override string DisplayGroupName
        {
            get { return "Wpd items"; }
            set { throw new InvalidOperationException("DisplayGroupName"); }
        }

        /// <summary>
        /// Duplicated when the current device's container holds this file's folder and object
        /// identifiers.
        /// </summary>
        public override void DeviceDuplicationCheck()
        {
            MediaDevice device = PublicInterface.Get<ICurrentDeviceChanger>().CurrentDevice;
            DeviceDuplicationContainer container = device == null ? null : PublicInterface.Get<IItemDuplicationChanger>().GetDuplicationContainer(device);
            this.IsDuplicated = container != null && container.ItemExist(_item.ParentIdentifier, _item.Identifier);
        }
    }
}
