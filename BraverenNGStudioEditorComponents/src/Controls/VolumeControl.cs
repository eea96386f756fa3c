/*
 * Shows a speaker button with a pop-up volume slider and reports each volume or mute change
 * through VolumeChanged. The slider appears on mouse enter or when ShowPopup becomes true. It
 * hides one second after the mouse leaves, when keyboard focus leaves, or on a press elsewhere in
 * the window. The mouse wheel steps the volume within 0 to 1. Muting swaps the button icon and
 * disables the slider.
 */
using Braveren.NGStudio.EditorComponents.Import.VolumeManagement;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Braveren.NGStudio.EditorComponents.Import.Controls {
    /// <summary>
    /// Interaction logic for VolumeControl.xaml
    /// </summary>
    public partial class VolumeControl : UserControl, IVolumeControl {

        #region Private

        /// <summary>
        /// Static, so one lock is shared by every VolumeControl instance.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Wheel delta divisor: a standard 120-unit notch moves the volume by 0.1.
        /// </summary>
        private const double _wheelDenominator = 1200;
        /// <summary>
        /// One-second delay that hides the slider after the mouse leaves; OnTimerTick stops it each
        /// time it fires.
        /// </summary>
        private DispatcherTimer _timer;

        #endregion

        #region Properties

        /// <summary>
        /// Becoming true focuses the control and shows the slider; becoming false does nothing
        /// here.
        /// </summary>
        public static DependencyProperty ShowPopupProperty = DependencyProperty.Register(
            "ShowPopup",
            typeof(bool),
            typeof(VolumeControl),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnShowPopupChanged)));

        public bool ShowPopup {
            get { return (bool)GetValue(ShowPopupProperty); }
            set { SetValue(ShowPopupProperty, value); }
        }

        /// <summary>
        /// Driven by IsMuted; while false the mouse wheel leaves the volume alone.
        /// </summary>
        public static DependencyProperty IsSliderEnabledProperty = DependencyProperty.Register(
            "IsSliderEnabled",
            typeof(bool),
            typeof(VolumeControl),
            new FrameworkPropertyMetadata(true));

        public bool IsSliderEnabled {
            get { return (bool)GetValue(IsSliderEnabledProperty); }
            set { SetValue(IsSliderEnabledProperty, value); }
        }

        /// <summary>
        /// Default 1.0 is the top of the wheel's range; every change raises VolumeChanged.
        /// </summary>
        public static DependencyProperty VolumeProperty = DependencyProperty.Register(
            "Volume",
            typeof(double),
            typeof(VolumeControl),
            new FrameworkPropertyMetadata(1.0, new PropertyChangedCallback(OnVolumeChanged)));

        public double Volume {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        private static void OnVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            VolumeControl control = d as VolumeControl;
            control?.OnVolumeChanged(e);
        }

        /// <summary>
        /// Forwards to the parameterless overload, which raises VolumeChanged.
        /// </summary>
        protected void OnVolumeChanged(DependencyPropertyChangedEventArgs e) {
            this.OnVolumeChanged();
        }

        /// <summary>
        /// Each change swaps the mute icon, toggles IsSliderEnabled and raises VolumeChanged with
        /// the new flag.
        /// </summary>
        public static DependencyProperty IsMutedProperty = DependencyProperty.Register(
            "IsMuted",
            typeof(bool),
            typeof(VolumeControl),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsMutedChanged)));

        public bool IsMuted {
            get { return (bool)GetValue(IsMutedProperty); }
            set { SetValue(IsMutedProperty, value); }
        }

        private static void OnIsMutedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            VolumeControl control = d as VolumeControl;
            control?.OnIsMutedChanged(e);
        }

        /// <summary>
        /// Icons are looked up by resource key with FindResource, which throws if a key is not
        /// found.
        /// </summary>
        protected void OnIsMutedChanged(DependencyPropertyChangedEventArgs e) {

            if ((bool)e.NewValue) {
                _muteBtn.StateDefaultIcon = (Geometry)this.FindResource("Skin02_Muted2Geometry");
            } else {
                _muteBtn.StateDefaultIcon = (Geometry)this.FindResource("SkinSpeakerGeometry");
            }
            this.IsSliderEnabled = !this.IsMuted;
            this.OnVolumeChanged();
        }

        /// <summary>
        /// Collapsed by default, so the slider stays hidden until ShowSlider or ShowPopup reveals
        /// it.
        /// </summary>
        private static DependencyProperty SliderCanvasVisibilityProperty = DependencyProperty.Register(
                "SliderCanvasVisibility",
                typeof(Visibility),
                typeof(VolumeControl),
                new FrameworkPropertyMetadata(Visibility.Collapsed));

        public Visibility SliderCanvasVisibility {
            get { return (Visibility)this.GetValue(SliderCanvasVisibilityProperty); }
            set { this.SetValue(SliderCanvasVisibilityProperty, value); }
        }

        /// <summary>
        /// Set to 0.7 while the slider is enabled and 0.3 while disabled by
        /// OnSliderIsEnabledChanged.
        /// </summary>
        public static DependencyProperty ShadowBorderOpacityProperty = DependencyProperty.Register(
                "ShadowBorderOpacity",
                typeof(double),
                typeof(VolumeControl),
                new FrameworkPropertyMetadata(0.7));

        public double ShadowBorderOpacity {
            get { return (double)this.GetValue(ShadowBorderOpacityProperty); }
            set { this.SetValue(ShadowBorderOpacityProperty, value); }
        }

        #endregion

        #region Constructor

        public VolumeControl() {
            InitializeComponent();
            // Fires after one second on this control's dispatcher at Send, the highest priority,
            // so hiding is not queued behind other work.
            _timer = new DispatcherTimer(new TimeSpan(0, 0, 1), DispatcherPriority.Send, OnTimerTick, this.Dispatcher);
        }

        #endregion

        #region Private methods
        private static void OnShowPopupChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            VolumeControl control = sender as VolumeControl;

            if (control != null && control.ShowPopup) {
                // Set the focus on this control so it will take it away from the Program/Source view
                control.Focus();
                control.SliderCanvasVisibility = Visibility.Visible;
            }
        }

        private void OnMuteBtnClick(Object sender, RoutedEventArgs e) {
            IsMuted = !IsMuted;
        }
        /// <summary>
        /// Raises VolumeChanged under the shared lock, reporting the Volume property rather than
        /// the slider's event value.
        /// </summary>
        internal void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            lock (_lock) {
                this.OnVolumeChanged();
            }
        }

        /// <summary>
        /// Hides the slider once keyboard focus leaves the control and all its children.
        /// </summary>
        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e) {

            if ((bool)e.NewValue == false) {   // Lose focus
                HideSlider();
            }
        }

        private void ShowSlider() {
            SliderCanvasVisibility = Visibility.Visible;
        }

        private void HideSlider() {
            SliderCanvasVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Listens to mouse presses anywhere in the containing window, so a click outside the
        /// control can close the slider.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e) {
            Window.GetWindow(this).PreviewMouseDown += new MouseButtonEventHandler(OnPreviewMouseDown);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// Example: Volume 0.5 and one notch up (Delta 120) give 0.5 + 0.1 = 0.6; the result is
        /// clamped to 0..1 and dropped while the slider is disabled.
        /// </summary>
        private void OnMouseWheel(object sender, MouseWheelEventArgs e) {
            double newVolume = ((double)e.Delta) / _wheelDenominator;
            newVolume += Volume;
            if (newVolume > 1.0) newVolume = 1.0;
            if (newVolume < 0) newVolume = 0;
            if (IsSliderEnabled) {
                Volume = newVolume;
            }
        }

        /// <summary>
        /// A press over the mute button or the slider canvas keeps the slider open; any other press
        /// in the window hides it.
        /// </summary>
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e) {
            if (!this._muteBtn.IsMouseOver && !this._mainCanvas.IsMouseOver) {
                HideSlider();
            }
        }

        /// <summary>
        /// Stopping the timer cancels a hide left pending by an earlier mouse leave.
        /// </summary>
        private void OnMouseEnter(object sender, MouseEventArgs e) {
            if (SliderCanvasVisibility == Visibility.Collapsed) {
                ShowSlider();
            }
            _timer.Stop();
        }

        private void OnSliderIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
            this.ShadowBorderOpacity = _volumeSlider.IsEnabled ? 0.7 : 0.3;
        }

        /// <summary>
        /// Starts the delay only when it is not running, so a running delay is not restarted.
        /// </summary>
        private void OnMouseLeave(object sender, MouseEventArgs e) {
            if (_timer.IsEnabled == false) {
                _timer.Start();
            }
        }

        /// <summary>
        /// Stops first so the slider is hidden once per mouse leave rather than every second.
        /// </summary>
        private void OnTimerTick(Object sender, EventArgs e) {
            _timer.Stop();
            HideSlider();
        }

        #endregion

        #region Events
        /// <summary>
        /// Event raised when the user has changed the audio level using the slider.
        /// </summary>
        public event EventHandler<VolumeChangedEventArgs> VolumeChanged;

        /// <summary>
        /// Raised the VolumeChanged event.
        /// </summary>
        protected void OnVolumeChanged() {
            // The arguments carry both Volume and IsMuted, so listeners get the full state after a
            // change to either.
            if (this.VolumeChanged != null) {
                this.VolumeChanged(this, new VolumeChangedEventArgs(this.Volume, this.IsMuted));
            }
        }

        #endregion
    }
}
