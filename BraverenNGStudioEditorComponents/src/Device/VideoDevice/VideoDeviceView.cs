/*
 * Presents a live video device on the import screen: it builds a VideoDeviceControl and a frames
 * strip, binds both to the VideoDeviceModel, and relays events among the device, the timecode and
 * transport controls, the volume manager and the task button. Initialize and Shutdown attach and
 * detach the long-lived handlers. The model's Activated and Deactivating events wire device
 * handlers, start or stop preview, and switch a 250 ms dispatcher timer that polls timecodes and
 * audio, and on every fourth tick also aspect ratio, scenes, signal and mode. Mark-in and mark-out
 * edits flow into the controllable device and trigger action-state notifications.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api.CyriRel;
using Braveren.NGStudio.EditorComponents.Import.CaptureManagement;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.Controls.VideoControls;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.Layout;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
using Braveren.NGStudio.EditorComponents.Import.VolumeManagement;
using Braveren.NGStudio.EditorComponents.Util;

namespace Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice
{
    internal class VideoDeviceView : DeviceView
    {
        /// <summary>
        /// Returned as ViewName, identifying this view to the view framework.
        /// </summary>
        public static readonly string ViewId = "VideoDeviceView";

        /// <summary>
        /// Timer period in milliseconds; OnTimerTick does its slower checks on every fourth tick,
        /// about once a second.
        /// </summary>
        const Int32 FastTimerInterval = 250;
        const Int32 SlowTimerInterval = 1000;

        private ImportModel _importModel = null;

        private VideoDeviceControl _videoDeviceControl = null;
        private GrabFramesControl _framesControl = null;

        /// <summary>
        /// Enabled on activation and disabled on deactivation, so polling runs only while the
        /// device is active.
        /// </summary>
        private DispatcherTimer _timer = null;

        /// <summary>
        /// Last transport mode read from the controllable device; it is held at DV_Capture while a
        /// capture runs, see OnTimerTick.
        /// </summary>
        private CyriRel.DeviceMode _deviceMode = CyriRel.DeviceMode.Stop;
        private CyriRel.AspectRatio _aspectRatio = CyriRel.AspectRatio.Normal;

        private Boolean _isCameraMode = false;
        private Int32 _timerCounter = 0;

        /// <summary>
        /// Mute state to restore on activation, updated whenever the volume manager's mute changes
        /// outside a temporary mute.
        /// </summary>
        private Boolean _previousMute = false;
        /// <summary>
        /// True only during a temporary MuteAudio call, telling OnVolumeManagerMuteChanged not to
        /// record that mute as the saved state.
        /// </summary>
        private Boolean _isMuteNotSaved = false;

        public VideoDeviceView()
        {
            // Kept for the volume manager, task manager and action-state calls made by the
            // handlers below.
            _importModel = PublicInterface.Get<IImportModel>() as ImportModel;

            _videoDeviceControl = new VideoDeviceControl();

            // Transport and duration control events are wired once per view here and removed in
            // Shutdown; device events are wired later, on each activation.
            _videoDeviceControl._transportControl.FastForwardButton.Click += OnFastFwdRwdButtonClick;
            _videoDeviceControl._transportControl.FastRewindButton.Click += OnFastFwdRwdButtonClick;
            _videoDeviceControl._transportControl.TogglePlayButton.Click += OnPlayButtonClick;

            _videoDeviceControl._videoControl._durationControl.StartTimecodeRequested += OnStartTimecodeRequested;
            _videoDeviceControl._videoControl._durationControl.EndTimecodeRequested += OnEndTimecodeRequested;
            _videoDeviceControl._videoControl._durationControl.StartTimecodeChanged += OnStartTimecodeChanged;
            _videoDeviceControl._videoControl._durationControl.EndTimecodeChanged += OnEndTimecodeChanged;
            _videoDeviceControl._videoControl._durationControl.ResetStartTimecode += OnResetStartTimecode;
            _videoDeviceControl._videoControl._durationControl.ResetEndTimecode += OnResetEndTimecode;

            _videoDeviceControl._videoControl._simpleDurationControl.DurationChanged += OnSimpleDurationChanged;

            // A routed handler catches focus changes from any NumbersOnlyTextBox inside the
            // control, so one handler covers every timecode field.
            _videoDeviceControl.AddHandler(NumbersOnlyTextBox.TextBoxFocusChangedEvent, new RoutedEventHandler(OnNumbersOnlyTextBoxFocusChanged));

            _framesControl = new GrabFramesControl();

            // Ticks run at Send priority on the control's dispatcher, so they execute on the UI
            // thread; this constructor starts the timer, so it is stopped at once until
            // OnActivated enables it.
            _timer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, FastTimerInterval), DispatcherPriority.Send, OnTimerTick, _videoDeviceControl.Dispatcher);
            _timer.Stop();
        }

        /// <summary>
        /// Empties the end, duration and start boxes of the full duration control and the duration
        /// box of the simple one, skipping whichever control is absent; OnActivated calls it so
        /// marks from an earlier activation are not shown.
        /// </summary>
        public void CrearTimeCode()
        {
            if(_videoDeviceControl._videoControl._durationControl != null)
            {
                _videoDeviceControl._videoControl._durationControl._endTimecodeTextBox.ClearTimeCode();
                _videoDeviceControl._videoControl._durationControl._durationTimecodeTextBox.ClearTimeCode();
                _videoDeviceControl._videoControl._durationControl._startTimecodeTextBox.ClearTimeCode();
            }

            if(_videoDeviceControl._videoControl._simpleDurationControl != null)
            {
                _videoDeviceControl._videoControl._simpleDurationControl._durationTimecodeTextBox.ClearTimeCode();
            }
        }

        #region Properties

        public override System.Windows.FrameworkElement UIElement
        {
            get
            {
                return _videoDeviceControl;
            }
        }

        public override string ViewName
        {
            get
            {
                return ViewId;
            }
        }

        #endregion

        #region Initialize/Shutdown

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

            // Model must be a VideoDeviceModel and the root view an ImportView at this point,
            // since both as-casts below are dereferenced directly.
            IImportModel importModel = PublicInterface.Get<IImportModel>();

            // This registration pairs with UnregisterVolumeControl in Shutdown.
            importModel.VolumeManager.RegisterVolumeControl(_videoDeviceControl._volumeControl);
            importModel.TaskManager.StateChanged += OnTaskManagerStateChanged;

            VideoDeviceModel model = Model as VideoDeviceModel;
            model.Activated += OnActivated;
            model.Deactivating += OnDeactivating;
            model.FramesUpdated += OnFramesUpdated;
            model.PropertyChanged += OnPropertyChanged;

            // Both controls bind directly to the same model.
            _videoDeviceControl.DataContext = Model;

            _framesControl.IsSelectionEnabled = false;
            _framesControl.DataContext = Model;

            // Scene detection method changes from the control panel decide whether the frames
            // strip is shown.
            ImportControlPanelAdapter.Instance.PropertyChanged += OnControlPanelPropertyChanged;

            var rootView = FindRootView() as ImportView;

            // The UI mode is copied once at initialization and not tracked afterwards.
            _videoDeviceControl.JohanssonUIMode = rootView.JohanssonUIMode;

            var control = rootView.UIElement as ImportControl;

            // The task button belongs to the root import control; OnTaskButtonClicked uses it to
            // fill in a missing mark-in or mark-out.
            control.TaskButton.Click += OnTaskButtonClicked;
        }

        /// <summary>
        /// The duration control's visibility depends on the task mode and the current device;
        /// nothing happens if either cast yields null.
        /// </summary>
        private void OnTaskManagerStateChanged(System.Object sender, System.EventArgs e)
        {
            TaskManager taskManager = sender as TaskManager;
            VideoDeviceModel model = Model as VideoDeviceModel;

            if(taskManager != null && model != null)
            {
                _videoDeviceControl.UpdateDurationControlVisibility(taskManager.Mode, model.Device);
            }
        }

        /// <summary>
        /// Undoes Initialize and the constructor's wiring; the duration and transport handlers are
        /// unhooked only when the video control exists.
        /// </summary>
        public override void Shutdown()
        {
            IImportModel importModel = PublicInterface.Get<IImportModel>();

            importModel.VolumeManager.UnregisterVolumeControl(_videoDeviceControl._volumeControl);

            importModel.TaskManager.StateChanged -= OnTaskManagerStateChanged;

            VideoDeviceModel model = Model as VideoDeviceModel;
            model.Activated -= OnActivated;
            model.Deactivating -= OnDeactivating;
            model.FramesUpdated -= OnFramesUpdated;
            model.PropertyChanged -= OnPropertyChanged;
            // SignalDetected is attached in OnActivated; removing it here also covers a shutdown
            // that follows no deactivation.
            model.SignalDetected -= OnSignalChanged;

            if(_videoDeviceControl._videoControl != null)
            {
                _videoDeviceControl._videoControl._durationControl.StartTimecodeRequested -= OnStartTimecodeRequested;
                _videoDeviceControl._videoControl._durationControl.EndTimecodeRequested -= OnEndTimecodeRequested;
                _videoDeviceControl._videoControl._durationControl.StartTimecodeChanged -= OnStartTimecodeChanged;
                _videoDeviceControl._videoControl._durationControl.EndTimecodeChanged -= OnEndTimecodeChanged;
                _videoDeviceControl._videoControl._durationControl.ResetStartTimecode -= OnResetStartTimecode;
                _videoDeviceControl._videoControl._durationControl.ResetEndTimecode -= OnResetEndTimecode;

                _videoDeviceControl._videoControl._simpleDurationControl.DurationChanged -= OnSimpleDurationChanged;

                if(_videoDeviceControl._transportControl != null)
                {
                    _videoDeviceControl._transportControl.FastForwardButton.Click -= OnFastFwdRwdButtonClick;
                    _videoDeviceControl._transportControl.FastRewindButton.Click -= OnFastFwdRwdButtonClick;
                    _videoDeviceControl._transportControl.TogglePlayButton.Click -= OnPlayButtonClick;

                    // RemoveHandler matches by target and method, so this new delegate instance
                    // removes the one added in the constructor.
                    _videoDeviceControl.RemoveHandler(NumbersOnlyTextBox.TextBoxFocusChangedEvent, new RoutedEventHandler(OnNumbersOnlyTextBoxFocusChanged));
                }

                _videoDeviceControl.PrepareShutdown();
            }

            ImportControlPanelAdapter.Instance.PropertyChanged -= OnControlPanelPropertyChanged;

            var rootView = FindRootView() as ImportView;

            if(rootView != null)
            {
                var control = rootView.UIElement as ImportControl;
                if(control != null)
                {
                    control.TaskButton.Click -= OnTaskButtonClicked;
                }
            }

            // The control reference is cleared only after base shutdown, so no handler can use
            // this view afterwards.
            base.Shutdown();

            _videoDeviceControl = null;
        }
        #endregion

        #region Business logic

        /// <summary>
        /// Exposes the frames strip for a hosting view to place; this view only sets its visibility
        /// and data context.
        /// </summary>
        public FrameworkElement FramesControl
        {
            get
            {
                return _framesControl;
            }
        }

        /// <summary>
        /// The strip is shown only when a device exists, that device supplies scene picons and a
        /// scene detection method other than None is chosen; any false condition collapses it.
        /// </summary>
        private void UpdateFramesControl(VideoDeviceModel model)
        {
            if(model.Device != null && model.Device.IsScenePiconAvailable && ImportControlPanelAdapter.Instance.SceneDetectMethod != SceneDetectMethod.None)
            {
                _framesControl.Visibility = Visibility.Visible;
            }
            else
            {
                _framesControl.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region Events handling

        #region general
        /// <summary>
        /// Runs when the model becomes active: it attaches device-level handlers, restores audio,
        /// refreshes the display and enables the timer last.
        /// </summary>
        private void OnActivated(object sender, EventArgs e)
        {
            VideoDeviceModel model = Model as VideoDeviceModel;

            model.Device.AspectRatioChanged += OnAspectRatioChanged;
            model.Device.SelectedVideoSourceChanging += OnVideoSourceChanging;
            model.Device.SelectedVideoSourceChanged += OnVideoSourceChanged;
            model.Device.FramerateChanged += OnFrameRateChanged;

            model.SignalDetected += OnSignalChanged;
            model.Device.SignalGone += OnSignalChanged;

            _importModel.VolumeManager.MuteChanged += OnVolumeManagerMuteChanged;

            // A controllable device gets its mute state restored only in camera mode, while a
            // device without control always gets it restored.
            if(model.ControllableDevice != null)
            {
                model.ControllableDevice.DeviceCameraModeChanged += OnDeviceCameraModeChanged;
                model.ControllableDevice.DeviceModeChanged += OnDeviceModeChanged;

                if(model.ControllableDevice.IsCameraMode)
                {
                    RestoreAudio();
                }
            }
            else
            {
                RestoreAudio();
            }

            // Timecode displays and the renderer allocator are refreshed before the preview
            // starts.
            _videoDeviceControl.UpdateCaptureTimeCode();
            _videoDeviceControl.UpdateDeviceTimeCode();

            _videoDeviceControl._videoControl.ConnectVmrAllocatorEvents();

            _videoDeviceControl.ChangeTransportControl(model.Device);
            _videoDeviceControl.StartPreview();

            UpdateFramesControl(model);
            CrearTimeCode();

            // Called directly so the current mode and the navigation buttons are set before the
            // first timer tick.
            OnDeviceModeChanged(this, EventArgs.Empty);
            _timer.IsEnabled = true;
        }

        /// <summary>
        /// Reverses OnActivated: the timer is disabled first, then the preview and allocator are
        /// torn down, and a controllable device is told to stop.
        /// </summary>
        private void OnDeactivating(object sender, EventArgs e)
        {
            _importModel.VolumeManager.MuteChanged -= OnVolumeManagerMuteChanged;
            _timer.IsEnabled = false;

            _videoDeviceControl.StopPreview();

            _videoDeviceControl._videoControl.DisconnectVmrAllocator();

            VideoDeviceModel model = Model as VideoDeviceModel;

            // Device handlers are detached only when the model still has a device.
            if(model.Device != null)
            {
                model.Device.AspectRatioChanged -= OnAspectRatioChanged;
                model.Device.SelectedVideoSourceChanging -= OnVideoSourceChanging;
                model.Device.SelectedVideoSourceChanged -= OnVideoSourceChanged;
                model.Device.FramerateChanged -= OnFrameRateChanged;

                model.SignalDetected -= OnSignalChanged;
                model.Device.SignalGone -= OnSignalChanged;

                if(model.ControllableDevice != null)
                {
                    model.ControllableDevice.DeviceCameraModeChanged -= OnDeviceCameraModeChanged;
                    model.ControllableDevice.DeviceModeChanged -= OnDeviceModeChanged;

                    model.ControllableDevice.DeviceStop();
                }
            }
        }

        private void OnVideoSourceChanging(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Refreshes the control only for an activated device, but always asks the import model to
        /// re-evaluate action states.
        /// </summary>
        private void OnVideoSourceChanged(Object sender, EventArgs e)
        {
            VideoDeviceModel model = Model as VideoDeviceModel;

            if(model.Device != null && model.Device.IsActivated)
            {
                _videoDeviceControl.Update();
            }

            _importModel.RaiseCurrentModelActionStateChanged();
        }

        /// <summary>
        /// Only the newest frame is refreshed: the call passes the last index and the new count, so
        /// with 5 frames it passes 4 and 5.
        /// </summary>
        private void OnFramesUpdated(Object sender, EventArgs e)
        {
            VideoDeviceModel model = Model as VideoDeviceModel;

            Int32 updatedCount = model.Frames.Count;
            _framesControl.UpdateFrames(updatedCount - 1, updatedCount);
        }

        /// <summary>
        /// Queues Update on the control's dispatcher at Normal priority, so the call returns before
        /// the update runs.
        /// </summary>
        private void OnDeviceUpdateRequest(Object sender, EventArgs e)
        {
            VideoDeviceModel model = Model as VideoDeviceModel;

            if(model.Device != null && model.Device.IsActivated)
            {
                _videoDeviceControl.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(_videoDeviceControl.Update));
            }
        }
        #endregion

        #region timers
        /// <summary>
        /// Fast work runs on every 250 ms tick, and the counter makes the rest run on ticks 4, 8,
        /// 12 and so on. The counter is never reset, so after a reactivation the cadence resumes
        /// from its old phase.
        /// </summary>
        private void OnTimerTick(Object sender, EventArgs e)
        {
            ++_timerCounter;

            UpdateStatistics();
            UpdateTimeCode();
            UpdateAudioLevels();

            if(_timerCounter % 4 == 0)
            {
                VideoDeviceModel model = Model as VideoDeviceModel;

                // Only this line writes _aspectRatio.
                _aspectRatio = model.Device.AspectRatio;

                model.UpdateScenes();
                model.CheckSignal();

                if(model.ControllableDevice != null)
                {
                    // While capturing in DV_Capture mode, mode and camera flag are not reread, so
                    // the DV_Capture mode holds until the capture ends.
                    if(!model.Device.IsCapturing || _deviceMode != CyriRel.DeviceMode.DV_Capture)
                    {
                        _deviceMode = model.ControllableDevice.Mode;

                        _isCameraMode = model.ControllableDevice.IsCameraMode;
                    }
                }
            }
        }
        #endregion

        #region UpdateXXX

        /// <summary>
        /// Reports uptime activity on each tick while capturing, about four times a second, and
        /// does nothing when the statistics lookup returns null.
        /// </summary>
        private void UpdateStatistics()
        {
            if(!(Model as VideoDeviceModel).Device.IsCapturing)
            {
                return;
            }

            IStatistics statistics = PublicInterface.Get<IStatistics>();

            if(statistics != null)
            {
                statistics.ReportUptimeActivity(ActivityType.Uptime);
            }
        }

        /// <summary>
        /// Builds a two-element level array, left then right, on every tick.
        /// </summary>
        private void UpdateAudioLevels()
        {
            VideoDeviceModel model = Model as VideoDeviceModel;

            _videoDeviceControl._videoControl._audioMeter.Levels = new AudioMeterLevels(new[] { model.AudioLevelLeft, model.AudioLevelRight });
        }

        /// <summary>
        /// The capture timecode updates only while capturing, and the device timecode updates on
        /// each tick for a controllable device. When idle with a duration type of Unknown or Ended,
        /// the action-state event fires every tick, so command availability is rechecked every 250
        /// ms.
        /// </summary>
        private void UpdateTimeCode()
        {
            VideoDeviceModel model = Model as VideoDeviceModel;

            if(model.Device.IsCapturing)
            {
                _videoDeviceControl.UpdateCaptureTimeCode();
            }

            if(model.ControllableDevice != null)
            {
                _videoDeviceControl.UpdateDeviceTimeCode();

                if(!model.Device.IsCapturing)
                {
                    DurationCaptureType durationType = model.ControllableDevice.DurationType;

                    if(durationType == DurationCaptureType.Unknown || durationType == DurationCaptureType.Ended)
                    {
                        model.FireModelActionStateChangedEvent();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Both steps run on the UI thread; OnDeviceUpdateRequest then queues Update once more, so
        /// the surface is replaced before the control updates.
        /// </summary>
        private void OnAspectRatioChanged(Object sender, EventArgs e)
        {
            _videoDeviceControl.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
            {
                _videoDeviceControl._videoControl.SetNewSurface();
                OnDeviceUpdateRequest(sender, e);
            }));
        }

		/// <summary>
		/// A camera mode switch changes the transport control and may change whether the frames
		/// strip is shown.
		/// </summary>
		private void OnDeviceCameraModeChanged(Object sender, EventArgs e)
		{
            VideoDeviceModel model = Model as VideoDeviceModel;

            _videoDeviceControl.ChangeTransportControl(model.Device);

            UpdateFramesControl(model);
		}

		/// <summary>
		/// Also called from OnActivated; it does nothing for a model without a ControllableDevice.
		/// </summary>
		private void OnDeviceModeChanged(Object sender, EventArgs e)
		{
            VideoDeviceModel model = Model as VideoDeviceModel;

            if (model.ControllableDevice != null)
            {
                    _deviceMode = model.ControllableDevice.Mode;

                    _videoDeviceControl._transportControl.UpdateNavigationButtons(_deviceMode);
            }
		}

        /// <summary>
        /// Other control panel properties are ignored.
        /// </summary>
        private void OnControlPanelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == CapturePropertyName.SceneDetectionMethod)
            {
                UpdateFramesControl(Model as VideoDeviceModel);
            }
        }
        
        /// <summary>
        /// Shared by the model's SignalDetected and the device's SignalGone, so both refresh the
        /// control and the action states.
        /// </summary>
        private void OnSignalChanged(Object sender, EventArgs e)
        {
            _videoDeviceControl.Update();
            _importModel.RaiseCurrentModelActionStateChanged();
        }

		private void OnFastFwdRwdButtonClick(Object sender, RoutedEventArgs e)
		{
		}

		private void OnPlayButtonClick(Object sender, RoutedEventArgs e)
		{
		}

        /// <summary>
        /// The chained assignment stores the current device timecode in the control's StartTimecode
        /// and the same value in the device's StartCaptureTime.
        /// </summary>
        private void OnStartTimecodeRequested(Object sender, EventArgs e)
        {
            VideoDeviceModel model = Model as VideoDeviceModel;
            DurationControl durationControl = sender as DurationControl;

            if(model.ControllableDevice != null)
            {
                model.ControllableDevice.StartCaptureTime = durationControl.StartTimecode = model.DeviceTimeCode;
            }
        }

        /// <summary>
        /// Mirrors OnStartTimecodeRequested for the mark-out.
        /// </summary>
        private void OnEndTimecodeRequested(Object sender, EventArgs e)
        {
            VideoDeviceModel model = Model as VideoDeviceModel;
            DurationControl durationControl = sender as DurationControl;

            if(model.ControllableDevice != null)
            {
                model.ControllableDevice.EndCaptureTime = durationControl.EndTimecode = model.DeviceTimeCode;
            }
        }

        /// <summary>
        /// Clears the device's mark-in and re-evaluates actions; a model without a
        /// ControllableDevice ignores the request.
        /// </summary>
        private void OnResetStartTimecode(Object sender, EventArgs e)
        {
            VideoDeviceModel model = Model as VideoDeviceModel;

            if(model.ControllableDevice != null)
            {
                model.ControllableDevice.ResetStartTimecode();
                model.FireModelActionStateChangedEvent();
            }
        }

        private void OnResetEndTimecode(Object sender, EventArgs e)
        {
            VideoDeviceModel model = Model as VideoDeviceModel;

            if(model.ControllableDevice != null)
            {
                model.ControllableDevice.ResetEndTimecode();
                model.FireModelActionStateChangedEvent();
            }
        }

        /// <summary>
        /// Copies a typed mark-in from the control to the device; the end handler below does the
        /// same for the mark-out.
        /// </summary>
        private void OnStartTimecodeChanged(Object sender, EventArgs e)
        {
            VideoDeviceModel model = Model as VideoDeviceModel;
            DurationControl durationControl = sender as DurationControl;

            if(model.ControllableDevice != null)
            {
                model.ControllableDevice.StartCaptureTime = durationControl.StartTimecode;

                model.FireModelActionStateChangedEvent();
            }
        }

        private void OnEndTimecodeChanged(Object sender, EventArgs e)
        {
            VideoDeviceModel model = Model as VideoDeviceModel;
            DurationControl durationControl = sender as DurationControl;

            if(model.ControllableDevice != null)
            {
                model.ControllableDevice.EndCaptureTime = durationControl.EndTimecode;
                model.FireModelActionStateChangedEvent();
            }
        }

        /// <summary>
        /// Common commands are disabled while any timecode box of the duration control has focus
        /// and re-enabled when focus leaves it.
        /// </summary>
        private void OnNumbersOnlyTextBoxFocusChanged(Object sender, RoutedEventArgs e)
        {
            VideoDeviceModel model = Model as VideoDeviceModel;

            model.IsCanExecuteCommon = !_videoDeviceControl._videoControl._durationControl.IsTimecodeFocused;
        }

        /// <summary>
        /// Completes a half-set mark range when the task button is pressed, but only for an active
        /// model with a controllable device.
        /// </summary>
        private void OnTaskButtonClicked(object sender, RoutedEventArgs e)
        {
            VideoDeviceModel model = Model as VideoDeviceModel;

            if(model.IsActive && model.ControllableDevice != null)
            {
                // Nothing happens unless at least one mark is set; with both marks set, neither
                // branch below applies.
                if(!model.ControllableDevice.StartCaptureTime.IsEmpty || !model.ControllableDevice.EndCaptureTime.IsEmpty)
                {
                    // Only an end mark is set and no task runs: if the device is still before that
                    // end, the duration control's start button is pressed. For example, with the
                    // end at 00:10:00:00 a device at 00:02:00:00 triggers it, while one at
                    // 00:12:00:00 does not.
                    if(model.ControllableDevice.StartCaptureTime.IsEmpty && !_importModel.TaskManager.IsRunning)
                    {
                        CyriRel.TimeCode currentTimecode = model.ControllableDevice.DeviceTime;
                        CyriRel.TimeCode endTimecode = model.ControllableDevice.EndCaptureTime;

                        if(currentTimecode < endTimecode)
                        {
                            _videoDeviceControl._videoControl._durationControl.OnStartButtonClick(this, new RoutedEventArgs());
                        }
                    }

                    // Only a start mark is set and a task is running: once the device is past the
                    // start, the end button is pressed.
                    if(model.ControllableDevice.EndCaptureTime.IsEmpty && _importModel.TaskManager.IsRunning)
                    {
                        CyriRel.TimeCode currentTimecode = model.ControllableDevice.DeviceTime;
                        CyriRel.TimeCode startTimecode = model.ControllableDevice.StartCaptureTime;

                        if(currentTimecode > startTimecode)
                        {
                            _videoDeviceControl._videoControl._durationControl.OnEndButtonClick(this, new RoutedEventArgs());
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Pushes the simple control's duration to the device on each change.
        /// </summary>
        private void OnSimpleDurationChanged(object sender, EventArgs e)
        {
            VideoDeviceModel model = Model as VideoDeviceModel;
            SimpleDurationControl durationControl = sender as SimpleDurationControl;

            model.Device.Duration = durationControl.Duration;
        }

        /// <summary>
        /// Timecodes are recomputed from the controllable device whenever its frame rate changes.
        /// </summary>
        private void OnFrameRateChanged(object sender, EventArgs e)
        {
            VideoDeviceModel model = Model as VideoDeviceModel;

            _videoDeviceControl._videoControl._durationControl.UpdateTimecodes(model.ControllableDevice);
        }

        /// <summary>
        /// The duration control is disabled for the whole capture, so marks cannot be edited while
        /// a capture runs.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "IsCapturing")
            {
                VideoDeviceModel model = Model as VideoDeviceModel;

                _videoDeviceControl._videoControl._durationControl.IsEnabled = !model.IsCapturing;
            }
        }

        /// <summary>
        /// If the volume manager is not ready, the mute is retried once at Loaded priority; if it
        /// is still not ready then, the request is dropped.
        /// </summary>
        public void DisableAudio(Boolean isTemporary)
        {
            if(!_importModel.VolumeManager.Initialized)
            {
                _videoDeviceControl.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new System.Threading.ThreadStart(delegate
                {
                    if(_importModel.VolumeManager.Initialized)
                    {
                        MuteAudio(isTemporary);
                    }
                }));

                return;
            }

            MuteAudio(isTemporary);
        }

        /// <summary>
        /// Does nothing before the volume manager is initialized.
        /// </summary>
        public void RestoreAudio()
        {
            if(_importModel.VolumeManager.Initialized)
            {
                _importModel.VolumeManager.Mute = _previousMute;
            }
        }

        /// <summary>
        /// The flag is set only around the Mute write, so when isTemporary is true a MuteChanged
        /// raised during that write is not saved as the previous state.
        /// </summary>
        private void MuteAudio(Boolean isTemporary)
        {
            _isMuteNotSaved = isTemporary;
            _importModel.VolumeManager.Mute = true;
            _isMuteNotSaved = false;
        }

        /// <summary>
        /// Records every mute change except one made by a temporary MuteAudio call.
        /// </summary>
        private void OnVolumeManagerMuteChanged(object sender, EventArgs e)
        {
            if(!_isMuteNotSaved)
            {
                _previousMute = _importModel.VolumeManager.Mute;
            }
        }

        /// <summary>
        /// Lets the view framework choose this view for any model that is a VideoDeviceModel or
        /// derives from it.
        /// </summary>
        public class VideoDeviceViewFactory : IViewFactory
        {
            #region IViewFactory Members

            public MvRanking GetRanking(IModel model, MvViewHint hint)
            {
                Type modelType = model.GetType();
                if (!typeof(VideoDeviceModel).IsAssignableFrom(modelType))
                {
                    return MvRanking.NoMatch;
                }
                else
                {
                    // A matching model scores two above Idle.
                    return MvRanking.Idle + 2;
                }
            }

            public IView Create(IModel model, MvViewHint hint)
            {
                // Measures construction time in milliseconds and writes it to the debug trace.
                DateTime callStart = DateTime.Now;
                VideoDeviceView callObj = new VideoDeviceView();
                TimeSpan ts = DateTime.Now - callStart;
                CyriRel.DebugLog.Trace(CyriRel.DebugLog.TraceUser, CyriRel.DebugLog.VerboseLevel, $"[Call Time(MS)] VideoDeviceViewFactory.Create {ts.TotalMilliseconds}\n");
                return callObj;
            }
            #endregion
        }
    }
}
