/*
 * Virtual device whose items are the Pinnacle capture devices found by its detector. Activate
 * fills the item list and sets the activated flag. While the device is active, each DeviceChanged
 * from the detector queues a re-enumeration on the dispatcher of the thread that built the device.
 * Selecting an item stores the selected Pinnacle device in _currentDevice. The constructor needs a
 * thread with a dispatcher and a GrabFrameDevicesDetector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors;
using System.Threading;
using System.Windows.Threading;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
    /// <summary>
    /// ѕредставл¤ет устройство захвата изображений
    /// </summary>
    public class GrabFrameDevice : VirtualDevice
    {
        protected GrabFrameDevicesDetector _deviceDetector;
        protected Dispatcher _dispatcher;
        protected PinnacleDevice _currentDevice;

        public GrabFrameDevice(string name, string identifier, DeviceDetector deviceDetector)
            : base(name, identifier)
        {
            // Dispatcher.FromThread returns null when the building thread has no dispatcher, and
            // UpdateDevicesList depends on this value.
            _dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
            // The as cast yields null for any other detector type, and the next line then
            // dereferences it. So the detector must be a GrabFrameDevicesDetector.
            _deviceDetector = deviceDetector as GrabFrameDevicesDetector;
            _deviceDetector.DeviceChanged += new EventHandler(OnPinnacleDevicesListChanged);
            SelectedItemChanged += new EventHandler(OnSelectedItemChanged);
        }

        public override bool OnlyItemsWorkable
        {
            get { return false; }
        }

        public override Api.Import.DeviceManagement.DeviceType Type
        {
            get { return Api.Import.DeviceManagement.DeviceType.GrabFrame; }
        }

        public override DeviceGroup Group
        {
            get { return DeviceGroup.VirtualDeviceGroup; }
        }

        public override void Activate()
        {
            // Enumeration runs before the flag is set, so change events that arrive during it are
            // not acted on.
            EnumerateDevices();
            _isActivated = true;
        }

        public override void Deactivate()
        {
            _isActivated = false;
        }

        /// <summary>
        /// The stop-motion camera started (true) or ended (false) focusing automatically.
        /// </summary>
        public void AutoFocusChanged(bool state)
        {
            RaiseAutoFocusChanged(state);
        }

        /// <summary>
        /// Selects item; null when the selected capture device is gone.
        /// </summary>
        public void UpdateSelectedItem(object item)
        {
            SelectedItem = item;
        }

        public void UpdateDevicesList()
        {
            // Re-enumeration is queued rather than run directly, so the item list is changed on
            // the dispatcher thread.
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(EnumerateDevices));
        }

        protected virtual void EnumerateDevices()
        {
            // Items that are still reported are removed from this copy. Whatever remains
            // afterwards is no longer reported and is dropped. Example: items A and B, with the
            // detector reporting B and C, gives A removed, B kept and C added.
            var cachedItems = _items.ToList();
            // The foreach casts every reported device to PinnacleDevice.
            foreach (PinnacleDevice item in _deviceDetector.GetPinnacleDevices())
            {
                if (_items.Contains(item))
                    cachedItems.Remove(item);
                else
                    _items.Add(item);
            }

            foreach (var item in cachedItems)
            {
                _items.Remove(item);
            }
        }

        private void OnPinnacleDevicesListChanged(object sevder, EventArgs e)
        {
            if (_isActivated)
            {
                UpdateDevicesList();
            }
        }

        private void OnSelectedItemChanged(object sender, EventArgs e)
        {
            // Any other selection, including null, clears _currentDevice.
            if (SelectedItem is PinnacleDevice)
            {
                _currentDevice = SelectedItem as PinnacleDevice;
            }
            else
            {
                _currentDevice = null;
            }
        }
    }
}
