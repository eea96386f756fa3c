/*
 * Detects the single grab-frame virtual device. GetDevices returns the one device built in the
 * constructor. Change notifications from the given Pinnacle detector are relayed as this
 * detector's DeviceChanged, which the device uses to refresh its list of capture sources. Register
 * and UnRegister do nothing, and Refresh delegates to the Pinnacle detector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.LocalizationTools;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors
{
    public class GrabFrameDevicesDetector : DeviceDetector
    {
        private PinnacleDeviceDetector _pinnacleDetector;
        protected GrabFrameDevice _device;

        public override DeviceType DeviceType
        {
            get { return DeviceType.GrabFrame; }
        }

        public GrabFrameDevicesDetector(PinnacleDeviceDetector pinnacleDetector)
        {
            _pinnacleDetector = pinnacleDetector;
            _pinnacleDetector.DeviceChanged += new EventHandler(OnPinnacleDetector_DeviceChanged);
            // Passing this makes the device subscribe to this detector's DeviceChanged. A subclass
            // constructor may replace _device afterwards.
            _device = new GrabFrameDevice(
                LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors.GrabFrameDevicesDetector.Snapshot"), 
                "fa34abd0-8a9b-4c76-8874-a7f7549ad371", this);
        }

        public override IEnumerable<MediaDevice> GetDevices()
        {
            return new[] { _device };
        }

        public List<MediaDevice> GetPinnacleDevices()
        {
            // A list copy of the Pinnacle detector's devices, taken at the time of the call.
            return _pinnacleDetector.GetDevices().ToList();
        }

        public override void Register()
        {
        }

        public override void UnRegister()
        {
        }

        public override void Refresh()
        {
            _pinnacleDetector.Refresh();
        }

        private void OnPinnacleDetector_DeviceChanged(object sevder, EventArgs e)
        {
            // Raised with this detector as sender, whatever sender the Pinnacle detector used.
            RaiseDeviceChanged(this, EventArgs.Empty);
        }

    }
}
