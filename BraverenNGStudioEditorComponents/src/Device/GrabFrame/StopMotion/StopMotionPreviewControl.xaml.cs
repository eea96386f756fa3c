/*
 * Code-behind for a stop-motion preview panel. It reads its StopMotionModel from the DataContext
 * and switches the view between live camera video, a logo placeholder and a media playback
 * control. On load it puts the grab-frame and live-switch controls into their presenters and sets
 * up the focus buttons for the current device. On unload it takes those controls out again and
 * stops auto-capture. Button handlers flip focus, onion-skin and auto-capture state on the model,
 * and a small event-args class carries a TimeCodeVisual.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Controls;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.AutoCaptureSetting;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.DSLRSettings;
using Braveren.NGStudio.PinnacleDriver.Core.Gsr.StopMotion;
using CyriRel;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion
{
    public partial class StopMotionPreviewControl : GrabFramePreviewBaseControl
    {
        public event EventHandler AnimationEnded;
        public event EventHandler TimelineChanged;

        /// <summary>
        /// framesCount is not used; the media position is refreshed only while the animation is
        /// paused.
        /// </summary>
        public override void UpdateUI(int framesCount)
        {
            if (Model.AnimationState == MediaState.Paused)
            {
                UpdateMediaPosition();
            }
        }

        /// <summary>
        /// Null whenever the DataContext is not a StopMotionModel. Members that read Model without
        /// a null check need a model to be set when they are called.
        /// </summary>
        private StopMotionModel Model
        {
            get
            {
                return DataContext as StopMotionModel;
            }
        }

        public override ContentPresenter VideoContentPresenter
        {
            get
            {
                return _videoControlPresenter;
            }
        }

        protected override void InitGrabFrameButton()
        {
            // The button is cleared before it is assigned again, so the Content property really
            // changes even if _grabFrameButton is the same object as before.
            base.InitGrabFrameButton();
            _grabFrameButtonPresenter.Content = null;
            _grabFrameButtonPresenter.Content = _grabFrameButton;
        }

        public StopMotionPreviewControl()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Restores the presenter content that OnUnloaded cleared, so a control that is unloaded
        /// and loaded again gets its buttons back.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_grabFrameButtonPresenter.Content == null)
            {
                _grabFrameButtonPresenter.Content = _grabFrameButton;
            }

            if (_liveSwitchControlPresenter.Content == null)
            {
                _liveSwitchControlPresenter.Content = _liveSwitchControl;
            }

            SetCameraStateButton();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_grabFrameButtonPresenter != null)
            {
                _grabFrameButtonPresenter.Content = null;
            }

            if (_liveSwitchControlPresenter != null)
            {
                _liveSwitchControlPresenter.Content = null;
            }

            // The null-conditional call lets unload run when no model is bound.
            Model?.StopAutoCapture();
        }

        public override void InitComponents()
        {
            base.InitComponents();
        }

        private void UpdateMediaPosition()
        {
        }

        /// <summary>
        /// Does something only when playback starts from a state other than Paused. It shows a wait
        /// cursor, unbinds and hides the live video, and shows the logo while playback is prepared.
        /// A paused animation keeps its current view.
        /// </summary>
        public void InitAnimationPlay()
        {
            if (Model.AnimationState != MediaState.Paused)
            {
                Cursor = Cursors.Wait;
                VideoControl.DataContext = null;
                VideoControl.Visibility = Visibility.Hidden;
                _logoImage.Visibility = _logoLabel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides both the live video and the logo so that only the media control is visible during
        /// playback.
        /// </summary>
        public void OnStartPlay()
        {
            VideoControl.Visibility = Visibility.Hidden;
            _logoImage.Visibility = _logoLabel.Visibility = Visibility.Hidden;
            _mediaControl.Visibility = Visibility.Visible;
        }

        public void OnPlayEnded()
        {
        }

        private int GetRelativePosition()
        {
            // The relative position is simply the model's current frame index.
            return Model.CurrentFrameIndex;
        }

        private void OnMediaTimelineChanged(object sender, EventArgs e)
        {
            // Forwards the media timeline notification to subscribers, passing the original event
            // args unchanged.
            TimelineChanged?.Invoke(this, e);
        }

        public void PauseAnimation()
        {
        }

        public void StopAnimationPlay()
        {
            // The wait cursor covers the switch back to live video; this class's SwitchToLiveMode
            // override hides the media control first.
            Cursor = Cursors.Wait;
            SwitchToLiveMode();
            Cursor = Cursors.Arrow;
        }

        private void SetCameraStateButton()
        {
            // Blocks the calling thread for 800 ms before the device is queried.
            Thread.Sleep(800);
            bool isCameraDevice;
            // Three outcomes: a device that supports the mode gets all buttons enabled with AF on.
            // A recognised camera without support gets AF disabled and MF on. Any other device
            // gets every button disabled and both states off.
            if (IsCameraSupportEvfAfMode(out isCameraDevice))
            {
                DSLRButtonIco.IsEnabled = true;
                DSLRButon.IsEnabled = true;
                AfButton.IsEnabled = true;
                MfButton.IsEnabled = true;
                ShowHideFocusButton.IsEnabled = true;
                AfButton.State = (int) AfState.On;
            }
            else if(isCameraDevice)
            {
                DSLRButtonIco.IsEnabled = true;
                DSLRButon.IsEnabled = true;
                AfButton.IsEnabled = false;
                MfButton.IsEnabled = true;
                ShowHideFocusButton.IsEnabled = true;
                MfButton.State = (int)MfState.On;
            }
            else
            {
                DSLRButtonIco.IsEnabled = false;
                DSLRButon.IsEnabled = false;
                AfButton.IsEnabled = false;
                MfButton.IsEnabled = false;
                ShowHideFocusButton.IsEnabled = false;
                AfButton.State = (int)AfState.Off;
                MfButton.State = (int)MfState.Off;
            }
            // The focus overlay button is reset to Off in every branch.
            ShowHideFocusButton.State = (int)ShowFocusState.Off;
        }

        /// <summary>
        /// Returns whether the current device supports the mode, and reports through isCameraDevice
        /// whether the name matched a known DSLR device. A missing model, device or name gives
        /// false, false.
        /// </summary>
        private bool IsCameraSupportEvfAfMode(out bool isCameraDevice)
        {
            bool res = false;
            isCameraDevice = false;
            if (Model == null
                || Model.CurrentPinnacleDevice == null
                || Model.CurrentPinnacleDevice.Name == null)
            {
                return res;
            }
            
            string deviceName = Model.CurrentPinnacleDevice.Name;
            if (deviceName.Contains(DSLRDevice._canonDevie))
            {
                isCameraDevice = true;
                if (Model.CanonModel == null)
                {
                    // With no CanonModel the result is isCameraDevice true and false returned, so
                    // SetCameraStateButton takes its manual-focus branch.
                    return res;
                }

                res = Model.CanonModel.IsSupportEvfAfMode(deviceName);
            }
            else if (DSLRDevice._nikonDevice.Contains(deviceName))
            {

                isCameraDevice = true;
                res = false;
            }

            return res;
        }

        protected override void UpdateNoinputLabel()
        {
            // With no device and at least one frame, the label is hidden and the grid gets opaque
            // black (alpha 255). With no device and no frames, the label shows on a transparent
            // grid (alpha 0). With a device present, only the background is cleared and the label
            // is left as it is.
            if (null == Model.CurrentPinnacleDevice && (Model.Frames.Count > 0))
            {
                VideoControl.NoInputLabelVisibility = Visibility.Hidden;
                VideoControl.ImageGrid.Background = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            }
            else if (null == Model.CurrentPinnacleDevice && (Model.Frames.Count == 0))
            {
                VideoControl.NoInputLabelVisibility = Visibility.Visible;
                VideoControl.ImageGrid.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            }
            else if (null != Model.CurrentPinnacleDevice)
            {
                VideoControl.ImageGrid.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            }
        }

        protected override void SwitchToLiveMode()
        {
            _mediaControl.Visibility = Visibility.Hidden;
            base.SwitchToLiveMode();
        }

        protected void SwitchToFileMode()
        {
        }
         

        /// <summary>
        /// Dispatches on the button's Name; other names do nothing. Each toggle sets Off only when
        /// the current value is On, so any other stored value becomes On.
        /// </summary>
        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            StateButton button = sender as StateButton;
            if (button == null || Model == null)
            {
                return;
            }
            if (button.Name == "AfButton") //AF_button
            {
                Model.AfState = (Model.AfState == (int)AfState.On) ? (int)AfState.Off : (int)AfState.On;
            }
            else if (button.Name == "MfButton") //MF_button
            {
                Model.MfState = (Model.MfState == (int)MfState.On) ? (int)MfState.Off : (int)MfState.On;
            }
            else if(button.Name == "ShowHideFocusButton")
            {
                Model.ShowFocus = (Model.ShowFocus == (int)ShowFocusState.On) ? (int)ShowFocusState.Off : (int)ShowFocusState.On;
            }
        }

        private void OnAnimationEnded(object sender, EventArgs e)
        {
            if (AnimationEnded != null)
            {
                AnimationEnded(this, EventArgs.Empty);
            }
        }

        private void _opacityControl_Click(object sender, RoutedEventArgs e)
        {
            // Opens the shared dialog instance.
            OpacityDialog.Instance.DisplayDialog();
        }

        private void _opacityMuteButton_Click(object sender, RoutedEventArgs e)
        {
            // State is an int read as a boolean, where any non-zero value is true. For example,
            // State 1 becomes false, is written back as 0, disables the opacity control and hides
            // the onion skin.
            bool state = !Convert.ToBoolean(_opacityMuteButton.State);      
            _opacityMuteButton.State = Convert.ToInt32(state);
            _opacityControl.IsEnabled = state;
            if (_opacityControl.IsEnabled)
            {
                VideoControl.OnionSkinControl.Visibility = Visibility.Visible;
            }
            else
            {
                VideoControl.OnionSkinControl.Visibility = Visibility.Hidden;
            }
        }

        private void DSLRButton_Click(object sender, RoutedEventArgs e)
        {
            DSLRSettings.ShowWindow(Model.CurrentPinnacleDevice);
        }

        private void AutoCaptureButtonSetting_Click(object sender, RoutedEventArgs e)
        {
            AutoCaptureWindow.ShowWindow();
        }

        /// <summary>
        /// Flips the button between Start and Running, where any state other than Start becomes
        /// Start. Model.IsAutoCapture is then set true only when the new state is Running.
        /// </summary>
        private void AutoCaptureButton_Click(object sender, RoutedEventArgs e)
        {
            if (Model == null)
            {
                return;
            }
            StateButton auto_capture_stateButton = sender as StateButton;
            ((StateButton)sender).State = ((StateButton) sender).State == (int) AutoCaptureState.Start
                ? (int) AutoCaptureState.Running
                : (int) AutoCaptureState.Start;
            if (auto_capture_stateButton.State == (int) AutoCaptureState.Running)
            {
                Model.IsAutoCapture = true;
            }
            else
            {
                Model.IsAutoCapture = false;
            }
        }
    }

    /// <summary>
    /// Event arguments that carry a single TimeCodeVisual, exposed as a public field set by the
    /// constructor.
    /// </summary>
    public class TimeCodeChangedEventArgs : EventArgs
    {
        public TimeCodeVisual TimeCode;

        public TimeCodeChangedEventArgs(TimeCodeVisual timeCode)
        {
            TimeCode = timeCode;
        }
    }
}
