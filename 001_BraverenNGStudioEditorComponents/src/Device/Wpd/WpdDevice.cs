using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Wpd
{
    /// <summary>
    /// A portable device (phone, player) reached through Windows Portable Devices. Its files are
    /// known by their object identifiers on the device.
    /// </summary>
    public class WpdDevice : ImportDevice
    {
        public WpdDevice(string name, string identifier)
            : base(name, identifier)
        {
        }

        public override DeviceType Type
        {
            get { return DeviceType.Wpd; }
        }

        public override DeviceGroup Group
        {
            get { return DeviceGroup.DeviceGroup; }
        }

        public override bool OnlyItemsWorkable
        {
            get { return false; }
        }

        public override ItemActions[] ItemActions
        {
            get { return new ItemActions[] { Api.Import.DeviceManagement.ItemActions.Import }; }
        }

        /// <summary>
        /// Copies the object with this identifier to filePath. The Windows Portable Devices API is
        /// not part of this build and no portable device is ever detected, so nothing is copied
        /// and false is returned.
        /// </summary>
        public bool TransferItem(string identifier, string filePath)
        {
            return false;
        }
    }
}
