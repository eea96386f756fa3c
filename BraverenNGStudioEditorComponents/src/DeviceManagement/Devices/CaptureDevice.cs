/*
 * Abstract base for media devices that also report a capture device type; name and identifier pass
 * to MediaDevice.
 */
namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
    /// <summary> Base class for capture devices </summary>
    public abstract class CaptureDevice : MediaDevice
    {
        public CaptureDevice(string name, string identifier)
            : base(name, identifier)
        {
        }

        public abstract CaptureDeviceType CaptureType { get; }
    }
}
