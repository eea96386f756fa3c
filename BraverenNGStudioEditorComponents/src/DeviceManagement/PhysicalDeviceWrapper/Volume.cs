using System.Text;
using Braveren.NGStudio.EditorComponents.Import.Win32DllImport;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.PhysicalDeviceWrapper
{
    /// <summary>
    /// A volume device and the drive it is mounted on.
    /// </summary>
    public class Volume : Device
    {
        #region Constructor
        internal Volume(DeviceClass deviceClass, SP_DEVINFO_DATA deviceInfoData, string path, int index)
            : base(deviceClass, deviceInfoData, path, index)
        {
        }
        #endregion

        #region Members
        /// <summary>
        /// The unique volume name, e.g. \\?\Volume{GUID}\, or null when it cannot be read.
        /// </summary>
        public string VolumeName
        {
            get
            {
                StringBuilder volumeName = new StringBuilder(0x400);
                if (!SetupApi.GetVolumeNameForVolumeMountPoint(Path + "\\", volumeName, volumeName.Capacity))
                    return null;
                return volumeName.ToString();
            }
        }

        /// <summary>
        /// The drive of the volume without backslash, e.g. "E:", or null when it has no drive letter.
        /// </summary>
        public string LogicalDrive
        {
            get
            {
                VolumeDeviceClass volumeDeviceClass = DeviceClass as VolumeDeviceClass;
                string volumeName = VolumeName;
                string drive;
                if (volumeDeviceClass == null || volumeName == null || !volumeDeviceClass._logicalDrives.TryGetValue(volumeName, out drive))
                    return null;
                return drive;
            }
        }
        #endregion
    }
}
