/*
 * Keeps a list of removable and fixed logical drives in step with the system by rescanning
 * whenever the Win32 hook reports a device arrival or removal. Register subscribes to
 * WM_DEVICECHANGE and runs an initial scan. Each qualifying message then starts a
 * below-normal-priority background thread that waits one second and rescans while holding a lock
 * on the device list. Subclasses override OnDeviceChanging and UpdateDevices to scan other drive
 * kinds while reusing the thread and event plumbing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

using Braveren.AppFramework.InterOp;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Hook;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors
{
    public class VolumeDeviceDetector : DeviceDetector
    {
        protected Win32Hook _hook;

        /// <summary>
        /// Guarded by locking on the list itself in Refresh, GetDevices and the background scan
        /// thread.
        /// </summary>
        private List<VolumeDevice> _devices = new List<VolumeDevice>();

        public VolumeDeviceDetector(Win32Hook hook)
        {
            _hook = hook;
        }

        public override DeviceType DeviceType
        {
            get
            {
                return DeviceType.Volume;
            }
        }

        /// <summary>
        /// Copies the list under the lock so callers can enumerate the result while a scan thread
        /// changes it.
        /// </summary>
        public override IEnumerable<MediaDevice> GetDevices()
        {
            List<MediaDevice> devices = new List<MediaDevice>();

            lock (_devices)
            {
                foreach (VolumeDevice drive in _devices)
                {
                    devices.Add(drive);
                }
            }

            return devices;
        }

        /// <summary>
        /// Removes the handler first so that calling Register twice does not attach it twice. The
        /// initial scan counts as an arrival, so drives already present are added.
        /// </summary>
        public override void Register()
        {
            UnRegister();

            _hook.AddHandler(Win32Import.WM_DEVICECHANGE, OnDeviceChanging);
            
            UpdateDevices(true);

        }

        public override void UnRegister()
        {
            _hook.RemoveHandler(Win32Import.WM_DEVICECHANGE, OnDeviceChanging);
        }

        public override void Refresh()
        {
            lock (_devices)
            {
                UpdateDevices(true);
            }
        }

        /// <summary>
        /// Starts from a copy of the known devices as removal candidates, crosses off drives that
        /// still exist, and removes whatever remains. New drives are added only when deviceArrival
        /// is true, so a removal message can drop drives but never add one. DeviceChanged is raised
        /// once for each drive added or removed.
        /// </summary>
        protected virtual bool UpdateDevices(bool deviceArrival)
        {
            List<VolumeDevice> devices = new List<VolumeDevice>();
            devices.AddRange(_devices);

            bool needToFireEvent = false;

            string[] drives = Environment.GetLogicalDrives();
            foreach (string drive in drives)
            {
                StringBuilder driveName = new StringBuilder(256);
                StringBuilder driveType = new StringBuilder(256);
                // получ. тип диска логич.томов
                DriveType DiskType = (DriveType)Win32Import.GetDriveType(drive);

                if ((DiskType == DriveType.Removable || DiskType == DriveType.Fixed))
                {

                    // The serial number is the hash of the drive path string.
                    uint diskSerialNumber = ((uint)drive.GetHashCode());

                    VolumeDevice sdDevice = new VolumeDevice(drive, diskSerialNumber, DiskType, drive);
                    // A new instance is built on every scan, so matching relies on VolumeDevice's
                    // equality.
                    if (_devices.Contains(sdDevice)) // if device was added earlier
                    {
                        devices.Remove(sdDevice);
                    }
                    else if (deviceArrival) // to have sense
                    {
                        needToFireEvent |= AddDevice(sdDevice);
                    }
                }
            }

            // Each leftover candidate is a drive that is no longer listed as removable or fixed.
            foreach (VolumeDevice device in devices) // removed
            {
                needToFireEvent |= RemoveDevice(device);
            }

            return needToFireEvent;
        }

        protected virtual bool OnDeviceChanging(int msg, IntPtr wParam, IntPtr lParam)
        {
            DbtHookAction action = (DbtHookAction)(int)wParam;

            if (action == DbtHookAction.DbtDeviceArrival || action == DbtHookAction.DbtDeviceRemoveComplete)
            {
                // Offset 4 is dbch_devicetype in the DEV_BROADCAST_HDR that lParam points to.
                int dbcDevType = Marshal.ReadInt32(lParam, 4);

                if (dbcDevType == Win32Import.DBT_DEVTYP_DEVICEINTERFACE)
                {
                    DEV_BROADCAST_DEVICEINTERFACE broadcastInterface = (DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_DEVICEINTERFACE));

                    // Interface notifications that carry this one class GUID start no rescan; all
                    // other interface classes do.
                    if (broadcastInterface.dbcc_classguid != new Guid("65E8773D-8F56-11D0-A3B9-00A0C9223196"))
                    {
                        StartDeviceChangedThread(action == DbtHookAction.DbtDeviceArrival);
                    }
                }
            }

            // Returns false in every case.
            return false;
        }

        /// <summary>
        /// Takes object because the thread start parameter is untyped; InnerThread casts it back to
        /// bool.
        /// </summary>
        protected void StartDeviceChangedThread(object deviceArrival)
        {
            var thread = new System.Threading.Thread(InnerThread)
            {
                IsBackground = true,
                Priority = System.Threading.ThreadPriority.BelowNormal,
                Name = "Volume device detection thread."
            };

            thread.Start(deviceArrival);
        }

        /// <summary>
        /// Raises DeviceChanged only when the device was not already in the list, so one drive
        /// never fires twice for the same add.
        /// </summary>
        private bool AddDevice(VolumeDevice device)
        {
            bool added = false;

            if (!_devices.Contains(device))
            {
                _devices.Add(device);
                added = true;
            }

            if (added)
            {
                RaiseDeviceChanged(this, EventArgs.Empty);
            }

            return added;
        }


        private bool RemoveDevice(VolumeDevice device)
        {
            bool removed = false;

            if (_devices.Contains(device))
            {
                _devices.Remove(device);
                removed = true;
            }

            if (removed)
            {
                RaiseDeviceChanged(this, EventArgs.Empty);
            }

            return removed;
        }

        /// <summary>
        /// Waits one second before scanning, then holds the list lock for the whole scan so it
        /// cannot interleave with Refresh or GetDevices.
        /// </summary>
        private void InnerThread(object deviceArrival)
        {
            System.Threading.Thread.Sleep(1000);
            lock (_devices)
            {
                UpdateDevices((bool)deviceArrival);
            }
        }
    }
}
