/*
 * Shows a live capture device's video inside a WPF control by handing a Direct3D 9 surface from
 * the device's VMR9 allocator to the D3DImage d3dImage, and offers a modal full-screen copy of the
 * same picture. Update checks the input signal, then either shows the video area and calls
 * StartPreview, which sizes the preview and starts the device, or shows a logo with a message.
 * Surface-change events from the device stop and restart a CompositionTarget.Rendering handler
 * that marks the image dirty whenever the allocator reports a new frame number; render_lock
 * serialises that handler with connecting and disconnecting the allocator. VideoControlHelper
 * opens a VideoWindow that shows the same D3DImage and temporarily takes over the onion-skin
 * element, and VideoWindow blinks a recording marker while a capture task runs.
 */
using DebugLog = CyriRel.DebugLog;

namespace Braveren.NGStudio.EditorComponents.Import.Controls.VideoControls
{
    /// <summary>
    /// Interaction logic for VideoControl.xaml
    /// </summary>
    public partial class VideoControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Holds the control that Instance creates on first access; with the constructor private,
        /// Instance is the only way to get a VideoControl from outside the class.
        /// </summary>
        private static VideoControl _instance = null;
        /// <summary>
        /// Backing collection for WebcamDeviceItems, created with the field so the property hands
        /// out this same instance.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.MediaDevice> _webcamDeviceItems
         = new System.Collections.ObjectModel.ObservableCollection<Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.MediaDevice>();

        /// <summary>
        /// Set to true only while UpdateByStopMotion runs OnSizeChanged, so that this call fits the
        /// size with the stop-motion model instead of the device.
        /// </summary>
        private bool bForceCalcByModel = false;

        /// <summary>
        /// Read again from DataContext on every access; it is null whenever DataContext is not a
        /// VideoDeviceModel, which is why the methods below test it before using Device.
        /// </summary>
        private Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice.VideoDeviceModel Model
        {
            get { return DataContext as Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice.VideoDeviceModel; }
        }

        /// <summary>
        /// The dependency properties below default to true, true, Collapsed, Collapsed and Visible;
        /// only IsFullScreenModeAllowed has a change callback.
        /// </summary>
        public static System.Windows.DependencyProperty IsAudioMeterVisibleProperty = System.Windows.DependencyProperty.Register("IsAudioMeterVisible", typeof(bool), typeof(VideoControl), new System.Windows.FrameworkPropertyMetadata(true));
        public bool IsAudioMeterVisible
        {
            get { return (bool)GetValue(IsAudioMeterVisibleProperty); }
            set { SetValue(IsAudioMeterVisibleProperty, value); }
        }

        /// <summary>
        /// Changing this value re-evaluates the full-screen command through
        /// IsFullScreenModeAllowedChanged, because CanExecuteFullScreen reads it.
        /// </summary>
        public static System.Windows.DependencyProperty IsFullScreenModeAllowedProperty = System.Windows.DependencyProperty.Register("IsFullScreenModeAllowed", typeof(bool), typeof(VideoControl), new System.Windows.FrameworkPropertyMetadata(true, new System.Windows.PropertyChangedCallback(IsFullScreenModeAllowedChanged)));
        public bool IsFullScreenModeAllowed
        {
            get { return (bool)GetValue(IsFullScreenModeAllowedProperty); }
            set { SetValue(IsFullScreenModeAllowedProperty, value); }
        }

        public static System.Windows.DependencyProperty DurationControlVisibilityProperty = System.Windows.DependencyProperty.Register("DurationControlVisibility", typeof(System.Windows.Visibility), typeof(VideoControl), new System.Windows.FrameworkPropertyMetadata(System.Windows.Visibility.Collapsed));
        public System.Windows.Visibility DurationControlVisibility
        {
            get { return (System.Windows.Visibility)GetValue(DurationControlVisibilityProperty); }
            set { SetValue(DurationControlVisibilityProperty, value); }
        }
        public static System.Windows.DependencyProperty SimpleDurationControlVisibilityProperty = System.Windows.DependencyProperty.Register("SimpleDurationControlVisibility", typeof(System.Windows.Visibility), typeof(VideoControl), new System.Windows.FrameworkPropertyMetadata(System.Windows.Visibility.Collapsed));
        public System.Windows.Visibility SimpleDurationControlVisibility
        {
            get { return (System.Windows.Visibility)GetValue(SimpleDurationControlVisibilityProperty); }
            set { SetValue(SimpleDurationControlVisibilityProperty, value); }
        }

