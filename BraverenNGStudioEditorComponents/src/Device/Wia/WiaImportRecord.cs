/*
 * Import record for one file on a WIA device. Identity, name, size and creation time all come from
 * the WiaFileDeviceItem. Both display names are read-only, and their setters throw. File paths are
 * requested through a WiaFilePathRequest built from the same item. DeviceDuplicationCheck marks
 * the record as duplicated when the current device's duplication container already holds its
 * parent/self identifier pair.
 */
using System;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.NGStudio.EditorComponents.Import.Browser.PathRequest;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.ItemDuplicationManagement;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Wia
{
    class WiaImportRecord : ImportRecord
    {
        #region mambers
        private WiaFileDeviceItem _item = null;
        #endregion

        #region constructor
        public WiaImportRecord(WiaFileDeviceItem item, ImportItemAssetType assetType)
            : base(item.Identifier)
        {
            _item = item;

            AssetType = assetType;

            // Fills the base-class path request that WiaImportObject.IsMediaLocked later reads.
            _filePathRequest = new WiaFilePathRequest(item);
        }
        #endregion

        #region properties
        public WiaFileDeviceItem FileDeviceItem
        {
            get
            {
                return _item;
            }
        }

        public override string DisplayName
        {
            get
            {
                return _item.Name;
            }

            set
            {
                // Renaming is refused, since the name always comes from the device item.
                throw new InvalidOperationException("DisplayName");
            }
        }

        public override long Size
        {
            get
            {
                return _item.ItemSize;
            }
        }

        public override DateTime CreateTime
        {
            get { return _item.CreationDateTime; }
        }

        public override string DisplayGroupName
        {
            get
            {
                // The same group name is used for every WIA record.
                return "Wia items";
            }
            set
            {
                throw new InvalidOperationException("DisplayGroupName");
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Without a current device or a duplication container, the record ends up not duplicated;
        /// the flag is always overwritten.
        /// </summary>
        public override void DeviceDuplicationCheck()
        {
            ICurrentDeviceChanger changer = PublicInterface.Get<ICurrentDeviceChanger>();
            IItemDuplicationChanger itemChanger = PublicInterface.Get<IItemDuplicationChanger>();

            MediaDevice device = changer.CurrentDevice;

            bool isDuplicated = false;
            if (device != null)
            {
                var container = itemChanger.GetDuplicationContainer(device);
                if (container != null)
                {
                    string selfId = FileDeviceItem.Identifier;
                    string parentId = this.FileDeviceItem.ParentIdentifier;

                    // The lookup key is the parent identifier plus the item's own identifier, so
                    // the same file under another parent counts as a different item.
                    isDuplicated = container.ItemExist(parentId,selfId);
                }
            }

            this.IsDuplicated = isDuplicated;
        }
        #endregion 
    }
}
