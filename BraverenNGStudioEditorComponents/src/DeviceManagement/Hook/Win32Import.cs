using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Hook
{
    /// <summary>
    /// The wParam of WM_DEVICECHANGE.
    /// </summary>
    public enum DbtHookAction
    {
        DbtDeviceArrival = 0x8000,
        DbtDeviceRemoveComplete = 0x8004
    }

    /// <summary>
    /// Header of a device-interface broadcast; dbcc_name is the first character of the
    /// interface path that follows.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DEV_BROADCAST_DEVICEINTERFACE
    {
        public int dbcc_size;
        public int dbcc_devicetype;
        public int dbcc_reserved;
        public Guid dbcc_classguid;
        public char dbcc_name;
    }

    /// <summary>
    /// Win32 declarations for device-change messages and drives (user32, kernel32: Windows only).
    /// </summary>
    public static class Win32Import
    {
        public const int WM_DEVICECHANGE = 0x0219;
        public const int DEV_BROADCAST_VOLUME = 0x0002;
        public const int DBT_DEVTYP_DEVICEINTERFACE = 0x0005;
        public const int DEVICE_NOTIFY_WINDOW_HANDLE = 0x0000;
        public const int DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 0x0004;

        /// <summary>
        /// The drive type code of GetDriveType (2 removable, 3 fixed, 5 CD-ROM), which
        /// System.IO.DriveType mirrors.
        /// </summary>
        public static uint GetDriveType(string rootPathName)
        {
            return (uint)new System.IO.DriveInfo(rootPathName).DriveType;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetVolumeInformation(string rootPathName, StringBuilder volumeNameBuffer, uint volumeNameSize,
            out uint volumeSerialNumber, out uint maximumComponentLength, out uint fileSystemFlags,
            StringBuilder fileSystemNameBuffer, uint fileSystemNameSize);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr RegisterDeviceNotification(IntPtr recipient, ref DEV_BROADCAST_DEVICEINTERFACE notificationFilter, int flags);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterDeviceNotification(IntPtr handle);
    }
}
