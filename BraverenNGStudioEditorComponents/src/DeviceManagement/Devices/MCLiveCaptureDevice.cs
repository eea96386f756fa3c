namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
    /// <summary>
    /// The multicam live capture add-on shown as a source: choosing it starts the add-on (a
    /// program of its own), so it has no items of its own.
    /// </summary>
    public class MCLiveCaptureDevice : VirtualDevice
    {
        public MCLiveCaptureDevice(string name, string identifier)
            : base(name, identifier)
        {
        }

        public override DeviceGroup Group
        {
            get { return DeviceGroup.VirtualDeviceGroup; }
        }

        public override Api.Import.DeviceManagement.DeviceType Type
        {
            get { return Api.Import.DeviceManagement.DeviceType.MCLiveCapture; }
        }

        public override bool OnlyItemsWorkable
        {
            get { return false; }
        }
    }
}
