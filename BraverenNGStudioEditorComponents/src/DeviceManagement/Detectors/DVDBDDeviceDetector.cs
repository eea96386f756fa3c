/*
 * Tracks optical drives that hold DVD or Blu-ray content and exposes each one as a subdevice of a
 * single fixed media device. Device-change messages from the Win32 hook start a background rescan
 * in the base class. That rescan calls back into the parameterless UpdateDevices, which walks the
 * logical drives, keeps the subdevice list in step with them and raises DeviceChanged. GetDevices
 * returns only the parent device; the drives themselves are reached through GetSubdevices.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.Win32DllImport;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Hook;
using Braveren.AppFramework.InterOp;
namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors
{
    class DVDBDDeviceDetector : VolumeDeviceDetector
    {
        /// <summary>
        /// The one parent device that every subdevice belongs to. It is given this detector when it
        /// is created.
        /// </summary>
        private DVDBDDevice _device;

        /// <summary>
        /// Recognises disc structures on drives that DriveInfoEx does not report as DVD type.
        /// </summary>
        private DiscImporter.DiscImporterWrapper _discImporter;

        /// <summary>
        /// Holds one subdevice per qualifying drive path. GetSubdevices returns this live list, not
        /// a copy.
        /// </summary>
        private List<DVDBDSubdevice> _subdevices = new List<DVDBDSubdevice>();

        public DVDBDDeviceDetector(Win32Hook hook)
            : base(hook)
        {
            _device = new DVDBDDevice("DVD / Blu-Ray", 
                "236eb723-9998-4d49-aa07-bae636f3dd91",
                this);

            _discImporter = new DiscImporter.DiscImporterWrapper();
        }

        #region DeviceDetector Implementation

        public override DeviceType DeviceType
        {
            get
            {
                return DeviceType.DVDBD;
            }
        }

        /// <summary>
        /// Always a one-element array holding the parent device, even when no disc is present.
        /// </summary>
        public override IEnumerable<MediaDevice> GetDevices()
        {
            return new MediaDevice[] { _device };
        }

        public List<DVDBDSubdevice> GetSubdevices()
        {
            return _subdevices;
        }

        /// <summary>
        /// Rescans without the lock: the device's handler of DeviceChanged waits on the UI thread,
        /// which would then wait on a rescan thread that holds the lock.
        /// </summary>
        public override void Refresh()
        {
            UpdateDevices();
        }

        /// <summary>
        /// Ignores whether the change was an arrival, because a full rescan handles both arrival
        /// and removal.
        /// </summary>
        protected override bool UpdateDevices(bool deviceArrival)
        {
            return UpdateDevices();
        }

        protected override bool OnDeviceChanging(int msg, IntPtr wParam, IntPtr lParam)
        {
            DbtHookAction action = (DbtHookAction)(int)wParam;

            if (action == DbtHookAction.DbtDeviceArrival || action == DbtHookAction.DbtDeviceRemoveComplete)
            {
                // Reads dbch_devicetype, the 32-bit field that follows dbch_size in the
                // DEV_BROADCAST_HDR that lParam points to.
                int dbcDevType = Marshal.ReadInt32(lParam, 4);
                // Unlike the base class, volume notifications also start a rescan, and no
                // interface class GUID is excluded.
                if (dbcDevType == Win32Import.DBT_DEVTYP_DEVICEINTERFACE || dbcDevType == Win32Import.DEV_BROADCAST_VOLUME)
                {
                    StartDeviceChangedThread(action == DbtHookAction.DbtDeviceArrival);
                }
            }

            return false;
        }

        #endregion // DeviceDetector Implementation

        public void FireDivicesChangedEvent()
        {
            RaiseDeviceChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Treats every existing subdevice as a removal candidate, crosses off each one whose drive
        /// still qualifies, then removes and disposes the rest. Returns whether DeviceChanged was
        /// raised. Example: with D: and E: tracked and only D: still holding a disc, D: is updated
        /// and E: is removed and disposed.
        /// </summary>
        private bool UpdateDevices()
        {
            List<DVDBDSubdevice> subdevicesForRemoving = new List<DVDBDSubdevice>();

            subdevicesForRemoving.AddRange(_subdevices);

            bool needToFireEvent = false;

            string[] drives = Environment.GetLogicalDrives();
            foreach (string drive in drives)
            {   // получ. тип диска логич.томов
                DriveType driveType = (DriveType)Win32Import.GetDriveType(drive);
                if (driveType == DriveType.DriveCdRom)
                {
                    // A drive qualifies if it is reported as DVD type or if the disc importer
                    // finds a known structure on it. The importer check runs only when the first
                    // check fails.
                    if (DriveInfoEx.IsDvdType(drive) || IsDVDBDStructurePresented(drive))
                    {
                        // Any qualifying drive sets the flag, so the event fires on every scan
                        // that finds one, even when nothing changed.
                        needToFireEvent = true;
                        // The stored serial number is the hash of the drive path string, not a
                        // value read from the disc.
                        uint diskSerialNumber = ((uint)drive.GetHashCode());
                        string driveName = DriveInfoEx.GetDriveName(drive);
                        {
                            DVDBDSubdevice subdevice = IsSubdevicesContains(drive);

                            if (subdevice != null)
                            {
                                subdevice.Update(driveName);

                                // Crossing the subdevice off keeps a drive that is still present
                                // from being disposed below.
                                subdevicesForRemoving.Remove(subdevice);
                            }
                            else
                            {
                                subdevice = new DVDBDSubdevice(driveName,
                                                                diskSerialNumber,
                                                                drive);
                                _subdevices.Add(subdevice);

                                needToFireEvent = true;
                            }
                        }
                    }
                }
            }

            foreach (DVDBDSubdevice subdevice in subdevicesForRemoving)
            {
                _subdevices.Remove(subdevice);

                // Code that kept a reference to a removed subdevice holds a disposed object after
                // this rescan.
                subdevice.Dispose();

                needToFireEvent = true;
            }

            if (needToFireEvent)
            {
                RaiseDeviceChanged(this, EventArgs.Empty);
            }

            return needToFireEvent;
        }

        /// <summary>
        /// Returns false when the importer wrapper is not valid, so detection then falls back to
        /// the DriveInfoEx check alone.
        /// </summary>
        private bool IsDVDBDStructurePresented(string devicePath)
        {
            if (!_discImporter.IsValid)
            {
                return false;
            }

            if (_discImporter.CheckPath(devicePath) == DiscImporter.DiskType.NONE)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does a linear search by exact, case-sensitive path match and returns null when no
        /// subdevice has that path.
        /// </summary>
        private DVDBDSubdevice IsSubdevicesContains(string deviceName)
        {
            foreach (DVDBDSubdevice device in _subdevices)
            {
                if (device.DevicePath.Equals(deviceName))
                {
                    return device;
                }
            }

            return null;
        }
    }
}
