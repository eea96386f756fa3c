using System;
using System.Runtime.InteropServices.ComTypes;

namespace Braveren.NGStudio.EditorComponents.Import.Win32DllImport
{
    unsafe class Winioctl
    {
        // The following constants are GUIDs for Device Interface classes of volumes and disks.
        //  Volume: \\?\Volume{53f5630d-b6bf-11d0-94f2-00a0c91efb8b}
        //    Disk: \\?\PhysicalDrive0
        internal const string GUID_DEVINTERFACE_VOLUME = "53f5630d-b6bf-11d0-94f2-00a0c91efb8b";
        /// <summary>
        /// These GUIDs are the device interface classes for volumes and disks.
        /// </summary>
        internal const string GUID_DEVINTERFACE_DISK = "53f56307-b6bf-11d0-94f2-00a0c91efb8b";

        // Disk device controls

        internal const int IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS = 0x00560000;
    }

    unsafe class WinBase
    {
        //
        // File Access Rights Constants
        //

        internal const int INVALID_HANDLE_VALUE = -1;

        /// <summary>
        /// The unchecked cast keeps the top bit set, so the value stays negative as an int.
        /// </summary>
        internal const int GENERIC_READ = unchecked((int)0x80000000);
        internal const int FILE_SHARE_READ = 0x00000001;
        internal const int FILE_SHARE_WRITE = 0x00000002;

        //
        // File Creation Flags
        //

        internal const int OPEN_EXISTING = 3;
    }
}
