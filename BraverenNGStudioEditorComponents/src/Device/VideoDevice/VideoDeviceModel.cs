/*
 * Runs one capture device for the import screen. It shows the device's timecodes, audio levels,
 * dropped frames and data rate to bindings, picks a capture profile, and turns transport commands
 * and a playback slider into device calls. Activate must come after Initialize, because it reads a
 * feature flag from the root import model that Initialize stores. Video and audio settings are
 * loaded from the shared control panel adapter by device name on activation and written back on
 * deactivation, while the device is still held. CheckSignal and UpdateScenes are internal and not
 * called here; they detect a signal and add scene thumbnails to Frames under _lock. UI work is
 * posted through the dispatcher captured at construction.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.Layout;
using Braveren.NGStudio.EditorComponents.Import.Controls.VideoControls;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.CaptureManagement;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice
{
    /// <summary>
    /// Contains the device dependent data and behaviors for the video device.
    /// </summary>
    public class VideoDeviceModel : VideoModel, IVideoDeviceModel
    {
        /// <summary>
        /// Video model identifier.
        /// </summary>
        public static readonly string ModelId = "VideoDeviceModel";

        #region Fields

        /// <summary>
        /// The root import model.
        /// </summary>
        private ImportModel _importModel;

        /// <summary>
        /// The current playback device state.
        /// </summary>
        private PlaybackDeviceState _currentDeviceState = PlaybackDeviceState.Pause;

        /// <summary>
        /// The devices.
        /// </summary>
        private PinnacleDevice _device = null;

        /// <summary>
        /// The video capture profile.
        /// </summary>
        private CaptureProfile _profile = null;

        /// <summary>
        /// The _ frames that are stored for thumbnails.
        /// </summary>
        private ObservableCollection<Object> _frames = new ObservableCollection<object>();

        /// <summary>
        /// Dispatcher of the thread that built the model. ExecuteCommand and UpdateCommandButtons
        /// post their work through it, so it must be non-null when they run.
        /// </summary>
        private Dispatcher _dispatcher = null;

        /// <summary>
        /// Guards _frames while it is cleared or added to, and guards the read-compare-store of
        /// _currentDeviceState in the DeviceStateValue setter.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// The dimension ratio of the thumbnail to the original frame size.
        /// </summary>
        private static int _thumbnailDimensionRatio = 10;

        /// <summary>
        /// Source of the low-disk flag. ModelActionEnabled returns false while video disk space is
        /// low, and each change of the flag re-raises the model action state through
        /// OnLowDiskSpaceVideoLowDiskSpaceChanged.
        /// </summary>
        private ILowDiskSpaceObserver _lowDiskSpace = null;

        /// <summary>
        /// Tracks whether the task manager is running a capture task. Only
        /// OnTaskManagerStateChanged sets it. While it is true, CanExecuteCommon disables the
        /// transport commands.
        /// </summary>
        private bool _isCapturing = false;

        /// <summary>
        /// Computed in Activate from the caller's useDurationControl flag and the import model's
        /// duration-control feature switch. Both must be true.
        /// </summary>
        private bool _isDurationAllowed = true;

        /// <summary>
        /// Switch set from outside that vetoes the transport and full-screen commands whatever the
        /// device state. New Scene ignores it.
        /// </summary>
        private bool _isCanExecuteCommon = true;

        /// <summary>
        /// Video standard read on the previous CheckSignal pass. The value -1 means no reading yet;
        /// resetstatus puts it back to -1.
        /// </summary>
        private int prev_standard = -1;

        /// <summary>
        /// Video standard read on the latest CheckSignal pass. When it equals prev_standard and is
        /// not -1, the standard counts as stable.
        /// </summary>
        private int curr_standard = -1;

        /// <summary>
        /// Set to true when CheckSignal confirms a stable standard on a device that is not
        /// inactive. Only resetstatus clears it.
        /// </summary>
        public bool autoDected;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Every command is built once here. Each one reads the device and flags when it runs, so
        /// the same command objects serve across Activate and Deactivate cycles.
        /// </summary>
        public VideoDeviceModel()
        {
            // Dispatcher.FromThread returns null for a thread that has no dispatcher. The later
            // BeginInvoke calls therefore depend on the model being constructed on a dispatcher
            // thread.
            _dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
            _lowDiskSpace = PublicInterface.Get<ILowDiskSpaceObserver>();
            // A change in low disk space re-evaluates ModelActionEnabled through
            // FireModelActionStateChangedEvent.
            _lowDiskSpace.VideoLowDiskSpaceChanged += OnLowDiskSpaceVideoLowDiskSpaceChanged;
            _CmdFastRewind = new ModelCommand(ExecuteFastRewind, CanExecuteCommon);
            _CmdFrameBack = new ModelCommand(ExecuteFrameBack, CanExecuteCommon);
            _CmdTogglePlay = new ModelCommand(ExecuteTogglePlay, CanExecuteCommon);
            _CmdTogglePause = new ModelCommand(ExecuteTogglePause, CanExecuteCommon);
            _CmdStop = new ModelCommand(ExecuteStop, CanExecuteCommon);
            _CmdFrameForward = new ModelCommand(ExecuteFrameForward, CanExecuteCommon);
            _CmdFastForward = new ModelCommand(ExecuteFastForward, CanExecuteCommon);
            // New Scene has its own CanExecute because it is usable only during capture, while the
            // transport commands are blocked during capture.
            _CmdNewScene = new ModelCommand(ExecuteNewScene, CanExecuteNewScene);
            _CmdFullScreenView = new ModelCommand(ExecuteFullScreenView, CanExecuteFullScreenView);

        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the Video Device.
        /// </summary>
        public PinnacleDevice Device
        {
            get
            {
                return _device;
            }
        }

        /// <summary>
        /// Null when the held device is not a ControllableDevice. The transport commands,
        /// DeviceTimeCode and ExecuteCommand all branch on this value.
        /// </summary>
        public ControllableDevice ControllableDevice
        {
            get
            {
                return _device as ControllableDevice;
            }
        }

        /// <summary>
        /// Gets the captured frames.
        /// </summary>
        public ObservableCollection<Object> Frames
        {
            get
            {
                return _frames;
            }
            set
            {
                _frames = value;
            }
        }

        /// <summary>
        /// Gets the device timecode.
        /// </summary>
        public CyriRel.TimeCode DeviceTimeCode
        {
            get
            {
                // Calls UpdateDeviceTimeCode before reading DeviceTime, so each get queries the
                // device again. Without a controllable device the getter returns a default
                // TimeCode.
                if (ControllableDevice != null)
                {
                    ControllableDevice.UpdateDeviceTimeCode();
                    return ControllableDevice.DeviceTime;
                }
                return new CyriRel.TimeCode();
            }
        }

        /// <summary>
        /// Gets the captured timecode.
        /// </summary>
        public CyriRel.TimeCodeVisual CapturedTimeCode
        {
            get
            {
                // With no device, a new TimeCodeVisual is returned. A Reset call on that object,
                // as in OnTaskManagerStateChanged, affects only that temporary object.
                if (Device != null)
                {
                    return Device.CapturedTime;
                }
                return new CyriRel.TimeCodeVisual();
            }
        }

        /// <summary>
        /// Gets the count of dropped frames.
        /// </summary>
        public int DroppedFramesCount
        {
            get
            {
                if (Device != null)
                {
                    // Returns 0 when no device is held.
                    return Device.DroppedFramesCount;
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets the value that represents the audio level on the left channel.
        /// </summary>
        public double AudioLevelLeft
        {
            get
            {
                // The level is Value divided by (Max - Min). For example, Max 100, Min 0 and Value
                // 40 give 0.4. It stays 0 when there is no device, no parameter, or the parameter
                // is marked NotSupported.
                double ratio = 0;
                if (Device != null)
                {
                    CyriRel.DeviceParameter param = Device.AudioLevelLeft;
                    if (param != null && !param.NotSupported)
                    {
                        double range = param.Max - param.Min;
                        ratio = (param.Value + 0.0) / range;
                    }
                }

                return ratio;
            }
        }

        /// <summary>
        /// Gets the value that represents the audio level on the right channel.
        /// </summary>
        public double AudioLevelRight
        {
            get
            {
                // Same computation as AudioLevelLeft, using the right channel parameter. For
                // example, Max 100, Min 0 and Value 75 give 0.75.
                double ratio = 0;
                if (Device != null)
                {
                    CyriRel.DeviceParameter param = Device.AudioLevelRight;
                    if (param != null && !param.NotSupported)
                    {
                        double range = param.Max - param.Min;
                        ratio = (param.Value + 0.0) / range;
                    }
                }

                return ratio;
            }
        }

        /// <summary>
        /// Gets or sets the device state slider value. This property is directly connected to the TrackBar value from video controls.
        /// </summary>
        public double DeviceStateValue
        {
            get
            {
                // The current state's enum number is returned as a double so the TrackBar can bind
                // to it directly.
                return (double)_currentDeviceState;
            }
            set
            {
                lock (_lock)
                {
                    // The slider position is rounded and cast to a state: 2.4 gives 2 and 2.6
                    // gives 3. Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
                    PlaybackDeviceState newState = (PlaybackDeviceState)(int)Math.Round(value);
                    // A command is sent only when the rounded state really changes. Slider updates
                    // that round to the current state send nothing.
                    if (_currentDeviceState != newState)
                    {
                        _currentDeviceState = newState;
                        // ExecuteCommand only queues the device call on the dispatcher, so the
                        // lock covers just the compare and store, not the device work.
                        ExecuteCommand(newState);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the current video capture profile.
        /// </summary>
        public CaptureProfile Profile
        {
            get
            {
                return _profile;
            }
            set
            {
                _profile = value;
                // The profile reaches the device only when it is neither previewing nor capturing.
                // Otherwise the value is stored, and the capture format and events below still
                // run. UpdateProfile calls SetProfile unconditionally afterwards.
                if (_device.State != PinnacleDevice.DeviceState.Previewing && _device.State != PinnacleDevice.DeviceState.Capturing)
                {
                    _device.SetProfile(_profile);
                }

                if (_profile != null)
                {
                    // The capture format is copied between two enum types by its integer value.
                    _device.CaptureFormat = (CyriRel.CaptureFormat)(int)_profile.CaptureFormat;
                }

                // The data rate from GetDataRate depends on the profile, so listeners are told to
                // recompute it, then ProfileChanged follows.
                FireDataRateChangedEvent();

                if (ProfileChanged != null)
                {
                    ProfileChanged(this, EventArgs.Empty);
                }
            }
        }

        public bool IsCapturing
        {
            get
            {
                return _isCapturing;
            }
            private set
            {
                // PropertyChanged is raised only when the value actually flips.
                if (value != _isCapturing)
                {
                    _isCapturing = value;
                    OnPropertyChanged("IsCapturing");
                }
            }
        }

        public bool IsDurationAllowed
        {
            get
            {
                return _isDurationAllowed;
            }
        }

        #endregion Properties

        /// <summary>
        /// Updates the profile.
        /// </summary>
        public void UpdateProfile()
        {
            // SelectProfile assigns Profile through its setter, which may skip SetProfile while
            // previewing or capturing. The explicit SetProfile then pushes the profile regardless
            // of state, and the data rate event fires again.
            SelectProfile();
            _device.SetProfile(Profile);
            FireDataRateChangedEvent();
        }

        /// <summary>
        /// Gets or sets the width of the video preview.
        /// </summary>
        /// <value>
        /// The width of the video preview.
        /// </value>
        public double VideoPreviewWidth
        {
            get
            {
                // The preview size lives on the import model's drawing canvas. Without an import
                // model, reads give 0 and writes are dropped.
                if (_importModel != null)
                {
                    return _importModel.DrawingCanvasWidth;
                }
                return 0;
            }
            set
            {
                if (_importModel != null)
                {
                    _importModel.DrawingCanvasWidth = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the height of the video preview.
        /// </summary>
        /// <value>
        /// The height of the video preview.
        /// </value>
        public double VideoPreviewHeight
        {
            get
            {
                // Same delegation as VideoPreviewWidth, using the canvas height.
                if (_importModel != null)
                {
                    return _importModel.DrawingCanvasHeight;
                }
                return 0;
            }
            set
            {
                if (_importModel != null)
                {
                    _importModel.DrawingCanvasHeight = value;
                }
            }
        }

        /// <summary>
        /// Video Preview Hight/Width Changed
        /// </summary>
        public void VideoPreviewSizeChanged()
        {
            if (_importModel != null)
            {
                // Lets the import model react once after width and height have been set. It does
                // nothing before Initialize has stored the model.
                _importModel.DrawingCanvasSizeChanged();
            }
        }

        #region Event Handlers

        /// <summary>
        /// Occurs when UI must stop playback.
        /// </summary>
        public event EventHandler Deactivating;

        /// <summary>
        /// Occurs when new frames are updated.
        /// </summary>
        public event EventHandler FramesUpdated;

        /// <summary>
        /// Occurs when device profile is changed.
        /// </summary>
        public event EventHandler ProfileChanged;

        /// <summary>
        /// Occurs when a signal is detected for UI to start playback.
        /// </summary>
        public event EventHandler SignalDetected;

        #endregion Event Handlers
        /// <summary>
        /// Determine the timecode to be displayed on the timeline.
        /// <param name="frameIndex">The raw timecode value.</param>
        /// </summary>
        public override string GetFrameTimeCode(int frameIndex, bool isEmptyFrame = false)
        {
            //when the device has not activated return only the raw timecode value without syst
            if (Device != null && Device.IsActivated)
            {
                // NTSC is only the starting value. A controllable device overwrites it, and the
                // framerate switch covers the other devices.
                uint standard = CyriRel.TimeCode.SystemNTSC;
                if (ControllableDevice != null)
                {
                    // A controllable device reports its own timecode system. Reading
                    // DeviceTimeCode also refreshes the device timecode.
                    standard = DeviceTimeCode.System;
                }
                else
                {
                    // The framerate is rounded by adding 0.5 and truncating. For example, 29.97
                    // gives 30 (NTSC), 25.0 gives 25 (PAL), and 14.99 gives 15, which takes the
                    // default branch.
                    int deviceFramerate = (int)(Device.Framerate + 0.5);
                    switch (deviceFramerate)
                    {
                        case  25:
                            standard = CyriRel.TimeCode.SystemPAL;
                            break;
                        case  30:
                            standard = CyriRel.TimeCode.SystemNTSC;
                            break;
                        default:
                            // Any other rounded rate, such as 15, gets a visual timecode built for
                            // that rate, with frameIndex set as its frame count, and returns at
                            // once.
                            CyriRel.TimeCodeVisual t = new CyriRel.TimeCodeVisual(deviceFramerate);
                            t.Timecode = frameIndex;
                            return t.ToString();
                    }                    
                }

                return new CyriRel.TimeCode(frameIndex, standard).ToString();
            }
            // Before the device is activated, the raw index is returned as text; for example, 1234
            // gives "1234".
            return frameIndex.ToString();
       
        }

        /// <summary>
        /// Determine the capture data rate based on capture format and quality selected
        /// </summary>
        /// <returns>The data rate for the current profile.</returns>
        public override long GetDataRate()
        {
            // Returns 0 when there is no device, the device is not activated, or no profile is
            // set.
            if (Device != null && Device.IsActivated && Profile != null)
            {
                long video = 0;
                // Picks the bitrate for the capture mode. A mode not listed leaves 0, which makes
                // the result 0.
                switch (Profile.CaptureMode)
                {
                    case Api.CyriRel.CaptureMode.Video:
                        video = Profile.VideoBitrate;
                        break;
                    case Api.CyriRel.CaptureMode.Audio:
                        video = Profile.AudioBitrate;
                        break;
                    case Api.CyriRel.CaptureMode.VideoAndAudio:
                        video = Profile.VideoBitrate + Profile.AudioBitrate;
                        break;
                }

                // The factor comes from the rounded device framerate and the profile's encoding
                // quality; combinations not listed give 1.0.
                double factor = GetDataRateOnQualityRatio();

                // Example: video 8,000,000 plus audio 256,000 gives 8,256,000. At 25 fps and
                // quality 20 the factor is 4.5, giving 37,152,000, and dividing by 8 gives
                // 4,644,000. The cast truncates any fraction.
                return (long)(video * factor / 8);
            }
            return 0;
        }

        /// <summary>
        /// Determine whether the model action is allowed from UI.
        /// </summary>
        public override bool ModelActionEnabled
        {
            get
            {
                // Low video disk space disables model actions before any device check.
                bool result = (_lowDiskSpace.VideoLowDiskSpace == false);
                if (result == true)
                {
                    if (_device != null)
                    {
                        // A capturing device returns true at once, skipping the signal, failure
                        // and duration checks, so the action stays enabled for the whole capture.
                        if (_device.State == PinnacleDevice.DeviceState.Capturing)
                        {
                            return true;
                        }
                        // Outside capture, the device must not have failed and must detect a
                        // signal.
                        result = (_device.State != PinnacleDevice.DeviceState.Failed) && _device.IsSignalDetected;
                    }
                    else 
                    {
                        // Without a device, actions are disabled even when disk space is fine.
                        return false;
                    }

                    if (ControllableDevice != null)
                    {
                        // A controllable device must also have a valid duration (not Unknown).
                        result &= (ControllableDevice.DurationType != DurationCaptureType.Unknown);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the mode of the task.
        /// </summary>
        public override Braveren.NGStudio.EditorComponents.Import.TaskManagement.TaskMode TaskMode                                                                                                           
        {
            get { 
                // Always reports Capture mode, which OnTaskManagerStateChanged compares against.
                return EditorComponents.Import.TaskManagement.TaskMode.Capture; 
            }
        }

        public override void Activate(Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.MediaDevice device)
        {
            // The base activation path always asks for duration control; the feature switch can
            // still turn it off.
            Activate(device, true);
        }

        public void resetstatus()
        {
            // Setting both standards to -1 restarts the two-pass standard confirmation in
            // CheckSignal. autoDected is cleared with them.
            prev_standard = curr_standard = -1;
            autoDected =false;
        }
        /// <summary>
        /// Activates the specified device.
        /// </summary>
        public void Activate(Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.MediaDevice device, bool useDurationControl)
        {
            // A device that is not of the expected device class becomes null here. The next line
            // then calls Activate on the result.
            _device = device as PinnacleDevice;

            // UEIP device init & start
            _device.Activate();

            // A video standard change triggers a new profile choice. Deactivate removes this
            // handler before releasing the device.
            _device.VideoStandardChanged += OnVideoStandardChanged;
            // Video settings are loaded before SelectProfile because applying them can set the
            // device's video standard and custom profiles, which SelectProfile reads.
            LoadVideoSettings();
            SelectProfile();

            // Reads the feature switch from _importModel, so Initialize must already have run.
            _isDurationAllowed =  useDurationControl && _importModel.IsFeatureEnabled[JohanssonTools.PixieFeatureenum.VideoDurationControl];

            LoadAudioSettings();
            base.Activate(device);
        }

        /// <summary>
        /// Deactivates this instance.
        /// </summary>
        public override void Deactivate()
        {
            // resetstatus runs first, so the next activation repeats the signal and standard
            // confirmation from scratch.
            resetstatus();
            if (Deactivating != null)
            {
                // Deactivating is raised while the device still exists, so handlers can stop
                // playback before the device is released.
                Deactivating(this, EventArgs.Empty);
            }

            // Both saves read Device and do nothing once it is null, so they must run before
            // _device is cleared below.
            SaveVideoSettings();
            SaveAudioSettings();

            if (_device != null)
            {
                // The handler is removed before the device is deactivated, so any standard change
                // raised during teardown does not trigger SelectProfile.
                _device.VideoStandardChanged -= OnVideoStandardChanged;

                _device.Deactivate();

                _device = null;
            }

            lock (_lock)
            {
                // Thumbnails from the session are dropped under the same lock that UpdateScenes
                // and OnTaskManagerStateChanged use.
                _frames.Clear();
            }
            base.Deactivate();
        }

        /// <summary>
        /// Gets the import task.
        /// </summary>
        /// <returns>
        /// Always returns null.
        /// </returns>
        public override ImportTask GetImportTask()
        {
            // No import task is produced for this model.
            return null;
        }

        /// <summary>
        /// Determine whether the device is in a state that allows changing.
        /// </summary>
        /// <returns>Returns true if the device can change.</returns>
        public override bool IsDeviceChangingValid()
        {
            // A device change is allowed when no device is held or the held one is not capturing.
            return (Device == null || !Device.IsCapturing);
        }

        public override bool IsActive
        {
            get
            {
                // Active exactly while a device is held, from Activate until Deactivate sets it to
                // null.
                return _device != null;
            }
        }

        public override void Report(DeviceReportInformation deviceInfo)
        {
            // Writes the device name to the trace under the "Import" category.
            UEIPCS.UEIPAdapter.Trace("Device - " + deviceInfo._Name, "Import");
        }

        public override string Description
        {
            // The model's description is its fixed ModelId string.
            get { return ModelId; }
        }

        /// <summary>
        /// Initialize casts the root model to ImportModel and uses its TaskManager and
        /// ShortcutManager at once, so the root must be an ImportModel.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="The complexity is a simple cyclomatic complexity, very low, and it is not real.")]
        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

            // Only ImportModel has TaskManager.
            _importModel = FindRootModel() as ImportModel;
            // Task manager state changes drive IsCapturing and clear the collected frames.
            _importModel.TaskManager.StateChanged += OnTaskManagerStateChanged;

            // The Space key is bound to New Scene. CanExecuteNewScene limits it to manual scene
            // detection during capture.
            _importModel.ShortcutManager.AddShortcut(
                         Key.Space,
                         _CmdNewScene);

            // Changes on the control panel adapter are watched so a capture format change
            // re-selects the profile.
            ImportControlPanelAdapter.Instance.PropertyChanged += OnControlPanelPropertyChanged;
        }

        public override bool Shutdown()
        {
            // Only ImportModel has TaskManager.
            _importModel = FindRootModel() as ImportModel;
            // The root model is looked up again, and the two handlers added in Initialize are
            // removed.
            _importModel.TaskManager.StateChanged -= OnTaskManagerStateChanged;

            ImportControlPanelAdapter.Instance.PropertyChanged -= OnControlPanelPropertyChanged;

            return base.Shutdown();
        }

        public bool IsCanExecuteCommon
        {
            get
            {
                return _isCanExecuteCommon;
            }
            set
            {
                // Setting this does not raise CanExecuteChanged; UpdateCommandButtons does that
                // for the transport commands.
                _isCanExecuteCommon = value;
            }
        }

        internal delegate void UpdatePresentsControlDelegate(int selectIndex);

        internal void UpdateCommandButtons(object sender, EventArgs e)
        {
            // Posts to the stored dispatcher, so CanExecuteChanged is raised on that thread
            // whichever thread raised the event.
            _dispatcher.BeginInvoke(new EventHandler(UpdateCommandButtonsInternal), sender, e);
        }
        #region Event Handlers
        private void UpdateCommandButtonsInternal(object sender, EventArgs e)
        {
            // Only the seven transport commands are refreshed here; New Scene and full-screen are
            // not.
            _CmdFastRewind.OnCanExecuteChanged();
            _CmdFrameBack.OnCanExecuteChanged();
            _CmdTogglePlay.OnCanExecuteChanged();
            _CmdTogglePause.OnCanExecuteChanged();
            _CmdStop.OnCanExecuteChanged();
            _CmdFrameForward.OnCanExecuteChanged();
            _CmdFastForward.OnCanExecuteChanged();
        }

        private void OnTaskManagerStateChanged(object sender, EventArgs e)
        {
            TaskManager manager = sender as TaskManager;
            // A running capture task sets IsCapturing, resets the captured timecode and clears old
            // thumbnails. Any other state, including a stopped capture, just clears IsCapturing.
            if (manager.Mode == TaskMode.Capture && manager.IsRunning)
            {
                IsCapturing = true;
                CapturedTimeCode.Reset();
                lock (_lock)
                {
                    _frames.Clear();
                }
            }
            else
            {
                IsCapturing = false;
            }
        }

        private void OnVideoStandardChanged(object sender, EventArgs e)
        {
            // A new standard can change which built-in or custom profile applies, so the profile
            // is chosen again.
            SelectProfile();
        }

        private void OnControlPanelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a CaptureFormat change on an active device re-selects the profile; other
            // property names are ignored.
            if (Braveren.NGStudio.EditorComponents.Import.CaptureManagement.CapturePropertyName.CaptureFormat == e.PropertyName && _device != null)
            {
                OnVideoStandardChanged(sender, e);
            }
        }
        #endregion Event Handlers

        #region Implementation Methods

        internal void UpdateScenes()
        {
            // Fetches at most one detected scene per call. Nothing happens when the device cannot
            // detect scenes.
            if (Device != null && Device.CanDetectScenes)
            {
                CyriRel.DetectedScene s = Device.GetNextScene();
                if (s != null)
                {
                    // The frame gets a timecode string from GetFrameTimeCode and a thumbnail
                    // scaled by _thumbnailDimensionRatio, which is 10.
                    FrameItem frame = new FrameItem(null, GetFrameTimeCode(s.TimeStamp), GrabFramesUtil.GetThumbnailFrame(s.Bitmap, _thumbnailDimensionRatio), s.TimeStamp);
                    lock (_lock)
                    {
                        _frames.Add(frame);
                    }
                    // FramesUpdated is raised after the lock is released, once per added scene.
                    if (FramesUpdated != null)
                    {
                        FramesUpdated(this, EventArgs.Empty);
                    }
                }
            }
        }

        internal void CheckSignal()
        {
            // Only devices of type SDigital are checked; other types return at once.
            if (Device != null && Device.Type == Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.SDigital)
            {
                // An inactive device needs only a detected signal and at least one SignalDetected
                // subscriber. It is then activated, its profile refreshed, and subscribers
                // notified.
                if (Device.State == PinnacleDevice.DeviceState.Inactive)
                {
                    if (Device.IsSignalDetected && SignalDetected != null)
                    {
                        _device.Activate();
                        UpdateProfile();
                        SignalDetected(this, EventArgs.Empty);
                    }
                }
                else
                {
                    // Once two passes have agreed on a standard, later calls return at once until
                    // resetstatus sets both values back to -1.
                    if(prev_standard == curr_standard && prev_standard !=-1)
                        return;
                    if (Device.IsSignalDetected && SignalDetected != null)
                    {
                        // Trace: after reset, the first pass gives prev -1 and curr (say) 2, with
                        // no match. The second pass gives prev 2 and curr 2, which matches and
                        // fires SignalDetected. Later passes return at the earlier check.
                        prev_standard = curr_standard;
                        curr_standard = (int)Device.VideoStandard;
                        // A match between two successive readings confirms the standard. The
                        // device is reactivated and its profile updated before subscribers are
                        // told.
                        if(prev_standard == curr_standard && prev_standard != -1)
                        {
                            autoDected = true;
                            _device.Activate();
                            UpdateProfile();
                            SignalDetected(this, EventArgs.Empty);}
                        }
			}
		}
	}

        private ModelCommand _CmdFullScreenView;

        public ICommand CmdFullScreenView
        {
            get { return _CmdFullScreenView; }
        }

        private void ExecuteFullScreenView(object param)
        {
            // Forwards to the full-screen command of the shared video control instance.
            VideoControl.Instance.CmdFullScreen.Execute(null);
        }

        private bool CanExecuteFullScreenView(object param)
        {
            // Full screen depends only on the common switch, not on the device state.
            if (!IsCanExecuteCommon)
            {
                return false;
            }

            return true;
        }

        private ModelCommand _CmdFastRewind;

        public ICommand CmdFastRewind
        {
            get { return _CmdFastRewind; }
        }

        private void ExecuteFastRewind(object param)
        {
            // The transport handlers call the device directly. CanExecuteCommon lets them run only
            // while ControllableDevice is non-null and no capture is running.
            ControllableDevice.DeviceFastRewind();
        }

        private ModelCommand _CmdFrameBack;

        public ICommand CmdFrameBack
        {
            get { return _CmdFrameBack; }
        }

        private void ExecuteFrameBack(object param)
        {
            // Steps the device back one frame.
            ControllableDevice.DeviceStepBack();
        }

        private ModelCommand _CmdTogglePlay;

        public ICommand CmdTogglePlay
        {
            get { return _CmdTogglePlay; }
        }

        private void ExecuteTogglePlay(object param)
        {
            // Toggles play on the device.
            ControllableDevice.DeviceTogglePlay();
        }

        private ModelCommand _CmdTogglePause;

        public ICommand CmdTogglePause
        {
            get { return _CmdTogglePause; }
        }

        private void ExecuteTogglePause(object param)
        {
        }

        private ModelCommand _CmdStop;

        public ICommand CmdStop
        {
            get { return _CmdStop; }
        }

        private void ExecuteStop(object param)
        {
            // Stops the device.
            ControllableDevice.DeviceStop();
        }

        private ModelCommand _CmdFrameForward;

        public ICommand CmdFrameForward
        {
            get { return _CmdFrameForward; }
        }

        private void ExecuteFrameForward(object param)
        {
            // Steps the device forward one frame.
            ControllableDevice.DeviceStepForward();
        }

        private ModelCommand _CmdFastForward;

        public ICommand CmdFastForward
        {
            get { return _CmdFastForward; }
        }

        private void ExecuteFastForward(object param)
        {
            // Fast-forwards the device.
            ControllableDevice.DeviceFastForward();
        }

        private ModelCommand _CmdNewScene;

        public ICommand CmdNewScene
        {
            get { return _CmdNewScene; }
        }

        private void ExecuteNewScene(object param)
        {
            // Repeats the capture and manual-mode checks of CanExecuteNewScene before forcing a
            // scene break. It does not check CanDetectScenes.
            if (Device != null && Device.IsCapturing && ImportControlPanelAdapter.Instance.SceneDetectMethod == Api.CyriRel.SceneDetectMethod.Manual)
            {
                Device.ForceNextScene();
            }
        }

        private bool CanExecuteCommon(object param)
        {
            // The common switch vetoes all transport commands first.
            if (!IsCanExecuteCommon)
            {
                return false;
            }

            bool result = this.IsActive;
            if (result)
            {
                // An active device must also be controllable, and no capture task may be running.
                result = ControllableDevice != null && !IsCapturing;
            }

            return result;
        }

        private bool CanExecuteNewScene(object param)
        {
            // With no active device the result is false. Otherwise it requires capture, scene
            // detection support and manual scene detection mode.
            bool result = this.IsActive;
            if (result && Device != null)
            {
                result = Device.IsCapturing && Device.CanDetectScenes && ImportControlPanelAdapter.Instance.SceneDetectMethod == Api.CyriRel.SceneDetectMethod.Manual;
            }
            return result;
        }

        #endregion

        #region Private Methods

        private double GetDataRateOnQualityRatio()
        {
            // A factor of 1.0 is used for every framerate and quality pair not listed below.
            double factor = 1.0;
            // Math.Round is used here, while GetFrameTimeCode adds 0.5 and truncates. Both turn
            // 29.97 into 30.
            int framerate = (int)Math.Round(_device.Framerate);
            int quality = Profile.VideoEncodingQuality;

            switch (framerate)
            {
                // At 15 fps, quality 10 gives 0.35, quality 20 gives 2.2, and quality 30 gives
                // 0.5.
                case 15:
                    switch (quality)
                    {
                        case 10:
                            factor = 0.35;
                            break;
                        case 20:
                            factor = 2.2;
                            break;
                        case 30:
                            factor = 0.50;
                            break;
                        default:
                            break;
                    }
                    break;

                // At 25 and 30 fps the factors are shared: quality 10 gives 0.55 and quality 20
                // gives 4.5. Quality 30 stays at 1.0.
                case 25:
                case 30:
                    switch (quality)
                    {
                        case 10:
                            factor = 0.55;
                            break;
                        case 20:
                            factor = 4.5;
                            break;
                        default:
                            break;
                    }
                    break;

                default:
                    break;
            }
            return factor;
        }

        private void OnLowDiskSpaceVideoLowDiskSpaceChanged(object sender, EventArgs e)
        {
            // Re-raises the model action state so ModelActionEnabled is read again.
            FireModelActionStateChangedEvent();
        }

        private void ExecuteCommand(PlaybackDeviceState deviceState)
        {
            // Without a controllable device, nothing is queued at all.
            if (ControllableDevice == null)
            {
                return;
            }

            // The device call is posted at Background priority, so it runs after pending
            // higher-priority dispatcher work. deviceState is captured as the value passed in.
            _dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate()
            {
                // Checked again because Deactivate may clear the device between posting and
                // running.
                if (ControllableDevice == null)
                {
                    return;
                }

                // States not listed send no device call.
                switch (deviceState)
                {
                    case PlaybackDeviceState.FastRewind:
                        ControllableDevice.DeviceFastRewind();
                        break;

                    case PlaybackDeviceState.ReversePlay:
                        ControllableDevice.DeviceReversePlay();
                        break;

                    case PlaybackDeviceState.Pause:
                        ControllableDevice.DevicePause();
                        break;

                    case PlaybackDeviceState.Play:
                        ControllableDevice.DevicePlay();
                        break;

                    case PlaybackDeviceState.FastForward:
                        ControllableDevice.DeviceFastForward();
                        break;

                    default:
                        break;
                }
            }));
        }

        private void LoadVideoSettings()
        {
            if (Device != null)
            {
                VideoSettings videoSettings = null;
                // Settings are looked up by device name. With no stored entry, the device keeps
                // its current video settings.
                if (ImportControlPanelAdapter.Instance.VideoSettings.ContainsKey(Device.Name))
                {
                    videoSettings = ImportControlPanelAdapter.Instance.VideoSettings[Device.Name];
                }

                if (videoSettings != null)
                {
                    // Resets video standard here as custom profiles and video settings must be applied in same order so custom profiles are up to date.
                    Device.VideoSettings = videoSettings;
                    // The custom profile for the device's current standard is read after the
                    // settings have been applied, so it reflects the settings' standard.
                    videoSettings.ApplyCustomProfiles(Device.Profiles.GetCustomProfile(Device.VideoStandard));
                }
                else
                {
                    if (Device == null)
                    {
                        Device.VideoStandard = ElromexTools.VideoStandard.Default;
                    }
                }
            }
        }

        private void LoadAudioSettings()
        {
            if (Device != null)
            {
                AudioSettings audioSettings = null;
                if (ImportControlPanelAdapter.Instance.AudioSettings.ContainsKey(Device.Name))
                {
                    audioSettings = ImportControlPanelAdapter.Instance.AudioSettings[Device.Name];
                }

                if (audioSettings != null)
                {
                    Device.AudioSettings = audioSettings;
                }
            }
        }

        private void SaveVideoSettings()
        {
            if (Device != null)
            {
                // A device without video settings saves nothing.
                VideoSettings videoSettings = Device.VideoSettings;
                if (videoSettings == null)
                {
                    return;
                }

                // The custom profile for the current standard is copied into the settings before
                // they are stored, matching ApplyCustomProfiles on load.
                videoSettings.SetCustomProfiles(Device.Profiles.GetCustomProfile(Device.VideoStandard));

                // Adds or replaces the entry under the device name, so one entry per name is kept.
                if (ImportControlPanelAdapter.Instance.VideoSettings.ContainsKey(Device.Name))
                {
                    ImportControlPanelAdapter.Instance.VideoSettings[Device.Name] = videoSettings;
                }
                else
                {
                    ImportControlPanelAdapter.Instance.VideoSettings.Add(Device.Name, videoSettings);
                }
            }
        }

        private void SaveAudioSettings()
        {
            if (Device != null)
            {
                AudioSettings audioSettings = Device.AudioSettings;
                // A device without audio settings saves nothing.
                if (audioSettings == null)
                {
                    return;
                }

                // Adds or replaces the audio entry under the device name.
                if (ImportControlPanelAdapter.Instance.AudioSettings.ContainsKey(Device.Name))
                {
                    ImportControlPanelAdapter.Instance.AudioSettings[Device.Name] = audioSettings;
                }
                else
                {
                    ImportControlPanelAdapter.Instance.AudioSettings.Add(Device.Name, audioSettings);
                }
            }
        }

        private void SelectProfile()
        {
            // Indexes 0 and 1 select built-in profiles for the video standard; index 2 selects the
            // custom profile.
            int captureFormatIndex = ImportControlPanelAdapter.Instance.CaptureFormatIndex;
            ElromexTools.VideoStandard videoStandard = _device.VideoStandard;
            CaptureProfile selectedProfile = null;

            // Tries at most three indexes, stopping at the first non-null profile.
            for (int i = 0; selectedProfile == null && i < 3; ++i)
            {
                selectedProfile = captureFormatIndex < 2 ? _device.Profiles.GetProfile(videoStandard, captureFormatIndex)
                                        : _device.Profiles.GetCustomProfile(videoStandard);
                
                if (selectedProfile == null)
                {
                    // Moves to the next index and wraps around. Starting at 1: 1, then 2 (custom),
                    // then 0. If all three fail, the index ends back at 1 and Profile becomes
                    // null.
                    captureFormatIndex = (captureFormatIndex + 1) % 3;
                }
            }

            Profile = selectedProfile;
            // The index actually used is written back to the control panel adapter.
            ImportControlPanelAdapter.Instance.CaptureFormatIndex = captureFormatIndex;
        }
        #endregion Implementation Methods

        public void CountdownStart()
        {
            // Raises PropertyChanged with the name "CountdownStart" to signal listeners; no
            // property of that name is involved.
            OnPropertyChanged("CountdownStart");
        }
    }
}
