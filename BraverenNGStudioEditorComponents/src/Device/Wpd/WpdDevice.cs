using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using PortableDeviceApi;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Wpd
{
    /// <summary>
    /// A portable device (phone, player) reached through Windows Portable Devices. Its files are
    /// known by their object identifiers on the device.
    /// </summary>
    public class WpdDevice : ImportDevice
    {
        private readonly PortableDevice _portableDevice;

        public WpdDevice(string name, string identifier)
            : base(name, identifier)
        {
            _portableDevice = new PortableDevice(identifier);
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
        /// The device's folders and files, as the device lists them now.
        /// </summary>
        public PortableDeviceObject[] GetObjects()
        {
            return _portableDevice.GetObjects();
        }

        /// <summary>
        /// Copies the object with this identifier to filePath; false when it was not copied.
        /// </summary>
        public bool TransferItem(string identifier, string filePath)
        {
            return _portableDevice.TransferObject(identifier, filePath);
        }
    }
}
