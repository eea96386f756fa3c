/*
 * Represents one folder on a WIA device. It is built either from a WIA item, taking the item's ID
 * and "Item Name" property, or from a given identifier and name, such as RootIdentifier.
 */
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using WIA;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems
{
    public class WiaFolderDeviceItem : FolderDeviceItem
    {
        /// <summary>
        /// Matches the literal "root" that WiaDevice uses to mean the device's top-level items.
        /// </summary>
        public const string RootIdentifier = "root";
        private readonly WiaDevice _wiaDevice;

        public WiaFolderDeviceItem(WiaDevice device, IItem item)
        {
            _wiaDevice = device;
            // This constructor fills the fields directly, with an empty child list, instead of
            // calling the base constructor that takes an identifier and name.
            _children = new System.Collections.Generic.List<DeviceItem>();
            _identifier = item.ItemID;
            _name = (string) WiaDevice.GetPropertyValue(item.Properties, "Item Name");
        }

        public WiaFolderDeviceItem(WiaDevice device, string identifier, string name)
            : base(identifier, name)
        {
            _wiaDevice = device;
        }

        public override DeviceType DeviceType
        {
            get { return DeviceType.Wia; }
        }
    }
}
