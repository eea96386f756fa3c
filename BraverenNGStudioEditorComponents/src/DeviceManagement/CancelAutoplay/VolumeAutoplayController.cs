namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.CancelAutoplay
{
    #region Using directives

    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    #endregion

    /// <summary>
    /// The shell asks this interface, found in the running object table, before it shows AutoPlay
    /// for a volume (a card, a disc, a USB drive).
    /// </summary>
    [ComImport]
    [Guid("DDEFE873-6997-4e68-BE26-39B633ADBE12")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IQueryCancelAutoPlay
    {
        /// <summary>
        /// Returns S_FALSE to cancel AutoPlay, S_OK to let it run.
        /// </summary>
        [PreserveSig]
        int AllowAutoPlay([MarshalAs(UnmanagedType.LPWStr)] string path, int contentType,
            [MarshalAs(UnmanagedType.LPWStr)] string label, int serialNumber);
    }

    /// <summary>
    /// Cancels volume AutoPlay while registered: a class moniker of CLSID_QueryCancelAutoPlay
    /// is put into the running object table with this object (ole32: Windows only).
    /// </summary>
    [ComVisible(true)]
    public class VolumeAutoplayController : AutoplayControllerBase, IQueryCancelAutoPlay
    {
        protected const String clsidQueryCancelAutoPlay = "{331F1768-05A9-4ddd-B86E-DAE34DDC998A}";

        protected override void RegisterAutoplayMonitorCore()
        {
            Guid clsid = this.GetGuidOfInterfaceBeingRegistered();

            IMoniker moniker;
            int num = CreateClassMoniker(ref clsid, out moniker);
            if (num != 0)
                Marshal.ThrowExceptionForHR(num);

            IRunningObjectTable runningObjectTable = null;
            num = GetRunningObjectTable(0, out runningObjectTable);
            if (num != 0)
                Marshal.ThrowExceptionForHR(num);

            m_RegisterNumber = runningObjectTable.Register(ROTFLAGS_REGISTRATIONKEEPSALIVE, this, moniker);
        }

        protected override Guid GetGuidOfInterfaceBeingRegistered()
        {
            return new Guid(clsidQueryCancelAutoPlay);
        }

        /// <summary>
        /// The running object table registration needs no registry entry; both calls always throw
        /// NotSupportedException.
        /// </summary>
        public override void RegisterHandlerInRegistry()
        {
            throw new NotSupportedException();
        }

        public override void UnregisterHandlerFromRegistry()
        {
            throw new NotSupportedException();
        }

        int IQueryCancelAutoPlay.AllowAutoPlay(string path, int contentType, string label, int serialNumber)
        {
            AutoplayEventArgs autoplayArgs = new AutoplayEventArgs(path, (AutoplayContent)contentType, label, serialNumber.ToString());
            this.OnAutoplayDialogShowing(autoplayArgs);

            return autoplayArgs.Cancel ? S_FALSE : S_OK;
        }
    }
}
