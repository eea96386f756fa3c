using System;
using System.Collections.Generic;
using System.Text;
using Braveren.AppFramework.InterOp;
using Braveren.NGStudio.EditorComponents.Import.Win32DllImport;

/// This class wrapper expose the important parts of the WIN32 API's related to the Storage Class
namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.PhysicalDeviceWrapper
{
    /// <summary>Class for representing volume devices</summary>
    public class VolumeDeviceClass : DeviceClass
    {
        #region Constructor
        /// <summary>
        /// The GUID selects the Windows volume device interface class that the base class
        /// enumerates.
        /// </summary>
        public VolumeDeviceClass(): base(new Guid("53f5630d-b6bf-11d0-94f2-00a0c91efb8b"))
        {
            // Drives without a volume mount-point name are skipped and get no entry in the map.
            foreach (string drive in Environment.GetLogicalDrives())
            {
                // The buffer holds 0x400 (1024) characters, and that capacity is passed as the
                // size limit.
                StringBuilder uniqueName = new StringBuilder(0x400);
                // Needed to create the uniqueName
                if (!SetupApi.GetVolumeNameForVolumeMountPoint(drive, uniqueName, uniqueName.Capacity))
                    continue;

                // Map the unique Name to the drive
                _logicalDrives[uniqueName.ToString()] = drive.Replace("\\", "");
            }

        }
        #endregion

        #region Members
        /// <summary>
        /// Maps a volume's unique name to its drive, with backslashes removed, e.g. "C:\" becomes
        /// "C:".
        /// </summary>
        internal SortedDictionary<string, string> _logicalDrives = new SortedDictionary<string, string>();

        #endregion

        #region DeviceClass Methods
        internal override Device CreateDevice(DeviceClass deviceClass, SP_DEVINFO_DATA deviceInfoData, string path, int index)
        {
            return new Volume(deviceClass, deviceInfoData, path, index);
        }
        #endregion
    }
}
