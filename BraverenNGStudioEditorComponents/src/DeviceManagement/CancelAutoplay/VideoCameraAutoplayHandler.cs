/*
 * Registers a COM-visible handler in the Running Object Table under a hardware-event moniker built
 * from a fixed GUID, and implements IHWEventHandler so calls from the shell land on this object.
 * HandleEvent wraps the device ids and event type into AutoplayEventArgs, sends them through the
 * base OnAutoplayDialogShowing, and reports cancellation as S_FALSE. Initialize and
 * HandleEventWithContent only write a log entry and return 0. The registry methods are not
 * supported and throw.
 */
namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.CancelAutoplay
{
    #region Using directives

    using System;
    using System.Text;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;
    using System.Security.Permissions;
    using System.Runtime.InteropServices.ComTypes;
    using System.Diagnostics;

    #endregion

    /// <summary>
    /// Class identifier COM uses for this type; it differs from the GUID string below, which is the
    /// one the moniker is built from.
    /// </summary>
    [Guid("629A8DF8-D1C6-11DD-B484-784056D89593")]
    [ComVisible(true)]
    public class VideoCameraAutoplayHandler : AutoplayControllerBase, IHWEventHandler
    {
        #region Implementation of AutoplayControllerBase

        /// <summary>
        /// Parsed by GetGuidOfInterfaceBeingRegistered each time registration runs.
        /// </summary>
        protected const String guid = "{2ACEBB87-E068-441E-BE5C-695A24F0A06B}";

        [DllImport(@"shsvcs.dll", EntryPoint = "CreateHardwareEventMoniker")]
        protected static extern int CreateHardwareEventMoniker(
            [In] ref Guid rclsid,
            String eventHandler,
            out IMoniker ppmk);

        protected override void RegisterAutoplayMonitorCore()
        {
            Guid iid = this.GetGuidOfInterfaceBeingRegistered();

            IMoniker moniker;
            // A failing HRESULT is turned into an exception; a COMException from here is swallowed
            // by the base RegisterAutoplayMonitor, leaving the object unregistered.
            int num = CreateHardwareEventMoniker(ref iid, "!", out moniker);
            if (num != 0)
                Marshal.ThrowExceptionForHR(num);

            IRunningObjectTable runningObjectTable = null;
            num = GetRunningObjectTable(0, out runningObjectTable);
            if (num != 0)
                Marshal.ThrowExceptionForHR(num);

            // The flags keep the registration alive and let clients in any process retrieve it;
            // the returned cookie is what UnregisterAutoplayMonitor later revokes.
            m_RegisterNumber = runningObjectTable.Register(ROTFLAGS_REGISTRATIONKEEPSALIVE | ROTFLAGS_ALLOWANYCLIENT, this, moniker);
        }

        public override void RegisterHandlerInRegistry()
        {
            throw new NotSupportedException();
        }

        public override void UnregisterHandlerFromRegistry()
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IHWEventHandler Members

        int IHWEventHandler.Initialize(IntPtr initCmdLine)
        {
            try
            {
                // Any failure to write the log entry is swallowed so the COM call still returns
                // normally.
                EventLog.WriteEntry("VideoCameraAutoplayHandler", "IHWEventHandler Initialize fired");
            }
            catch (Exception)
            {
            }
            return 0;
        }

        int IHWEventHandler.HandleEvent(StringBuilder deviceId, StringBuilder altDeviceId, StringBuilder eventType)
        {
            try
            {
                EventLog.WriteEntry("VideoCameraAutoplayHandler", "IHWEventHandler HandleEvent fired");
            }
            catch (Exception)
            {
            }

            // The content type is always BlankCD, whatever event type arrives.
            AutoplayEventArgs autoItemArgs = new AutoplayEventArgs(eventType.ToString(), AutoplayContent.BlankCD, deviceId.ToString(), altDeviceId.ToString());
            this.OnAutoplayDialogShowing(autoItemArgs);

            // A cancelled event answers S_FALSE, anything else S_OK.
            if (autoItemArgs.Cancel)
                return S_FALSE;

            return S_OK;
        }

        int IHWEventHandler.HandleEventWithContent(IntPtr deviceId, IntPtr altDeviceId, IntPtr eventType, IntPtr pDataObject)
        {
            try
            {
                EventLog.WriteEntry("VideoCameraAutoplayHandler", "IHWEventHandler HandleEventWithContent fired");
            }
            catch (Exception)
            {
            }
            // Returns 0 without raising the event, so events that carry content never reach
            // AutoplayDialogShowing subscribers.
            return 0;
        }

        protected override Guid GetGuidOfInterfaceBeingRegistered()
        {
            return new Guid(guid);
        }

        #endregion
    }
}