        public static System.Windows.DependencyProperty NoInputLabelVisibilityProperty = System.Windows.DependencyProperty.Register("NoInputLabelVisibility", typeof(System.Windows.Visibility), typeof(VideoControl), new System.Windows.FrameworkPropertyMetadata(System.Windows.Visibility.Visible));
        public System.Windows.Visibility NoInputLabelVisibility
        {
            get { return (System.Windows.Visibility)GetValue(NoInputLabelVisibilityProperty); }
            set { SetValue(NoInputLabelVisibilityProperty, value); }
        }
        /// <summary>
        /// Wraps the content of OnionSkinPresenter; VideoControlHelper sets it to null while the
        /// full-screen window holds the element and sets it back afterwards.
        /// </summary>
        public System.Windows.UIElement OnionSkinControl
        {
            get { return OnionSkinPresenter.Content as System.Windows.UIElement; }
            set { OnionSkinPresenter.Content = value; }
        }

        /// <summary>
        /// False without a model or device, when the device is not activated, when there is no
        /// signal, or when it is inactive or failed. Every other state counts as playing.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                if ((Model == null) ||
                    (Model.Device == null) ||
                    !Model.Device.IsActivated ||
                    (!Model.Device.IsSignalDetected))
                {
                    return false;
                }

                // Any state other than Inactive or Failed, such as Previewing or Capturing, counts
                // as playing.
                switch (Model.Device.State)
                {
                    case Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.PinnacleDevice.DeviceState.Inactive:
                    case Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.PinnacleDevice.DeviceState.Failed:
                        return false;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Full-screen command created in the constructor and bound to a left double-click on the
        /// video image and on the onion-skin presenter.
        /// </summary>
        Braveren.AppFramework.WPF.ModelCommand _CmdFullScreen;
        /// <summary>
        /// Replaced on every DataContext change and null when DataContext is not an IModel; while
        /// null, CanExecuteFullScreen returns false and ExecuteFullScreen does nothing.
        /// </summary>
        private VideoControlHelper _videoControlHelper;
        public Braveren.AppFramework.WPF.ModelCommand CmdFullScreen
        {
            get { return _CmdFullScreen; }
        }

        /// <summary>
        /// 单件模式实现:返回单例对象.
        /// </summary>
        public static VideoControl Instance
        {
            // Creates the control on first access and returns that same object afterwards, so it
            // can sit under only one visual parent at a time.
            get
            {
                if (_instance == null)
                {
                    _instance = new VideoControl();
                }
                return _instance;
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.MediaDevice> WebcamDeviceItems
        {
            get { return _webcamDeviceItems; }
        }

        int _renderMinPeriod = 10;

        /// <summary>
        /// Builds the XAML content, wires the full-screen command to double-clicks, and watches the
        /// D3DImage front buffer so the surface can be set up again after it has been lost.
        /// </summary>
        private VideoControl()
        {
            // this ctor is private

            InitializeComponent();

            // CanExecute combines IsFullScreenModeAllowed with the helper's check of signal and
            // device state.
            _CmdFullScreen = new Braveren.AppFramework.WPF.ModelCommand(new Braveren.AppFramework.WPF.ModelCommandExecute(ExecuteFullScreen), new Braveren.AppFramework.WPF.ModelCommandCanExecute(CanExecuteFullScreen));
            _videoImage.InputBindings.Add(new System.Windows.Input.InputBinding(_CmdFullScreen, new System.Windows.Input.MouseGesture(System.Windows.Input.MouseAction.LeftDoubleClick)));
            OnionSkinPresenter.InputBindings.Add(new System.Windows.Input.InputBinding(_CmdFullScreen, new System.Windows.Input.MouseGesture(System.Windows.Input.MouseAction.LeftDoubleClick)));

            // The front buffer can become unavailable, for example when the Direct3D device is
            // lost; OnIsFrontBufferAvailableChanged records this and rebinds the surface once it
            // returns.
            d3dImage.IsFrontBufferAvailableChanged += new System.Windows.DependencyPropertyChangedEventHandler(OnIsFrontBufferAvailableChanged);
        }

        /// <summary>
        /// Does nothing without a model or device; with a signal it shows the video and starts the
        /// preview, without one it shows the no-input message.
        /// </summary>
        public void Update()
        {
            if (Model != null)
            {
                if (Model.Device != null)
                {
                    if (Model.Device.IsSignalDetected)
                    {
                        ShowVideoContainer();
                        StartPreview();
                    }
                    else
                    {
                        HideVideoContainer();
                    }

                    // Signal and device state feed IsCanExecuteFullScreen, so the command's
                    // enabled state is refreshed after every update.
                    _CmdFullScreen.OnCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Recomputes the preview size from the stop-motion model; the flag is cleared right after
        /// the synchronous call, so later size changes go back to the device.
        /// </summary>
        public void UpdateByStopMotion()
        {
            bForceCalcByModel = true;
            OnSizeChanged(this, null);
            bForceCalcByModel = false;
        }

        // For calculating VideoPreviewWidth/Height when preview was changed
        private void OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Skips the layout pass before the control has a size or when there is no model; e is
            // null when called directly, so the method never reads it.
            if ((ActualHeight == 0 && ActualWidth == 0) || Model == null) return;

            // Available area is the control size minus the audio meter's width and left margin and
            // minus the duration control's height and top margin, clamped at zero. Example:
            // 800x600 with a 40-wide meter, 10 left margin, 50-high duration control and 6 top
            // margin gives 750x544 before fitting.
            System.Windows.Size size = new System.Windows.Size
            {
                Width = System.Math.Max(0, this.ActualWidth - this._audioBorder.ActualWidth - this._audioBorder.Margin.Left),
                Height = System.Math.Max(0, this.ActualHeight - this._durCtrl.ActualHeight - this._durCtrl.Margin.Top)
            };

            // The device fits the area to its own picture unless a stop-motion recalculation is
            // forced; a missing device also leads to the stop-motion branch.
            if (!bForceCalcByModel && Model.Device != null)
            {
                size = Model.Device.FitPeview(size);
            }
            else
            {
                // Update From StopMotion
                var stopMotionModel = FindStopMotionModel();
                // With neither a device nor a stop-motion model, the unfitted area is used as it
                // is.
                if (stopMotionModel != null)
                {
                    size = stopMotionModel.FitPeview(size);
                }
            }

            // The audio meter's height follows the preview height so both line up.
            _partPeview.Width = size.Width;
            _partPeview.Height = size.Height;
            this._audioBorder.Height = size.Height;


            // The fitted size is stored on the model and then announced through
            // VideoPreviewSizeChanged.
            Model.VideoPreviewWidth = _partPeview.Width;
            Model.VideoPreviewHeight = _partPeview.Height;

            Model.VideoPreviewSizeChanged();
        }

        /// <summary>
        /// Subscribes the surface begin and end handlers under render_lock; each call adds another
        /// pair, so calls are balanced by DisconnectVmrAllocator.
        /// </summary>
        internal void ConnectVmrAllocatorEvents()
        {
            if (Model != null)
            {
                if (Model.Device != null)
                {
                    DebugLog.Trace(DebugLog.UIUser, DebugLog.EventLevel, "Connect VMR allocator...\n");

                    lock (render_lock)
                    {
                        Model.Device.VmrAllocatorSurfaceBeginChanged += new System.EventHandler(Device_VmrAllocatorSurfaceBeginChanged);
                        Model.Device.VmrAllocatorSurfaceChanged += new System.EventHandler(Device_VmrAllocatorSurfaceEndChanged);
                    }

                    DebugLog.Trace(DebugLog.UIUser, DebugLog.EventLevel, "... VMR allocator connected.\n");
                }
            }
        }
        /// <summary>
        /// Clears the D3DImage back buffer before unsubscribing, both under render_lock, so the
        /// rendering handler cannot mark the old surface dirty meanwhile.
        /// </summary>
        internal void DisconnectVmrAllocator()
        {
            if (Model != null)
            {
                if (Model.Device != null)
                {
                    DebugLog.Trace(DebugLog.UIUser, DebugLog.EventLevel, "Disconnect VMR allocator...\n");

                    lock (render_lock)
                    {
                        d3dImage.Lock();
                        // A zero pointer detaches the D3DImage from the device surface.
                        d3dImage.SetBackBuffer(System.Windows.Interop.D3DResourceType.IDirect3DSurface9, System.IntPtr.Zero);
                        d3dImage.Unlock();

                        Model.Device.VmrAllocatorSurfaceBeginChanged -= new System.EventHandler(Device_VmrAllocatorSurfaceBeginChanged);
                        Model.Device.VmrAllocatorSurfaceChanged -= new System.EventHandler(Device_VmrAllocatorSurfaceEndChanged);
                    }

                    DebugLog.Trace(DebugLog.UIUser, DebugLog.EventLevel, "... VMR allocator disconnected.\n");
                }
            }
        }

        /// <summary>
        /// Called when the allocator has a new surface; SetNewSurface binds it and restarts
        /// rendering.
        /// </summary>
        void Device_VmrAllocatorSurfaceEndChanged(object sender, System.EventArgs e)
        {
            SetNewSurface();
        }
        /// <summary>
        /// Stops the per-frame handler while the allocator swaps surfaces, so AddDirtyRect is not
        /// called on a surface being replaced.
        /// </summary>
        void Device_VmrAllocatorSurfaceBeginChanged(object sender, System.EventArgs e)
        {
            System.Windows.Media.CompositionTarget.Rendering -= new System.EventHandler(CompositionTarget_Rendering);
        }

        /// <summary>
        /// Builds a new helper for each new model, so the full-screen logic always sees the current
        /// DataContext.
        /// </summary>
        private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            Braveren.AppFramework.WPF.IModel model = DataContext as Braveren.AppFramework.WPF.IModel;
            if (model != null)
            {
                _videoControlHelper = new VideoControlHelper(this, model);
            }
            else
            {
                _videoControlHelper = null;
            }
        }

        /// <summary>
        /// Binds the allocator's current surface as the D3DImage back buffer; when the allocator
        /// returns zero it only logs an error and leaves rendering unchanged.
        /// </summary>
        public void SetNewSurface()
        {
            if (Model != null)
            {
                if (Model.Device != null)
                {
                    DebugLog.Trace(DebugLog.UIUser, DebugLog.EventLevel, "Request new surface.\n");

                    System.IntPtr surface = Model.Device.Vmr9Allocator;
                    if (surface != System.IntPtr.Zero)
                    {
                        DebugLog.Trace(DebugLog.UIUser, DebugLog.EventLevel, string.Format("New surface ptr 0x{0}.\n", surface.ToString("X")));

                        d3dImage.Lock();
                        d3dImage.SetBackBuffer(System.Windows.Interop.D3DResourceType.IDirect3DSurface9, surface);
                        d3dImage.Unlock();

                        // Removing before adding keeps exactly one Rendering subscription even
                        // when this runs several times, since delegates to the same method and
                        // object compare equal.
                        System.Windows.Media.CompositionTarget.Rendering -= new System.EventHandler(CompositionTarget_Rendering);
                        System.Windows.Media.CompositionTarget.Rendering += new System.EventHandler(CompositionTarget_Rendering);
                    }
                    else
                    {
                        DebugLog.Trace(DebugLog.UIUser, DebugLog.ErrorLevel, "Can't retrieve VMR allocator surface.\n");
                    }
                }
            }
        }

        /// <summary>
        /// Expects Model and Device to be non-null, as Update checks before calling. The size is
        /// recalculated first, and the preview starts only with a non-empty preview size, an
        /// activated device and a state other than Capturing.
        /// </summary>
        public void StartPreview()
        {
            // Recalculate PeviewSize
            OnSizeChanged(this, null);

            if (Model.Device.PreviewSize != System.Windows.Size.Empty)
            {
                if (Model.Device.IsActivated)
                {
                    if (Model.Device.State != Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.PinnacleDevice.DeviceState.Capturing)
                    {
                        // Frames then arrive as a Direct3D surface that SetNewSurface can hand to
                        // d3dImage.
                        Model.Device.UseVmr9Allocator = true;

                        // WPF elements have no window handle of their own, so the application's
                        // main window handle is passed to the device.
                        System.Windows.Interop.WindowInteropHelper source = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow);

                        // On failure the message depends on the signal: with a signal it reports
                        // that getting video failed, without one it shows the no-input text.
                        if (!Model.Device.StartPreview(source.Handle))
                        {
                            if (Model.Device.IsSignalDetected)
                            {
                                HideVideoContainerFailed();
                            }
                            else
                            {
                                HideVideoContainer();
                            }
                        }
                    }
                }
            }
        }

        public void CountDownStart()
        {
            // Runs the countdown in its Shooting view.
            Countdown.CountdownStart(Braveren.NGStudio.EditorComponents.Util.CountdownControl.CountdownView.Shooting);
        }

        private bool CanExecuteFullScreen(object param)
        {
            return IsFullScreenModeAllowed && _videoControlHelper != null && _videoControlHelper.IsCanExecuteFullScreen;
        }
        /// <summary>
        /// Toggles full screen: closes the window if it is open, otherwise opens it; opening blocks
        /// in ShowDialog until the window closes.
        /// </summary>
        private void ExecuteFullScreen(object param)
        {
            if (_videoControlHelper != null)
            {
                if (_videoControlHelper.IsFullScreen)
                {
                    _videoControlHelper.CloseWindow();
                }
                else
                {
                    _videoControlHelper.ExecuteFullScreen();
                }
            }
        }

        /// <summary>
        /// Shows the live image and onion skin and hides the logo and its label.
        /// </summary>
        void ShowVideoContainer()
        {
            _videoImage.Visibility = System.Windows.Visibility.Visible;
            _logoImage.Visibility = System.Windows.Visibility.Collapsed;
            _logoLabel.Visibility = System.Windows.Visibility.Collapsed;
            OnionSkinPresenter.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// Shows the logo with the localized no-input text and hides the live image and onion skin.
        /// </summary>
        void HideVideoContainer()
        {
            _videoImage.Visibility = System.Windows.Visibility.Collapsed;
            _logoImage.Visibility = System.Windows.Visibility.Visible;
            _logoLabel.Visibility = System.Windows.Visibility.Visible;
            OnionSkinPresenter.Visibility = System.Windows.Visibility.Collapsed;
            _logoLabel.Text = Braveren.LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Controls.VideoControls.VideoControl.TextBlock.NoInputSignal");
        }
        /// <summary>
        /// Calls HideVideoContainer first and then overwrites the label, so the failure text wins
        /// over the no-input text.
        /// </summary>
        void HideVideoContainerFailed()
        {
            HideVideoContainer();
            _logoLabel.Text = Braveren.LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Controls.VideoControls.VideoControl.TextBlock.FailedToGetVideo");
        }

        /// <summary>
        /// Shared by the rendering handler and by connecting and disconnecting the allocator, so
        /// back-buffer changes and frame invalidation never overlap.
        /// </summary>
        object render_lock = new object();

        /// <summary>
        /// Runs once per WPF frame and invalidates the image only when the front buffer is
        /// available, the device is Previewing or Capturing, and a new frame has arrived.
        /// </summary>
        void CompositionTarget_Rendering(object sender, System.EventArgs e)
        {
            lock (render_lock)
            {
                if (d3dImage.IsFrontBufferAvailable)
                {
                    if (Model != null)
                    {
                        if (Model.Device != null)
                        {
                            if (Model.Device.State == Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.PinnacleDevice.DeviceState.Previewing ||
                                Model.Device.State == Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.PinnacleDevice.DeviceState.Capturing)
                            {
                                // If the preview is stopped, for example by changing signal resolution,
                                // then we don't want to refresh the Frame for rendering
                                uint frameNumber = Model.Device.Vmr9AllocatorFrameNumber;

                                // Compares with the last frame drawn: if the allocator still
                                // reports 1200 nothing happens, and at 1201 the whole image is
                                // marked dirty once.
                                if (frameNumber != _lastFrameNumber)
                                {
                                    _lastFrameNumber = frameNumber;

                                    try
                                    {
                                        d3dImage.Lock();
                                        // Marking the full pixel area dirty makes WPF copy the
                                        // entire surface again.
                                        d3dImage.AddDirtyRect(new System.Windows.Int32Rect(0, 0, d3dImage.PixelWidth, d3dImage.PixelHeight));
                                    }
                                    catch (System.Exception ex)
                                    {
                                        DebugLog.Trace(DebugLog.UIUser, DebugLog.ErrorLevel, ex.Message);
                                    }
                                    finally
                                    {
                                        d3dImage.Unlock();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set when the front buffer is lost and cleared once the allocator surface has been reset
        /// and bound again.
        /// </summary>
        bool _NeedVmrAllocatorReset = false;

        /// <summary>
        /// When the buffer returns after a loss, resets the allocator surface and binds it again;
        /// without a model or device the flag stays set, so the reset is retried on the next
        /// change.
        /// </summary>
        void OnIsFrontBufferAvailableChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (d3dImage.IsFrontBufferAvailable)
            {
                if (_NeedVmrAllocatorReset)
                {
                    if (Model != null)
                    {
                        if (Model.Device != null)
                        {
                            {
                                Model.Device.ResetVmrAllocatorSurface();

                                // The reset surface has to be bound as the back buffer again and
                                // the rendering handler hooked again.
                                SetNewSurface();// Need this

                                _NeedVmrAllocatorReset = false;
                            }
                        }
                    }
                }
            }
            else
            {
                _NeedVmrAllocatorReset = true;
            }
        }

        private System.TimeSpan _lastRender;
        private System.TimeSpan _difference;
        /// <summary>
        /// Last frame number drawn; starts at 0, so the first frame with a different number is
        /// always drawn.
        /// </summary>
        private uint _lastFrameNumber = 0;

        /// <summary>
        /// Static callback for IsFullScreenModeAllowed; it only refreshes the command's CanExecute
        /// for the control whose value changed.
        /// </summary>
        private static void IsFullScreenModeAllowedChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            VideoControl _this = sender as VideoControl;
            if (_this != null)
            {
                _this._CmdFullScreen.OnCanExecuteChanged();
            }
        }

        /// <summary>
        /// Returns the current device model of the parent ImportModel when it is a StopMotionModel;
        /// otherwise, or without a model or ImportModel parent, returns null.
        /// </summary>
        private Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion.StopMotionModel FindStopMotionModel()
        {
            if (Model == null)
            {
                return null;
            }
            
            var model = Model.ParentModel as Braveren.NGStudio.EditorComponents.Import.ImportModel;
            if (model == null)
            {
                return null;
            }

            return model.CurrentDeviceModel as Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion.StopMotionModel;
        }
    }

    #region VideoControlHelper
    /// <summary>
    /// Holds the control and the model captured at DataContext change and runs the modal
    /// full-screen window for them.
    /// </summary>
    class VideoControlHelper
    {
        public VideoControlHelper(VideoControl videoControl, Braveren.AppFramework.WPF.IModel model)
        {
            _videoControl = videoControl;
            _model = model;
        }

        /// <summary>
        /// Opens the full-screen window and blocks until it closes; the steps after ShowDialog put
        /// the onion skin back and remove the event handlers, and _window is set to null last,
        /// which makes IsFullScreen false again.
        /// </summary>
        public void ExecuteFullScreen()
        {
            _window = new VideoWindow();
            // The window shows the same D3DImage object, so it displays the frames that the
            // control's rendering handler invalidates.
            _window._image.Source = _videoControl.d3dImage;

            _window.InputBindings.AddRange(_videoControl.InputBindings);
            System.Windows.UIElement onionSkin = null;
            // An element can have only one parent, so the onion skin is taken out of the presenter
            // before the window adds it.
            if (_videoControl.OnionSkinControl != null)
            {
                onionSkin = _videoControl.OnionSkinControl;
                _videoControl.OnionSkinControl = null;
                _window.SetOnionSkinControl(onionSkin);
            }

            // The root model is used as an ImportModel without a null check.
            var importModel = _model.FindRootModel() as Braveren.NGStudio.EditorComponents.Import.ImportModel;
            // The marker starts as capturing only if the task mode is Capture, StopMotion or
            // Snapshot and the task is running.
            _window.IsCapturing = ((importModel.TaskManager.Mode == Braveren.NGStudio.EditorComponents.Import.TaskManagement.TaskMode.Capture || importModel.TaskManager.Mode == Braveren.NGStudio.EditorComponents.Import.TaskManagement.TaskMode.StopMotion || importModel.TaskManager.Mode == Braveren.NGStudio.EditorComponents.Import.TaskManagement.TaskMode.Snapshot) && importModel.TaskManager.IsRunning);

            _window.SizeChanged += new System.Windows.SizeChangedEventHandler(OnVideoWindowSizeChanged);
            // Keeps IsCapturing in step with the task manager while the window is open.
            importModel.TaskManager.StateChanged += _window.OnCapturingStoped;

            _window.Owner = System.Windows.Window.GetWindow(_videoControl);

            // Modal call; the code below runs only after the window has closed.
            _window.ShowDialog();
            if (onionSkin != null)
            {
                _window.RemoveOnionSkinControl();
                _videoControl.OnionSkinControl = onionSkin;
            }

            _window.SizeChanged -= new System.Windows.SizeChangedEventHandler(OnVideoWindowSizeChanged);
            importModel.TaskManager.StateChanged -= _window.OnCapturingStoped;

            _window = null;
        }

        /// <summary>
        /// True only while the full-screen window is open.
        /// </summary>
        public bool IsFullScreen
        {
            get { return _window != null; }
        }

        /// <summary>
        /// Allows full screen only for a VideoDeviceModel whose device detects a signal and is
        /// Previewing or Capturing.
        /// </summary>
        public bool IsCanExecuteFullScreen
        {
            get
            {
                Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice.VideoDeviceModel vdm = _model as Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice.VideoDeviceModel;
                return vdm != null && vdm.Device != null && vdm.Device.IsSignalDetected && (vdm.Device.State == Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.PinnacleDevice.DeviceState.Previewing || vdm.Device.State == Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.PinnacleDevice.DeviceState.Capturing);
            }
        }

        /// <summary>
        /// Passes size changes of the full-screen window on to UpdatePreviewSize.
        /// </summary>
        void OnVideoWindowSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            VideoWindow _win = sender as VideoWindow;
            if (_win != null)
            {
                UpdatePreviewSize(_win);
            }
        }

        void UpdatePreviewSize(VideoWindow window)
        {
        }

        private Braveren.AppFramework.WPF.IModel _model;
        private VideoControl _videoControl;
        VideoWindow _window;

        /// <summary>
        /// Expects the window to be open; VideoControl calls it only when IsFullScreen is true.
        /// </summary>
        public void CloseWindow()
        {
            _window.Close();
        }

        #endregion

    }


    /// <summary>
    /// VideoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VideoWindow : System.Windows.Window
    {
        System.Windows.Input.ICommand _closeCmd;
        /// <summary>
        /// Onion-skin element placed in the content grid; VideoWindow's OnSizeChanged resizes the
        /// content border only while it is set.
        /// </summary>
        private System.Windows.UIElement _onionSkinElement = null;

        /// <summary>
        /// Drives the blinking recording marker and starts running in the constructor.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _timer = new System.Windows.Threading.DispatcherTimer();

        public VideoWindow()
        {
            InitializeComponent();
            // Ticks every 700 ms, so while capturing the marker is on for one tick and off for the
            // next, a 1.4 s cycle.
            _timer.Interval = new System.TimeSpan(0, 0, 0, 0, 700);
            _timer.Tick += new System.EventHandler(OnTimerTick);
            _timer.IsEnabled = true;

            // One command closes the window from the close button, Escape and a double-click on
            // the image or content grid.
            _closeCmd = new CloseCommand(this);
            _closeBtn.Command = _closeCmd;

            this.InputBindings.Add(new System.Windows.Input.InputBinding(_closeCmd, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Escape)));
            _image.InputBindings.Add(new System.Windows.Input.InputBinding(_closeCmd, new System.Windows.Input.MouseGesture(System.Windows.Input.MouseAction.LeftDoubleClick)));
            _contentGrid.InputBindings.Add(new System.Windows.Input.InputBinding(_closeCmd, new System.Windows.Input.MouseGesture(System.Windows.Input.MouseAction.LeftDoubleClick)));

        }

        /// <summary>
        /// A visible marker is always hidden first; it is shown again on the next tick only if
        /// IsCapturing is still true, so after capture ends it stays hidden.
        /// </summary>
        private void OnTimerTick(object sender, System.EventArgs e)
        {
            if (_rec.Visibility == System.Windows.Visibility.Visible)
            {
                _rec.Visibility = System.Windows.Visibility.Hidden;
                return;
            }
            if (IsCapturing)
            {
                _rec.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Reads IsRunning from the sender as an ITaskManager, so IsCapturing follows the task's
        /// running state.
        /// </summary>
        public void OnCapturingStoped(object sender, System.EventArgs e)
        {
            var taskManager = sender as Braveren.NGStudio.EditorComponents.Import.TaskManagement.ITaskManager;

            IsCapturing = taskManager.IsRunning;
        }

        public bool IsCapturing { get; set; }

        /// <summary>
        /// Takes _body's height minus the border's top and bottom margins as the first value; with
        /// a D3DImage source, the second is that value times width over height. Example: a 640x480
        /// image and 600 give 800; the first goes to the border's Height, the second to its Width.
        /// </summary>
        private void OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            double maxWidth = _body.ActualHeight - _mediaContentBorder.Margin.Top - _mediaContentBorder.Margin.Bottom;
            double maxHeight = _mediaContentBorder.ActualWidth - _mediaContentBorder.Margin.Top - _mediaContentBorder.Margin.Bottom;

            System.Windows.Interop.D3DImage d3dImage = _image.Source as System.Windows.Interop.D3DImage;
            if (d3dImage != null)
            {
                maxHeight = d3dImage.Width / d3dImage.Height * maxWidth;
            }

            if (_onionSkinElement != null)
            {
                _mediaContentBorder.Height = maxWidth;
                _mediaContentBorder.Width = maxHeight;
            }
        }

        /// <summary>
        /// A null element is ignored and the previous element, if any, is kept.
        /// </summary>
        public void SetOnionSkinControl(System.Windows.UIElement onionSkin)
        {
            if (onionSkin != null)
            {
                _onionSkinElement = onionSkin;
                _contentGrid.Children.Add(_onionSkinElement);
            }
        }

        /// <summary>
        /// Removes the element from the grid so VideoControlHelper can put it back into the
        /// control's presenter.
        /// </summary>
        public void RemoveOnionSkinControl()
        {
            _contentGrid.Children.Remove(_onionSkinElement);
            _onionSkinElement = null;
        }

        // Private classes

        private class CloseCommand : System.Windows.Input.ICommand
        {
            private System.Windows.Window _relativeWindow;

            public CloseCommand(System.Windows.Window wnd)
            {
                _relativeWindow = wnd;
            }

            /// <summary>
            /// Always executable, so the window can be closed in any state.
            /// </summary>
            public bool CanExecute(object parameter)
            {
                return true;
            }

            public event System.EventHandler CanExecuteChanged;

            /// <summary>
            /// Closes the window passed to the constructor.
            /// </summary>
            public void Execute(object parameter)
            {
                _relativeWindow.Close();
            }
        }
    }
}
