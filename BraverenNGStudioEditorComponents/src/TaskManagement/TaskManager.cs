/*
 * Presents the device, capture and import managers as one task manager. The current mode comes
 * from the selected device's type. Start, Stop, IsRunning and the button texts are forwarded to
 * the capture or import manager that the mode selects. State changes from both managers and
 * capture failures are re-raised as this object's own events, so the UI listens in one place. When
 * the mode is None, every call does nothing or reports idle.
 */
using System;
using System.Text;

using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.CaptureManagement;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;

using Braveren.NGStudio.Api.CyriRel;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.LocalizationTools;

namespace Braveren.NGStudio.EditorComponents.Import.TaskManagement
{
    public class TaskManager : ITaskManager, IPublicInterface
    {
        #region Private Members

        /// <summary>
        /// Changed only by the current device change handler and read by GetManager to choose the
        /// delegate.
        /// </summary>
        private TaskMode _mode = TaskMode.None;

        private DeviceManager _deviceManager = null;
        private CaptureManager _captureManager = null;
        private ImportManager _importManager = null;

        /// <summary>
        /// Localized once per instance; ActionText picks among these strings.
        /// </summary>
        private readonly string NoTask = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.TaskManagement.NoTask");
        private readonly string StartImport = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.TaskManagement.StartImport");
        private readonly string StopImport = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.TaskManagement.StopImport");
        private readonly string StartCapture = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.TaskManagement.StartCapture");
        private readonly string StopCapture = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.TaskManagement.StopCapture");
        private readonly string ScanAndImport = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.TaskManagement.ScanImport");

        #endregion

        public TaskManager(DeviceManager deviceManager, CaptureManager captureManager, ImportManager importManager)
        {
            // Published as the ITaskManager service before any fields are assigned or events
            // wired.
            PublicInterface.Publish<ITaskManager>(this);

            _deviceManager = deviceManager;
            _importManager = importManager;
            _captureManager = captureManager;

            _mode = TaskMode.None;

            // Monitor current device end changes
            _deviceManager.CurrentDeviceEndChange += OnDeviceManagerCurrentDeviceEndChange;

            // Monitor task manager state changes
            _captureManager.StateChanged += OnTaskManagerStateChanged;
            // Both managers share one handler, so either one's state change is re-raised as this
            // object's StateChanged.
            _importManager.StateChanged  += OnTaskManagerStateChanged;

            // Monitor capture failed event
            _captureManager.CaptureFailed += OnCaptureFailed;
        }

        #region ITaskManager Members

        public string Description
        {
            get
            {
                return "Task Manager";
            }
        }

        public string ActionText
        {
            get
            {
                // NoTask is returned when no manager is selected. ScanAndImport shares StopImport
                // text while running but has its own start text.
                string result = NoTask;
                ITaskManager manager = GetManager();
                if (manager!=null)
                {
                    switch (_mode)
                    {
                        case TaskMode.Import:
                        case TaskMode.StopMotion:
                        case TaskMode.Snapshot:
                        case TaskMode.DownloadAndImport:
                            result = manager.IsRunning ? StopImport : StartImport;
                            break;
                        case TaskMode.Capture:
                            result = manager.IsRunning ? StopCapture : StartCapture;
                            break;
                        case TaskMode.ScanAndImport:
                            result = manager.IsRunning ? StopImport : ScanAndImport;
                            break;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Returns null with no manager. ScanAndImport uses a fixed tooltip; other modes format the
        /// action text into a template.
        /// </summary>
        public string GetActionTooltipText()
        {
            ITaskManager manager = GetManager();
            if (manager != null)
            {
                if (_mode == TaskMode.ScanAndImport)
                {
                    return LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.TaskManagement.ScanImport.CustomToolTip.Content");
                }
                else
                {
                    // Every "{}" is removed first, because string.Format would reject empty braces
                    // in the template.
                    string tooltipFormat = Braveren.LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.ImportControl.Button.TaskButton.ToolTipFormat").Replace("{}", string.Empty);
                    return string.Format(tooltipFormat, ActionText);
                }
            }
            return null;
        }

        public TaskMode Mode
        {
            get
            {
                return _mode;
            }
        }

        public event EventHandler StateChanged;

        private void OnTaskManagerStateChanged(object sender, EventArgs e)
        {
            Update();
        }

        /// <summary>
        /// All import-like modes map to the import manager, Capture maps to the capture manager,
        /// and None maps to null.
        /// </summary>
        ITaskManager GetManager()
        {
            ITaskManager manager = null;

            switch (_mode)
            {
                case TaskMode.Import:
                case TaskMode.StopMotion:
                case TaskMode.Snapshot:
                case TaskMode.ScanAndImport:
                case TaskMode.DownloadAndImport:
                    manager = _importManager;
                    break;
                case TaskMode.Capture:
                    manager = _captureManager;
                    break;
                case TaskMode.None:
                default:
                    break;
            }

            return manager;
        }

        void Update()
        {
            if (StateChanged != null)
            {
                StateChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The mode is chosen by the device's runtime type in this order, so a type matching
        /// several checks takes the first. A null or unrecognized device gives None.
        /// </summary>
        private void OnDeviceManagerCurrentDeviceEndChange(object sender, EventArgs e)
        {
            MediaDevice mediaDevice = _deviceManager.CurrentDevice;
            TaskMode mode = TaskMode.None;

            if (mediaDevice != null)
            {
                if (mediaDevice is ImportDevice)
                {
                    mode = TaskMode.Import;
                }
                else if (mediaDevice is CloudDevice)
                {
                    mode = TaskMode.DownloadAndImport;
                }
                else if (mediaDevice is CaptureDevice)
                {
                    mode = TaskMode.Capture;
                }
                else if (mediaDevice is StopMotionDevice)
                {
                    mode = TaskMode.StopMotion;
                }
                else if (mediaDevice is GrabFrameDevice)
                {
                    mode = TaskMode.Snapshot;
                }
                else if (mediaDevice is ScanForMediaDevice)
                {
                    mode = TaskMode.ScanAndImport;
                }
            }

            _mode = mode;

            Update();
        }

        public event EventHandler CaptureFailed;

        /// <summary>
        /// Re-raised with this manager as the sender instead of the capture manager.
        /// </summary>
        private void OnCaptureFailed(object sender, EventArgs ea)
        {
            if (CaptureFailed != null)
                CaptureFailed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does nothing when no manager is selected.
        /// </summary>
        public void Start()
        {
            ITaskManager manager = GetManager();
            if (manager != null)
            {
                manager.Start();
            }
        }

        public void Stop()
        {
            ITaskManager manager = GetManager();
            if (manager != null)
            {
                manager.Stop();
            }
        }

        public bool IsRunning
        {
            get
            {
                ITaskManager manager = GetManager();
                // Reports false when no manager is selected.
                return (manager != null && manager.IsRunning);
            }
        }

        #endregion
    }
}
