using System.Collections.Generic;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors
{
    /// <summary>
    /// Implements detector that will search for media assets on all media volumes available in system
    /// </summary>
    public class ScanForMediaDetector : DeviceDetector
    {
        /// <summary>
        /// Only one device instance is ever created, so every call to GetDevices hands out the same
        /// object.
        /// </summary>
        private ScanForMediaDevice _device ;
        /// <summary>
        /// Generator needs a <see cref="VolumeDeviceDetector">VolumeDeviceDetector</see> to detect with volumes to 
        /// get assets from.
        /// </summary>
        /// <param name="volumeDeviceDetector"></param>
        public ScanForMediaDetector(VolumeDeviceDetector volumeDeviceDetector)
        {
            // The device name is looked up once, at construction; a later change of UI language
            // does not rename it.
            _device = new ScanForMediaDevice(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors.ScanForMediaDetector.Scan For Media"), "ScanForMedia", volumeDeviceDetector);
        }
        
        public override DeviceType DeviceType
        {
            get { return DeviceType.ScanForMedia; }
        }

        /// <summary>
        /// Always yields exactly one device, whatever volumes currently exist; the volume detector
        /// is used by the device itself.
        /// </summary>
        public override IEnumerable<MediaDevice> GetDevices()
        {
            return new List<MediaDevice>() {_device};
        }

        /// <summary>
        /// Nothing to register, since the single device does not depend on system notifications.
        /// </summary>
        public override void Register()
        {
            
        }

        public override void UnRegister()
        {
        
        }

        public override void Refresh()
        {
        
        }
    }
}
