/*
 * Keeps a list of the fixed and removable drives that HDDDevice.IsHddDevice accepts, and raises a
 * change event when that list grows or shrinks. Register hooks WM_DEVICECHANGE and does a first
 * scan on the calling thread. Later, each device-interface arrival or removal starts a background
 * thread that waits one second and rescans. UpdateDevices compares a snapshot of the list with
 * DriveInfo.GetDrives and calls AddDevice or RemoveDevice for each difference. Those two post
 * RaiseDeviceChanged through the dispatcher captured at construction, so the event reaches that
 * thread even when the scan ran on the background thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Braveren.AppFramework.InterOp;
using DriveType = System.IO.DriveType;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Hook;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors
{
    internal class HDDDetector : DeviceDetector
    {
        /// <summary>
        /// The current drive list, changed only through AddDevice and RemoveDevice. Matches use
        /// HDDDevice equality, not reference identity.
        /// </summary>
        private readonly List<HDDDevice> _devices = new List<HDDDevice>();
        /// <summary>
        /// The dispatcher of the constructing thread. The detector must be built on a thread that
        /// has a dispatcher, or the BeginInvoke calls below have nothing to post to.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        private readonly object _lock = new object();
        protected Win32Hook _hook;

        public HDDDetector(Win32Hook hook)
        {
            _hook = hook;
            _dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
        }

        /// <summary>
        /// Adds the device unless an equal one is already listed. It returns true and queues one
        /// change event only when the list really grew, so a duplicate gives false and no event.
        /// </summary>
        private bool AddDevice(HDDDevice device)
        {
            var addResult = false;
            if (!_devices.Contains(device))
            {
                _devices.Add(device);
                addResult = true;
            }

            if (addResult)
            {
                // BeginInvoke only queues the event, so handlers run later on the dispatcher
                // thread and not inside the scan's lock.
                _dispatcher.BeginInvoke(new ThreadStart(() => { RaiseDeviceChanged(this, EventArgs.Empty); }));
            }

            return addResult;
        }

        /// <summary>
        /// Mirrors AddDevice: it returns true and queues one event only when an equal device was
        /// found and removed.
        /// </summary>
        private bool RemoveDevice(HDDDevice device)
        {
            var removeResult = false;
            if (_devices.Contains(device))
            {
                _devices.Remove(device);
                removeResult = true;
            }

            if (removeResult)
            {
                _dispatcher.BeginInvoke(new ThreadStart(() => { RaiseDeviceChanged(this, EventArgs.Empty); }));
            }

            return removeResult;
        }

        /// <summary>
        /// Returns the name of the first subfolder under a top-level DCIM folder, or null when DCIM
        /// is missing or empty. For E:\DCIM\Photos the path is split on backslashes and the last
        /// segment, "Photos", is returned. "First" is whatever order GetDirectories yields.
        /// </summary>
        private string CheckDCIM(string driveLetter)
        {
            string[] dcimDirArr = Directory.GetDirectories(driveLetter, "DCIM");
            if (dcimDirArr.Length == 0)
            {
                return null;
            }

            string[] secondLevelArr = Directory.GetDirectories(dcimDirArr[0]);
            if (secondLevelArr.Length == 0)
            {
                return null;
            }

            string[] secondLevelArrName = secondLevelArr[0].Split('\\');
            return secondLevelArrName[secondLevelArrName.Length - 1];
        }

        /// <summary>
        /// A DCIM subfolder name takes priority. Otherwise the result is label plus letter, so
        /// label "Backup" on "E:" gives "Backup (E:)".
        /// </summary>
        private string GetDeviceName(string volumeName, string driveLetter)
        {
            string deviceName = CheckDCIM(driveLetter);
            if (deviceName != null)
            {
                return deviceName;
            }

            return string.Format("{0} ({1})", volumeName, driveLetter);
        }

        /// <summary>
        /// Asks Win32 GetVolumeInformation for the volume serial and returns it as a decimal
        /// string. For example, 0x1234ABCD becomes "305441741". The label and file-system buffers
        /// hold 256 characters each. Their contents and the call's return value are not used.
        /// </summary>
        public string GetVolumeSerial(string driveLetter)
        {
            uint serialNum = 0;
            uint maxCompLength = 0;
            var volumeLabel = new StringBuilder(256); // Label
            uint volFlags = 0;
            var fs = new StringBuilder(256); // File System

            Win32Import.GetVolumeInformation(driveLetter, volumeLabel, (uint) volumeLabel.Capacity, out serialNum,
                out maxCompLength, out volFlags, fs, (uint) fs.Capacity);
            return Convert.ToString(serialNum);
        }

        /// <summary>
        /// Rescans all drives and syncs the list with them. It returns true when at least one
        /// device was added or removed. For example, with {C:, E:} listed and C: and F: present
        /// now, E: is removed, F: is added, and the result is true.
        /// </summary>
        protected virtual bool UpdateDevices(bool deviceArrival)
        {
            var changes = false;
            lock (_lock)
            {
                // A copy, so entries can be struck off while _devices itself is changed by
                // AddDevice and RemoveDevice.
                var existingDevices = new List<HDDDevice>();
                existingDevices.AddRange(_devices);
                //现在的设备
                var currentDriveLetters = DriveInfo.GetDrives();

                foreach (DriveInfo dInfo in currentDriveLetters)
                {
                    // Floppy letters are skipped by their root name. The name is upper-cased
                    // first, so "a:\" is caught too.
                    if (dInfo.Name.ToUpper() == "A:\\" || dInfo.Name.ToUpper() == "B:\\")
                    {
                        continue;
                    }

                    DriveType driveType = dInfo.DriveType;
                    if (driveType == DriveType.Fixed || driveType == DriveType.Removable)
                    {
                        if (dInfo.RootDirectory != null && !string.IsNullOrEmpty(dInfo.Name) &&
                            HDDDevice.IsHddDevice(dInfo.RootDirectory))
                        {
                            // "E:\" becomes "E:". This form is used for the display name, while
                            // the serial lookup below gets the root with its backslash.
                            string driveLetter = dInfo.Name.Replace(@"\", string.Empty).Trim();
                            string driveVolumeName = dInfo.VolumeLabel;
                            if (driveVolumeName == null)
                            {
                                driveVolumeName = string.Empty;
                            }

                            // An unlabeled drive gets a localized generic name chosen by its drive
                            // type.
                            if (driveVolumeName == string.Empty)
                            {
                                if (driveType == DriveType.Fixed)
                                {
                                    driveVolumeName =
                                        Braveren.LocalizationTools.LocalizationHelper.GetString(
                                            "Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.GetDriveDisplayName.Local Disk");
                                }
                                else if (driveType == DriveType.Removable)
                                {
                                    driveVolumeName =
                                        Braveren.LocalizationTools.LocalizationHelper.GetString(
                                            "Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.GetDriveDisplayName.Removable Disk");
                                }
                            }

                            string name = GetDeviceName(driveVolumeName, driveLetter);
                            string serial = GetVolumeSerial(dInfo.Name);
                            var device = new HDDDevice(name, serial, dInfo.RootDirectory.Name);

                            // A drive equal to a listed device is struck off the snapshot and
                            // kept. A drive with no equal is new and is added.
                            if (existingDevices.Contains(device))
                            {
                                existingDevices.Remove(device);
                            }
                            else
                            {
                                changes |= AddDevice(device);
                            }
                        }
                    }
                }

                // Anything still in the snapshot was not seen among the current drives, so it is
                // removed.
                foreach (HDDDevice device in existingDevices)
                {
                    changes |= RemoveDevice(device);
                }
            }

            return changes;
        }

        /// <summary>
        /// Returns the first listed device whose letter matches, ignoring case, or null when none
        /// does.
        /// </summary>
        private HDDDevice FindDeviceByDriveLetter(string driveLetter)
        {
            HDDDevice matchedDevice = null;
            foreach (HDDDevice device in _devices)
            {
                if (device.DriveLetter.Equals(driveLetter, StringComparison.OrdinalIgnoreCase))
                {
                    matchedDevice = device;
                    break;
                }
            }

            return matchedDevice;
        }

        private bool OnDeviceChanging(int msg, IntPtr wParam, IntPtr lParam)
        {
            // For WM_DEVICECHANGE, wParam holds the event code. Only arrival and remove-complete
            // are acted on.
            var dbt = (DbtHookAction) (int) wParam;
            if (dbt == DbtHookAction.DbtDeviceArrival || dbt == DbtHookAction.DbtDeviceRemoveComplete)
            {
                // The 32-bit value at byte offset 4 of the broadcast header is its device type.
                // Only device-interface broadcasts are unpacked as DEV_BROADCAST_DEVICEINTERFACE.
                int deviceType = Marshal.ReadInt32(lParam, 4);
                if (deviceType == Win32Import.DBT_DEVTYP_DEVICEINTERFACE)
                {
                    var devInterface =
                        (DEV_BROADCAST_DEVICEINTERFACE) Marshal.PtrToStructure(lParam,
                            typeof (DEV_BROADCAST_DEVICEINTERFACE));

                    // Interface notifications of this one class GUID are ignored. Any other
                    // interface arrival or removal triggers a rescan.
                    if (devInterface.dbcc_classguid != new Guid("65E8773D-8F56-11D0-A3B9-00A0C9223196"))
                    {
                        StartDeviceChangedThread(dbt == DbtHookAction.DbtDeviceArrival);
                    }
                }
            }

            // Returns false for every message, whatever was done with it.
            return false;
        }

        public override DeviceType DeviceType
        {
            get { return DeviceType.Hdd; }
        }

        /// <summary>
        /// Returns a copy, so callers can enumerate it while a scan changes _devices.
        /// </summary>
        public override IEnumerable<MediaDevice> GetDevices()
        {
            var devices = new List<MediaDevice>();
            lock (_devices)
            {
                foreach (HDDDevice device in _devices)
                {
                    devices.Add(device);
                }
            }

            return devices;
        }

        /// <summary>
        /// Each notification gets its own background thread, so several events close together cause
        /// several scans, one after another. Background threads do not keep the process alive.
        /// </summary>
        protected void StartDeviceChangedThread(object deviceArrival)
        {
            var detectThread = new Thread(InnerThread);
            detectThread.IsBackground = true;
            detectThread.Priority = ThreadPriority.BelowNormal;
            detectThread.Name = "Volume device detection thread.";
            detectThread.Start(deviceArrival);
        }

        /// <summary>
        /// Waits one second, then does a full rescan. The argument only carries the arrival flag
        /// through to UpdateDevices.
        /// </summary>
        private void InnerThread(object deviceArrival)
        {
            Thread.Sleep(1000);
            lock (_devices)
            {
                UpdateDevices((bool) deviceArrival);
            }
        }

        /// <summary>
        /// UnRegister first, so calling Register twice does not attach the handler twice. The first
        /// scan runs on the calling thread.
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

        /// <summary>
        /// Runs a full scan at once on the calling thread, with no delay.
        /// </summary>
        public override void Refresh()
        {
            UpdateDevices(true);
        }
    }
}
