/*
 * Grab-frame detector variant that reports the stop-motion device type and holds a stop-motion
 * device instead of the grab-frame one.
 */
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using System.Text;
using Braveren.LocalizationTools;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors
{
    public class StopMotionDetector : GrabFrameDevicesDetector
    {
        public override DeviceType DeviceType
        {
            get { return DeviceType.StopMotion; }
        }

        public StopMotionDetector(PinnacleDeviceDetector pinnacleDetector)
            : base(pinnacleDetector)
        {
            // Replaces the device built by the base constructor. That base-built device has
            // already subscribed to this detector's DeviceChanged.
            _device = new StopMotionDevice(
                LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors.GrabFrameDevicesDetector.StopMotion"), 
                "fa34abd0-8a9b-4c76-8874-a7f7549ad372", this);
        }
    }
}
