/*
 * Wraps a SetupAPI device information set for one interface class GUID. The constructor opens a
 * snapshot of the interfaces present, and Devices walks it on first read, turning each interface
 * path into a Device through the overridable CreateDevice. Dispose releases the set. The list is
 * cached, so read Devices before Dispose; it shows the devices as they were when the set was
 * opened.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Braveren.NGStudio.EditorComponents.Import.Win32DllImport;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.PhysicalDeviceWrapper
{
    /// <summary>
    /// The present devices of one device interface class, read through SetupAPI.
    /// </summary>
    public abstract class DeviceClass : IDisposable
    {
        #region Constructor
        protected DeviceClass(Guid classGuid)
        {
            _classGuid = classGuid;
            _deviceInfoSet = SetupApi.SetupDiGetClassDevs(ref classGuid, IntPtr.Zero, IntPtr.Zero,
                SetupApi.DIGCF_PRESENT | SetupApi.DIGCF_DEVICEINTERFACE);
            // SetupDiGetClassDevs reports failure as INVALID_HANDLE_VALUE (-1), not zero, and the
            // error code is read right after the call.
            if (_deviceInfoSet == new IntPtr(-1))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }
        #endregion

        #region Members
        private Guid _classGuid;
        private IntPtr _deviceInfoSet;
        private List<Device> _devices;

        public Guid ClassGuid
        {
            get { return _classGuid; }
        }

        /// <summary>
        /// Enumerated on first use.
        /// </summary>
        public List<Device> Devices
        {
            get
            {
                if (_devices == null)
                {
                    _devices = new List<Device>();
                    SP_DEVICE_INTERFACE_DATA interfaceData = new SP_DEVICE_INTERFACE_DATA();
                    interfaceData.cbSize = Marshal.SizeOf(interfaceData);
                    // Enumeration ends at the first index the call fails on, normally the one past
                    // the last interface.
                    for (int index = 0; SetupApi.SetupDiEnumDeviceInterfaces(_deviceInfoSet, IntPtr.Zero, ref _classGuid, index, ref interfaceData); index++)
                    {
                        SP_DEVINFO_DATA deviceInfoData = new SP_DEVINFO_DATA();
                        deviceInfoData.cbSize = Marshal.SizeOf(deviceInfoData);
                        int size;
                        // This first call passes no buffer and only reports the size the detail
                        // data needs, so its false result is expected and ignored.
                        SetupApi.SetupDiGetDeviceInterfaceDetail(_deviceInfoSet, ref interfaceData, IntPtr.Zero, 0, out size, ref deviceInfoData);

                        // SP_DEVICE_INTERFACE_DETAIL_DATA: a DWORD cbSize followed by the path.
                        IntPtr buffer = Marshal.AllocHGlobal(size);
                        try
                        {
                            // cbSize of SP_DEVICE_INTERFACE_DETAIL_DATA_W is the structure's own
                            // size, not the buffer size: 8 with 64-bit packing and 6 on 32-bit.
                            // The call rejects other values.
                            Marshal.WriteInt32(buffer, IntPtr.Size == 8 ? 8 : 6);
                            if (SetupApi.SetupDiGetDeviceInterfaceDetail(_deviceInfoSet, ref interfaceData, buffer, size, out size, ref deviceInfoData))
                            {
                                // The path starts right after the 4-byte cbSize field.
                                string path = Marshal.PtrToStringUni(new IntPtr(buffer.ToInt64() + 4));
                                _devices.Add(CreateDevice(this, deviceInfoData, path, index));
                            }
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(buffer);
                        }
                    }
                }
                return _devices;
            }
        }
        #endregion

        #region DeviceClass Methods
        /// <summary>
        /// A subclass can override this to build a derived device, as Volume is, from the same
        /// arguments.
        /// </summary>
        internal virtual Device CreateDevice(DeviceClass deviceClass, SP_DEVINFO_DATA deviceInfoData, string path, int index)
        {
            return new Device(deviceClass, deviceInfoData, path, index);
        }

        public void Dispose()
        {
            // Zeroing the handle makes a second Dispose do nothing.
            if (_deviceInfoSet != IntPtr.Zero)
            {
                SetupApi.SetupDiDestroyDeviceInfoList(_deviceInfoSet);
                _deviceInfoSet = IntPtr.Zero;
            }
        }
        #endregion
    }
}
