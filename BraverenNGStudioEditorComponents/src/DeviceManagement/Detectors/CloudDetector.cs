/*
 * Exposes one fixed cloud media device through the DeviceDetector contract. The device gets its
 * localized name once in the constructor, and each GetDevices call wraps that same instance in a
 * new list. Register, UnRegister and Refresh do nothing, so the reported device set never changes.
 */
using System.Collections.Generic;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors
{
    /// <summary>
    /// Detector for scanning Cloud volume
    /// </summary>
    class CloudDetector : DeviceDetector
    {
        CloudDevice _device;

        public CloudDetector()
        {
            _device = new CloudDevice(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors.CloudDetector.Cloud"), "Cloud");
        }

        public override DeviceType DeviceType
        {
            get { return DeviceType.Cloud; }
        }

        public override IEnumerable<MediaDevice> GetDevices()
        {
            return new List<MediaDevice>() { _device };
        }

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
