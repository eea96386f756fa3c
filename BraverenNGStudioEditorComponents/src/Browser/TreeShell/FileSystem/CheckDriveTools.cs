using System;
using System.IO;
using System.Management;

namespace Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.FileSystem
{
    /// <summary>
    /// Drive checks that DriveInfo does not answer.
    /// </summary>
    public static class CheckDriveTools
    {
        /// <summary>
        /// True when the drive holding the path sits on a disk attached by USB, so that an
        /// external disk reported as Fixed can be treated as removable. Asks WMI for the USB disks
        /// and their partitions' logical disks; where WMI cannot answer the drive counts as not
        /// USB.
        /// </summary>
        public static bool IsUSBDrive(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            string driveName = Path.GetPathRoot(path.Replace('/', '\\')).TrimEnd('\\');
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive WHERE InterfaceType='USB'"))
                {
                    foreach (ManagementObject disk in searcher.Get())
                    {
                        foreach (ManagementObject partition in disk.GetRelated("Win32_DiskPartition"))
                        {
                            foreach (ManagementObject logicalDisk in partition.GetRelated("Win32_LogicalDisk"))
                            {
                                if (string.Equals(logicalDisk["Name"] as string, driveName, StringComparison.OrdinalIgnoreCase))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
