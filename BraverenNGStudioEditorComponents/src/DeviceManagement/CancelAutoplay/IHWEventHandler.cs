using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.CancelAutoplay
{
    // New Device Autoplay: http://msdn.microsoft.com/en-us/library/cc144118.aspx
    //
    // When Windows Presentation Foundation (WPF) Control Hosts Microsoft Win32 Applications: http://msdn2.microsoft.com/en-us/library/ms742522.aspx
    // Implement handler::IHWEventHandler2: http://msdn.microsoft.com/en-us/library/ms706686.aspx
    // Plug handler into registry: http://msdn.microsoft.com/en-us/library/cc144109.aspx
    [ComImport]
    [Guid("C1FB73D0-EC3A-4BA2-B512-8CDB9187B6D1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHWEventHandler
    {
        /// <summary>
        /// COM calls methods by position. Keep this order, add nothing in between, and keep the
        /// Guid unchanged. PreserveSig returns the HRESULT as an int instead of turning failures
        /// into exceptions.
        /// </summary>
        [PreserveSig]
        int Initialize(/* [in] LPCWSTR */ IntPtr initCmdLine);

        /// <summary>
        /// The three strings arrive as wide-character strings.
        /// </summary>
        [PreserveSig]
        int HandleEvent(
            /* [in] LPCWSTR */          StringBuilder deviceId,
            /* [in] LPCWSTR */          StringBuilder altDeviceId,
            /* [in] LPCWSTR */          StringBuilder eventType);

        /// <summary>
        /// The IHWEventHandler2::HandleEventWithContent function has been added to IHWEventHandler interface and is called when the Shell handles a new device, a media insertion, or a user initiated request. 
        /// </summary>
        /// <param name="deviceId">[in] Object device ID. For example \\?\SCSI#DiskNECCD-ROMDRIVE...  This Value is from the “arg1” EVENT INFORMATION</param>
        /// <param name="altDeviceId">[in] Alternate object device ID. For example, for a drive with drive letter \\?\Volume{GUID}. This Value is from the “arg2” EVENT INFORMATION</param>
        /// <param name="eventType">[in] Event type. This value is from the “event” EVENT INFORMATION</param>
        /// <param name="pDataObject">[in] Pointer to an IUnkown or IDataObject interface.</param>
        /// <returns>Returns S_FALSE on cancel auto run.</returns>
        [PreserveSig]
        int HandleEventWithContent(IntPtr deviceId, IntPtr altDeviceId, IntPtr eventType, IntPtr pDataObject);
    }
}
