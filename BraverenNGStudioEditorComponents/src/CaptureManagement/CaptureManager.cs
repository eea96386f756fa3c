/*
 * Runs one capture session at a time and registers the captured file with the media import
 * database. Start reads the device's duration type and chooses one of two paths: a manual flow
 * that tells the device to play and starts capture directly, or a flow driven by
 * DurationCaptureManager. Before either path begins, Start builds a file name, pushes the settings
 * and path to the device, creates the folder, opens the import job and suspends background
 * activity. Stop undoes these steps and is called by the user, by device and duration events, by
 * low disk space and by a disconnect. The _isRunning flag keeps a second Start or Stop from doing
 * anything. Each StartDBImportJob is paired with an EndDBImportJob, either in Stop or in Start's
 * rollback when capture fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using System.Runtime.InteropServices.ComTypes;
using CyriRel;
using Braveren.NGStudio.ElromexTools;
using Braveren.AppFramework;

using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.CyriRel;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;

using System.Windows;

namespace Braveren.NGStudio.EditorComponents.Import.CaptureManagement
{
    public class CaptureManager : ITaskManager, IPublicInterface
    {
        /// <summary>
        /// The current device. The Device setter moves the CapturingStopped and DeviceStopped
        /// handlers onto whatever value it holds.
        /// </summary>
        private PinnacleDevice _elrenoDevice = null;
        private CaptureSettings _settings = new CaptureSettings();
        /// <summary>
        /// Guards Start and Stop. It is set before capture begins and cleared before the import job
        /// ends.
        /// </summary>
        private bool _isRunning = false;
        /// <summary>
        /// Dispatcher of the constructing thread. Stop uses it to queue the preview restart, so
        /// construct the manager on a thread that runs a dispatcher.
        /// </summary>
        private Dispatcher _dispatcher = null;
        /// <summary>
        /// Fetched and subscribed on the first Start only, so later Starts do not add the handler
        /// again.
        /// </summary>
        private ILowDiskSpaceObserver _lowDiskSpaceObserver = null;
        /// <summary>
        /// Non-null only while a duration-type capture is active. Start creates it and Stop
        /// disposes of the reference.
        /// </summary>
        private DurationCaptureManager _durationCaptureManager = null;

        /// <summary>
        /// File extensions that GenerateCaptureFileName picks from according to the profile's
        /// capture format.
        /// </summary>
        private static readonly string MpegFileExt = ".mpg";
        private static readonly string AviFileExt = ".avi";
        private static readonly string Mp4FileExt = ".mp4";
        private static readonly string M2tFileExt = ".m2t";
        private static readonly string M2vFileExt = ".m2v";

        #region Constructor

        public CaptureManager()
        {
            _dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
        }

        #endregion

        #region Properties

        #region ITaskManager Members

        public string Description
        {
            get
            {
                return "Capture Task Manager";
            }
        }

        #endregion

        // Set the device from the device manager
        public PinnacleDevice Device
        {
            get { return _elrenoDevice; }
            // Detaches both handlers from the old device before attaching them to the new one, so
            // a device never keeps a stale subscription. Assigning the same instance again is a
            // no-op, which avoids double subscriptions.
            set
            {
                if (value != _elrenoDevice)
                {
                    if (_elrenoDevice != null)
                    {
                        _elrenoDevice.CapturingStopped -= OnCapturingStopped;
                    }
                    // DeviceStopped exists only on ControllableDevice, so the handler is wired
                    // only when the cast succeeds; plain devices get CapturingStopped alone.
                    var controlledDevice = _elrenoDevice as ControllableDevice;
                    if (controlledDevice != null)
                    {
                        controlledDevice.DeviceStopped -= OnDeviceStopped;
                    }

                    _elrenoDevice = value;

                    if (_elrenoDevice != null)
                    {
                        _elrenoDevice.CapturingStopped += OnCapturingStopped;
                    }
                    controlledDevice = _elrenoDevice as ControllableDevice;
                    if (controlledDevice != null)
                    {
                        controlledDevice.DeviceStopped += OnDeviceStopped;
                    }
                }
            }
        }

        // Set Capture Setting
        public CaptureSettings Settings
        {
            set
            {
                // Null and same-instance assignments are ignored, so _settings stays non-null for
                // every reader in this class.
                if (value != _settings && value != null)
                {
                    _settings = value;
                }
            }

            get { return _settings; }
        }

        public bool IsActivated
        {
            // Reads Device directly, so Device must be set before this is queried.
            get { return Device.IsActivated; }
        }

        /// <summary>
        /// Assigned by Start from GenerateCaptureFileName. GetDestinationFilePath and the device
        /// path both depend on it being set first.
        /// </summary>
        public string CaptureFileName
        {
            get;
            set;
        }

        public long CaptureFileLength
        {
            get
            {
                // Returns -1 when the file does not exist yet. For example, a capture that failed
                // before writing anything yields -1, and EndDBImportJob then skips the import.
                string fileFullPath = GetDestinationFilePath();
                if (!string.IsNullOrEmpty(fileFullPath))
                {
                    FileInfo fileInfo = new FileInfo(fileFullPath);
                    if (fileInfo.Exists)
                    {
                        return fileInfo.Length;
                    }
                }

                return -1;
            }
        }

        #region Private Methods

        /// <summary>
        /// Low disk space ends only a running capture. The observer event may fire at any time
        /// after the first Start.
        /// </summary>
        private void OnLowDiskSpaceObserverVideoLowDiskSpaceChanged(object sender, EventArgs e)
        {
            if (_lowDiskSpaceObserver.VideoLowDiskSpace && _isRunning)
            {
                Stop();
            }
        }

        /// <summary>
        /// Returns null when FolderPath is empty. A Custom type with an empty subfolder, or any
        /// type not listed, falls back to FolderPath itself.
        /// </summary>
        private string GetDestinationDirectory()
        {
            string destFolder = null;
            string folderPath = _settings.FolderPath;
            string subfolder = _settings.Subfolder;
            SubfolderType type = _settings.SubfolderType;

            if (!string.IsNullOrEmpty(folderPath))
            {
                destFolder = folderPath;
                switch (type)
                {
                    //Import settings to Root (<Folder>)
                    case SubfolderType.Root:
                        destFolder = folderPath;
                        break;

                    //Customize sub-folder, for example, import to “Video Capture”.
                    case SubfolderType.Custom:
                        if (!string.IsNullOrEmpty(subfolder))
                        {
                            destFolder = Path.Combine(folderPath, subfolder);
                        }
                        break;

                    //Import to “<AppImportFolder>\YYYY-MM-DD” sub-folder.
                    case SubfolderType.DateDaily:
                    case SubfolderType.BraverenConsumer:
                        {
                            DateTime date = DateTime.Today;
                            // Zero-padded four-digit year and two-digit month and day. The
                            // BraverenConsumer type shares this daily folder.
                            string datestring = string.Format("{0:d4}-{1:d2}-{2:d2}", date.Year, date.Month, date.Day);
                            destFolder = Path.Combine(folderPath, datestring);
                        }
                        break;

                    //Import to “<Folder>\YYYY-MM” sub-folder.
                    case SubfolderType.DateMonthly:
                        {
                            DateTime date = DateTime.Today;
                            // The arguments are passed month first, but the indices put the year
                            // first, giving the yyyy-MM form.
                            string datestring = string.Format("{1:d4}-{0:d2}", date.Month, date.Year);
                            destFolder = Path.Combine(folderPath, datestring);
                        }
                        break;
                    default:
                        break;
                }
            }

            return destFolder;
        }

        /// <summary>
        /// Joins with a literal backslash rather than Path.Combine. A null directory formats as
        /// empty, so the result then starts with the separator.
        /// </summary>
        private string GetDestinationFilePath()
        {
            string folderPath = GetDestinationDirectory();
            string fileName = CaptureFileName;
            string destFilePath = string.Format("{0}\\{1}", folderPath, fileName);
            return destFilePath;
        }

        /// <summary>
        /// Also handles DurationCaptureManager.StateChanged. A stop reported while the duration
        /// manager is in its MovingToStart stage is ignored so capture continues; any other stop
        /// ends the capture.
        /// </summary>
        private void OnDeviceStopped(object sender, EventArgs e)
        {
            if (_durationCaptureManager != null)
            {
                if (_durationCaptureManager.Stage != DurationCaptureManager.CaptureStage.MovingToStart)
                {
                    Stop();
                }
            }
            else
            {
                Stop();
            }
        }

        private void OnCapturingStopped(object sender, EventArgs e)
        {
            Stop();
        }

        /// <summary>
        /// Reads _isRunning before Stop clears it, so CaptureFailed fires only when a capture was
        /// actually in progress.
        /// </summary>
        private void OnDeviceDisconnecting(object sender, EventArgs e)
        {
            bool isRunning = _isRunning;
            Stop();

            if (isRunning && CaptureFailed != null)
            {
                CaptureFailed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Must run after CaptureFileName is assigned, because the device path is derived from it.
        /// </summary>
        private void InitializeCaptureControl()
        {
            // Set the capturing settings by the device
            Device.UpdateSettings(_settings);
            // Set the device capturing file path.
            Device.CaptureFileName = GetDestinationFilePath();
        }

        /// <summary>
        /// Defaults to .avi when there is no profile or when its format matches none of the
        /// branches. The folder, base name and extension are then handed to
        /// FileNameUtils.GenerateNextFileName.
        /// </summary>
        private string GenerateCaptureFileName()
        {
            string fileExtension = AviFileExt;

            if(_settings.Profile != null)
            {
                if (_settings.Profile.CaptureFormat == CaptureFormat.DV ||
                    _settings.Profile.CaptureFormat == CaptureFormat.MJPEG ||
                    _settings.Profile.CaptureFormat == CaptureFormat.DIVX)
                {
                    fileExtension = AviFileExt;
                }
                else if (_settings.Profile.CaptureFormat == CaptureFormat.MPEG4)
                {
                    fileExtension = Mp4FileExt;
                }
                else if (_settings.Profile.CaptureFormat == CaptureFormat.MPEG1 ||
                    _settings.Profile.CaptureFormat == CaptureFormat.MPEG2)
                {
                    fileExtension = MpegFileExt;
                }
                else if (_settings.Profile.CaptureFormat == CaptureFormat.MPEG_TS)
                {
                    fileExtension = M2tFileExt;
                }
                else if (_settings.Profile.CaptureFormat == CaptureFormat.MPEG_ES)
                {
                    fileExtension = M2vFileExt;
                }
            }

            string folderPath = GetDestinationDirectory();
            return FileNameUtils.GenerateNextFileName(folderPath, _settings.CaptureFileName, fileExtension);
        }

        #endregion

        // Check if the specified file is already in the database.
        public static bool IsFileAlreadyImported(string destinationFilePath)
        {
            IMediaImportAccess mediaImportAccess = PublicInterface.Get<IMediaImportAccess>();

            Trace(DebugLog.EventLevel, "Checking inport file...");

            FileImportCheckResult result = mediaImportAccess.IsFileAlreadyImported(destinationFilePath, false);

            Trace(DebugLog.EventLevel, "Done.\n");

            // Any result other than Pass counts as already imported, so partial or
            // ambiguous results block a re-import.
            return (result != FileImportCheckResult.Pass);
        }

        // Start preparing a file for import.
        // EndDBImportJob must be called afterwards to complete the importing process.
        public static void StartDBImportJob( string filePath, MediaImportFileMetaData metaData)
        {
            IMediaImportAccess mediaImportAccess = PublicInterface.Get<IMediaImportAccess>();

            Trace(DebugLog.EventLevel, "Import preparing...");

            // Marks the job as a capture and adds it to the latest import collection before the
            // job begins.
            MediaImportJobSummary jobSummary = new MediaImportJobSummary();
            jobSummary.IsCapture = true;
            jobSummary.AddToLatestImportCollection = true;

            // Only MediaImportException is caught and logged, so the caller carries on even if the
            // job did not begin; other exceptions reach the caller.
            try
            {                
                mediaImportAccess.BeginJob(jobSummary);
                mediaImportAccess.PrepareFileImport(filePath, metaData);
                Trace(DebugLog.EventLevel, "Done.\n");
            }
            catch (MediaImportException mix)
            {
                Trace(DebugLog.ErrorLevel, "Starting import failed.\n");
                Trace(DebugLog.ErrorLevel, mix.Message);
            }
        }

        // Import the captured file if it exists and end the import job.
        public static void EndDBImportJob(long fileSize, MediaImportFilePostMetaData postMetaData)
        {
            IMediaImportAccess mediaImportAccess = PublicInterface.Get<IMediaImportAccess>();
            Trace(DebugLog.EventLevel, "Import finishing...");

            // EndJob runs whether or not a file was imported. A negative size skips ImportFile and
            // ReportProgress, and every exception is logged and swallowed.
            try
            {
                if (fileSize >= 0)  // Success
                {  
                    mediaImportAccess.ImportFile(postMetaData);

                    mediaImportAccess.ReportProgress(fileSize);
                }

                mediaImportAccess.EndJob();                                
                Trace(DebugLog.EventLevel, "Done.\n");
            }
            catch (MediaImportException mix)
            {
                Trace(DebugLog.ErrorLevel, "Import failed.\n");
                Trace(DebugLog.ErrorLevel, mix.Message);
            }
            catch (Exception ex)
            {
                Trace(DebugLog.ErrorLevel, "Import failed.\n");
                Trace(DebugLog.ErrorLevel, ex.Message + '\n');
                Trace(DebugLog.ErrorLevel, ex.StackTrace);
            }
        }

        private delegate void EndDBImportDelegate(long fileLength, MediaImportFilePostMetaData postMetaData);

        /// <summary>
        /// Passes suspend straight to the statistics service. When the service is absent, nothing
        /// happens and nothing is logged.
        /// </summary>
        private static void SuspendBackgroundActivity(bool suspend)
        {
            IStatistics statsService = PublicInterface.Get<IStatistics>();
            if (statsService != null)
            {
                statsService.ControlBackgroundActivity(suspend, null);
                Trace(DebugLog.EventLevel, "Background activity turned " +
                                           (suspend ? "off" : "on") + ".\n");
            }
        }

        /// <summary>
        /// Every trace in this class goes to DebugLog under the CaptureManagerUser channel.
        /// </summary>
        private static void Trace(uint level, string message)
        {
            DebugLog.Trace(DebugLog.CaptureManagerUser, level, message);
        }

        #endregion

        #region ITaskManager Members

        public event EventHandler StateChanged;

        public void Start()
        {
            // Subscribes once, on the first Start, to the low disk space notification.
            if (_lowDiskSpaceObserver == null)
            {
                _lowDiskSpaceObserver = PublicInterface.Get<ILowDiskSpaceObserver>();
                _lowDiskSpaceObserver.VideoLowDiskSpaceChanged += OnLowDiskSpaceObserverVideoLowDiskSpaceChanged;
            }

            // A Start while already running does nothing.
            if (!_isRunning)
            {
                ControllableDevice controllableDevice = Device as ControllableDevice;
                if (controllableDevice != null)
                {
                    // An Unknown duration type returns before any file name, job or flag is
                    // touched. Devices that are not controllable skip this choice and use the
                    // manual path.
                    DurationCaptureType type = controllableDevice.DurationType;
                    // In Manual mode the device is only told to play. An Unknown duration type
                    // aborts Start before any state is changed.
                    if (type == DurationCaptureType.Manual)
                    {
                        _durationCaptureManager = null;

                        //Start play
                        controllableDevice.DevicePlay();
                    }
                    else if (type != DurationCaptureType.Unknown)
                    {
                        _durationCaptureManager = new DurationCaptureManager(_dispatcher, controllableDevice);
                        // The duration manager's state changes are routed to OnDeviceStopped,
                        // which decides whether to stop.
                        _durationCaptureManager.StateChanged += OnDeviceStopped;
                    }
                    else
                    {
                        return;
                    }
                }

                // The file name must exist before InitializeCaptureControl and
                // GetDestinationFilePath, both of which read it.
                CaptureFileName = GenerateCaptureFileName();
                
                // Prepare for capture
                InitializeCaptureControl();

                // Create capture destination folder if it doesn't exist
                string folderPath = GetDestinationDirectory();
                // With no configured folder, no directory is created, and the path has no folder
                // part.
                if (!string.IsNullOrEmpty(folderPath))
                {
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }
                }

                // Set import settings and start import DB job.
                string destFilePath = GetDestinationFilePath();
                MediaImportFileMetaData metaData = new MediaImportFileMetaData();
                // The size is unknown at start and is reported later in EndDBImportJob.
                metaData.FileSize = -1;
                // Scene detection is requested only when the device supports it and its method is
                // not None.
                metaData.DetectScenes = Device.CanDetectScenes ? (Device.SceneDetectionSettings.Method != SceneDetectMethod.None) : false;
                StartDBImportJob(destFilePath, metaData);

                // Suspend background activity while capturing is in progress.
                SuspendBackgroundActivity(true);

                // In the duration path, the duration manager starts capture itself, so only the
                // flag and the notification happen here.
                if (_durationCaptureManager != null)
                {
                    _durationCaptureManager.Start();

                    _isRunning = true;
                    if (StateChanged != null)
                    {
                        StateChanged(this, EventArgs.Empty);
                    }
                }
                else
                {
                    // The flag is set and listeners notified before StartCapture, so a failure
                    // below raises StateChanged a second time with the flag cleared.
                    _isRunning = true;
                    if (StateChanged != null)
                    {
                        StateChanged(this, EventArgs.Empty);
                    }

                    // On failure, Start repeats Stop's cleanup inline: the device stops, the
                    // import job ends, background activity resumes and the flag clears.
                    if (!Device.StartCapture())
                    {
                        Device.Stop();
                        MediaImportFilePostMetaData postMetaData = new MediaImportFilePostMetaData();

                        if (!String.IsNullOrEmpty(_settings.CurrentCollection))
                        {
                            postMetaData.Collections = new List<string> { _settings.CurrentCollection };
                        }
                        if (!String.IsNullOrEmpty(_settings.CurrentTag))
                        {
                            postMetaData.Tags = new List<string> { _settings.CurrentTag };
                        }
                        EndDBImportJob(CaptureFileLength, postMetaData);

                        // Turn activities back on after capturing stops.
                        SuspendBackgroundActivity(false);

                        _isRunning = false;

                        if (StateChanged != null)
                        {
                            StateChanged(this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        // Subscribed only after a successful start; Stop removes the handler.
                        Device.Disconnecting += OnDeviceDisconnecting;
                    }
                }
            }
        }

        /// <summary>
        /// Safe to call repeatedly; it does nothing unless a capture is running.
        /// </summary>
        public void Stop()
        {
            if (_isRunning)
            {
                // Stop device capturing
                if (_durationCaptureManager != null)
                {
                    // Unsubscribes before dropping the reference so a late duration event cannot
                    // reach OnDeviceStopped.
                    _durationCaptureManager.Stop();
                    _durationCaptureManager.StateChanged -= OnDeviceStopped;
                    _durationCaptureManager = null;
                }

                if (Device != null)
                {
                    // Stops capture first, then the transport of controllable devices, then drops
                    // the disconnect handler.
                    Device.Stop();
                    if (Device is ControllableDevice)
                    {
                        ((ControllableDevice)Device).DeviceStop();
                    }
                    Device.Disconnecting -= OnDeviceDisconnecting;
                }

                // Cleared before the import job ends and before StateChanged, so handlers see the
                // capture as stopped.
                _isRunning = false;

                // Stop import DB job.
                MediaImportFilePostMetaData postMetaData = new MediaImportFilePostMetaData();

                if (!String.IsNullOrEmpty(_settings.CurrentCollection))
                {
                    postMetaData.Collections = new List<string> { _settings.CurrentCollection };
                }
                if (!String.IsNullOrEmpty(_settings.CurrentTag))
                {
                    postMetaData.Tags = new List<string> { _settings.CurrentTag };
                }
                // The file length is read after the device has stopped. When the file is missing,
                // the value is -1 and no import happens.
                EndDBImportJob(CaptureFileLength, postMetaData);

                // Turn activities back on after capturing stops.
                SuspendBackgroundActivity(false);

                if (Device != null)
                {
                    // The preview restart is queued at Background priority on the construction
                    // dispatcher instead of being called inline.
                    _dispatcher.BeginInvoke(new ThreadStart(Device.StartPreview), DispatcherPriority.Background, null);
                }

                if (StateChanged != null)
                {
                    StateChanged(this, EventArgs.Empty);
                }
            }
        }

        public bool IsRunning
        {
            get { return _isRunning; }
        }

        #endregion

        /// <summary>
        /// Raised only from OnDeviceDisconnecting, and only when a capture was running at the time.
        /// </summary>
        public event EventHandler CaptureFailed;
    }
}
