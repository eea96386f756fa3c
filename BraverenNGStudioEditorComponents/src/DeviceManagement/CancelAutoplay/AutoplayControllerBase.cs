/*
 * Registers an object in the COM Running Object Table and turns the autoplay calls it then
 * receives into a cancellable .NET event. RegisterAutoplayMonitor delegates the actual
 * registration to the subclass's RegisterAutoplayMonitorCore, which must store the ROT cookie in
 * m_RegisterNumber; UnregisterAutoplayMonitor later revokes that cookie. IsRegisteredInROT records
 * whether a registration is live and raises IsRegisteredInROTChanged on every assignment.
 * Subclasses route incoming events through OnAutoplayDialogShowing, which applies IsEnabled and
 * CancelAutoplayByDefault before any subscriber runs. Disposal, whether explicit or through the
 * finalizer, unregisters at most once.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.CancelAutoplay
{
    public abstract class AutoplayControllerBase : IAutoplayController, IDisposable
    {
        protected const Int32 ROTFLAGS_REGISTRATIONKEEPSALIVE = 0x0001;
        protected const Int32 ROTFLAGS_ALLOWANYCLIENT = 0x0002;
        protected const Int32 S_FALSE = 0x0001;
        protected const Int32 S_OK = 0x00000000;

        private bool m_IsRunning;
        /// <summary>
        /// Cookie returned by IRunningObjectTable.Register in the subclass and handed back to
        /// Revoke; it is only meaningful while IsRegisteredInROT is true.
        /// </summary>
        protected int m_RegisterNumber;
        bool _disposed;
        bool _cancelAutoplayByDefault;

        /// <summary>
        /// Must register in the ROT and set m_RegisterNumber; throwing a COMException leaves the
        /// base flag false so registration can be retried.
        /// </summary>
        protected abstract void RegisterAutoplayMonitorCore();

        /// <summary>
        /// Identifier the subclass uses to build the moniker it registers under.
        /// </summary>
        protected abstract Guid GetGuidOfInterfaceBeingRegistered();

        [DllImport(@"ole32.dll", EntryPoint="CreateClassMoniker")]
        protected static extern int CreateClassMoniker( [In] ref Guid rclsid, out IMoniker ppmk);

        [DllImport(@"ole32.dll", EntryPoint = @"GetRunningObjectTable")]
        protected static extern int GetRunningObjectTable(
            UInt32 reserved,
            out IRunningObjectTable pprot);

        /// <summary>
        /// Does nothing if already registered. A COMException from registration, or a system without
        /// the COM libraries (DllNotFoundException), is swallowed and
        /// leaves IsRegisteredInROT false, so a later call tries again.
        /// </summary>
        public virtual void RegisterAutoplayMonitor()
        {
            if (this.IsRegisteredInROT)
                return;
            try
            {
                this.RegisterAutoplayMonitorCore();
                this.IsRegisteredInROT = true;
            }
            catch (Exception e) when (e is COMException || e is DllNotFoundException)
            {
            }
        }

        public virtual void UnregisterAutoplayMonitor()
        {
            if (!this.IsRegisteredInROT)
                return;
            IRunningObjectTable pprot = null;
            // The table is fetched again rather than cached; a failing HRESULT throws here, before
            // the flag is cleared, so the object still counts as registered.
            int num = GetRunningObjectTable(0, out pprot);
            if (num != 0)
                Marshal.ThrowExceptionForHR(num);
            try
            {
                // An ArgumentException from Revoke is ignored, so the flag below is still cleared
                // and a later register call starts fresh.
                pprot.Revoke(m_RegisterNumber);
            }
            catch (ArgumentException)
            {
            }
            this.IsRegisteredInROT = false;
        }

        public bool IsRegisteredInROT
        {
            get
            {
                return m_IsRunning;
            }
            // Raises the change event on every assignment, even when the value does not change,
            // and on the thread that set it.
            protected set
            {
                m_IsRunning = value;
                if (m_IsRunningChangedEvent != null)
                    m_IsRunningChangedEvent(this, EventArgs.Empty);
            }
        }

        public bool CancelAutoplayByDefault
        {
            get
            {
                return _cancelAutoplayByDefault;
            }

            set
            {
                _cancelAutoplayByDefault = value;
            }
        }

        private bool _isEnabled = true;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }
        /// <summary>
        /// Backing delegate; add and remove lock on this instance so concurrent subscriptions do
        /// not lose handlers.
        /// </summary>
        event EventHandler<AutoplayEventArgs> m_AutoplayDialogShowingEvent;

        public event EventHandler<AutoplayEventArgs> AutoplayDialogShowing
        {
            add
            {
                lock (this)
                {
                    m_AutoplayDialogShowingEvent += value;
                }
            }
            remove
            {
                lock (this)
                {
                    m_AutoplayDialogShowingEvent -= value;
                }
            }
        }

        event EventHandler m_IsRunningChangedEvent;

        public event EventHandler IsRegisteredInROTChanged
        {
            add
            {
                lock (this)
                {
                    m_IsRunningChangedEvent += value;
                }
            }
            remove
            {
                lock (this)
                {
                    m_IsRunningChangedEvent -= value;
                }
            }
        }

        /// <summary>
        /// When disabled it returns without touching e, so Cancel keeps whatever the caller put
        /// there. Otherwise the default cancel is applied first, so handlers see Cancel already
        /// true and may set it back to false.
        /// </summary>
        protected virtual void OnAutoplayDialogShowing(AutoplayEventArgs e)
        {
            if (_isEnabled == false)
                return;

            if (CancelAutoplayByDefault)
            {
                e.Cancel = true;
            }
            if (m_AutoplayDialogShowingEvent != null)
            {
                m_AutoplayDialogShowingEvent(this, e);
            }
        }

        /// <summary>
        /// The finalizer path also revokes the ROT registration through Dispose(false).
        /// </summary>
        ~AutoplayControllerBase()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The _disposed guard keeps a second Dispose, or the finalizer after an explicit
            // dispose, from revoking again.
            if (!_disposed)
            {
                UnregisterAutoplayMonitor();
            }

            _disposed = true;
        }

        #region IDisposable Members

        /// <summary>
        /// Explicit implementation, so callers must cast to IDisposable or use a using block;
        /// SuppressFinalize stops the finalizer from running Dispose again.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Registry hooks declared for subclasses; the base class itself never calls them.
        /// </summary>
        public abstract void RegisterHandlerInRegistry();

        public abstract void UnregisterHandlerFromRegistry();
    }
}
