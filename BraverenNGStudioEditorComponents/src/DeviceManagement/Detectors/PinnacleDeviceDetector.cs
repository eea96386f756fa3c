/*
 * Keeps a list of PinnacleDevice objects in step with the devices CaptureManager2 reports.
 * Register hooks WM_DEVICECHANGE and syncs once. Refresh syncs on demand, and the hook syncs when
 * a capture-class interface arrives or is removed. The list is locked both for syncing and for
 * taking snapshots. DeviceChanged is raised after the lock is released, and only when a device was
 * added or removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Hook;
using CyriRel;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors
{
    /// <summary>
    /// Lists the capture devices that the capture engine reports, and lists them again when a
    /// capture device interface arrives or is removed.
    /// </summary>
    public class PinnacleDeviceDetector : DeviceDetector
    {
        // KSCATEGORY_CAPTURE, the interface class of capture devices.
        private static readonly Guid CaptureInterfaceClass = new Guid("65E8773D-8F56-11D0-A3B9-00A0C9223196");

        protected Win32Hook _hook;

        /// <summary>
        /// The list also serves as the lock object for GetDevices and UpdateDevices.
        /// </summary>
        private List<PinnacleDevice> _devices = new List<PinnacleDevice>();

        public PinnacleDeviceDetector(Win32Hook hook)
        {
            _hook = hook;
        }

        public override DeviceType DeviceType
        {
            get
            {
                return DeviceType.PinnacleCaptureArray;
            }
        }

        public override IEnumerable<MediaDevice> GetDevices()
        {
            lock (_devices)
            {
                // Callers get a copy taken under the lock, so a later sync cannot change what they
                // iterate.
                return _devices.Cast<MediaDevice>().ToList();
            }
        }

        public override void Register()
        {
            // Unregistering first means repeated Register calls do not add the handler twice.
            UnRegister();
            _hook.AddHandler(Win32Import.WM_DEVICECHANGE, OnDeviceChanging);
            UpdateDevices();
        }

        public override void UnRegister()
        {
            _hook.RemoveHandler(Win32Import.WM_DEVICECHANGE, OnDeviceChanging);
        }

        public override void Refresh()
        {
            UpdateDevices();
        }

        /// <summary>
        /// Devices still reported keep their instance; a device no longer reported raises
        /// Disconnecting (a running capture stops) and is disposed.
        /// </summary>
        private void UpdateDevices()
        {
            bool changed = false;

            lock (_devices)
            {
                // Every known device starts out as gone and is struck off when the engine reports
                // it again. Known A and B with reported B and C keep B, create C, and disconnect
                // and dispose A.
                List<PinnacleDevice> gone = new List<PinnacleDevice>(_devices);
                foreach (GalrozaDeviceInfo info in CaptureManager2.GetDevices())
                {
                    // Devices are matched by comparing Identifier with the engine's id as a
                    // string.
                    PinnacleDevice known = gone.Find(device => device.Identifier == info.Id.ToString());
                    if (known != null)
                    {
                        gone.Remove(known);
                    }
                    else
                    {
                        _devices.Add(PinnacleDevice.Create(info));
                        changed = true;
                    }
                }

                foreach (PinnacleDevice device in gone)
                {
                    _devices.Remove(device);
                    device.RaiseDisconnectingEvent();
                    device.Dispose();
                    changed = true;
                }
            }

            if (changed)
            {
                // Raised outside the lock, so handlers run without holding the device list.
                RaiseDeviceChanged(this, EventArgs.Empty);
            }
        }

        private bool OnDeviceChanging(int msg, IntPtr wParam, IntPtr lParam)
        {
            if (IsInterfaceArrivalOrRemoval(wParam, lParam, CaptureInterfaceClass))
            {
                UpdateDevices();
            }

            return false;
        }
    }
}
