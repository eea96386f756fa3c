/*
 * Drives the Pinnacle source settings panel by wiring the user control's aspect ratio, video
 * standard and quality selectors, its video and audio sliders, and its crop box to the device held
 * by the VideoDeviceModel found from the root view. When that model activates a device, the
 * selectors are filled from it and shown or hidden according to whether it is a webcam. Each
 * visibility change runs SetupControls, which copies the device's video and audio settings into
 * the sliders and attaches the value handlers. User edits flow back either by writing parameter
 * values or by stopping the device, changing the standard or quality, and restarting preview.
 * While the device is capturing, the settings and selectors are disabled.
 */
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice;
using System.Windows;
using Braveren.NGStudio.ElromexTools;
using System;
using Braveren.NGStudio.EditorComponents.Import.Device;
using CyriRel;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.Controls;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
namespace Braveren.NGStudio.EditorComponents.Import.Source.PinnacleSource
{
	public class PinnacleSourceView: View
	{
		#region Privates
        
		/// <summary>
		/// Created together with the view and returned as UIElement; Initialize also gives it a
		/// back reference to this view.
		/// </summary>
		private PinnacleSourceControl _userControl = new PinnacleSourceControl();

        /// <summary>
        /// Found in Initialize by a recursive search of the root view's model tree, and set to null
        /// in Shutdown.
        /// </summary>
        private VideoDeviceModel _videoModel = null;

        /// <summary>
        /// Read from the device in SetupControls and set to null when the device deactivates. The
        /// handlers that write into these settings are attached only by SetupControls, after the
        /// settings have been read.
        /// </summary>
        private VideoSettings _videoSettings;

        private AudioSettings _audioSettings;

        /// <summary>
        /// Crop margin applied to all four edges when the crop box is checked; unchecking the box
        /// sets all four edges back to 0.
        /// </summary>
        private int defaultCropSize = 16;
        #endregion Privates


        #region Constants
		public const string ViewId = "PinnacleSourceView";		
		#endregion Constants

        #region Properties
        #region IView Members
		
        /// <summary>
        /// Gets a unique string identifier for this view
        /// </summary>
        public override string ViewName
        {
            get { return PinnacleSourceView.ViewId; }
        }
		/// <summary>
        /// Gets the user controls Framework Element for this view.
        /// </summary>
        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }
        #endregion IView Members
        #endregion Properties

        #region Methods
        #region IView Members
		
        /// <summary>
        /// Allows the view to override IView.Initialize()
        /// </summary>
        /// <param name="info">Provides initialization information about this view</param>
		public override void Initialize(MVCInfo info)
		{
			base.Initialize(info);

            // The result is used without a check, so a VideoDeviceModel must exist somewhere in
            // the root view's model tree.
            _videoModel = FindRootView().Model.FindModel(typeof(VideoDeviceModel), true) as VideoDeviceModel;
            _videoModel.Activated += VideoDeviceActivated;
            _videoModel.Deactivating += VideoDeviceDeactivating;

            _userControl.DataContext = Model;

            _userControl.AspectRatioControl.SelectedItemChanged += OnAspectRatioSelectionChanged;
            _userControl.IsVisibleChanged += OnVisibleChanged;
            _userControl.VideoStandardControl.SelectedIndexChanged += OnVideoStandardChanged;
            _userControl.QualityControl.SelectedItemChanged += OnQualityChanged;
            _userControl.PinnacleSourceView = this;
		}
        
        /// <summary>
        /// Shutdown requested allow this view to shutdown
        /// </summary>
        public override void Shutdown()
        {
            _videoModel.Activated -= VideoDeviceActivated;
            _videoModel.Deactivating -= VideoDeviceDeactivating;
            _videoModel = null;

            _userControl.AspectRatioControl.SelectedItemChanged -= OnAspectRatioSelectionChanged;
            _userControl.IsVisibleChanged -= OnVisibleChanged;
            _userControl.VideoStandardControl.SelectedIndexChanged -= OnVideoStandardChanged;
            
            base.Shutdown();
        }

        /// <summary>
        /// Runs when the video model activates a device. A null device leaves every control
        /// unchanged.
        /// </summary>
        private void VideoDeviceActivated(object sender, EventArgs e)
        {
            if (_videoModel.Device == null)
            {
                return;
            }

            // Subscribed here and removed in VideoDeviceDeactivating, so device-side aspect ratio
            // changes are mirrored into the selector only while that device is active.
            _videoModel.Device.AspectRatioChanged += OnAspectRatioChanged;

            _userControl.AspectRatioControl.SelectedItem = _videoModel.Device.AspectRatio;
            _userControl.VideoStandardControl.SelectedItem = _videoModel.Device.VideoStandard;
            // Webcams hide the video standard and aspect ratio selectors and show the quality
            // selector; the quality visibility is refined again below.
            _userControl.VideoStandardControl.Visibility = _videoModel.Device is WebcamDevice ? Visibility.Collapsed : Visibility.Visible;
            _userControl.AspectRatioControl.Visibility = _videoModel.Device is WebcamDevice ? Visibility.Collapsed : Visibility.Visible;
            _userControl.QualityControl.Visibility = _videoModel.Device is WebcamDevice ? Visibility.Visible : Visibility.Collapsed;

            // Runs after the standard has been selected, so an unsupported SECAM selection is
            // switched to PAL.
            UpdatePALSECAM();
            WebcamDevice device = _videoModel.Device as WebcamDevice;
            if (device != null)
            {
                // A webcam without a quality switch hides the selector that was made visible
                // above.
                if (device.UseQualitySwitch)
                {
                    _userControl.QualityControl.Visibility = Visibility.Visible;
                    _userControl.QualityControl.SelectedItem = device.Quality;
                }
                else
                {
                    _userControl.QualityControl.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                _userControl.QualityControl.Visibility = Visibility.Collapsed;
            }
            FindRootView().FindView("PresetsView", true);
		}
        
        /// <summary>
        /// The settings references are dropped here, so SetupControls has to read them again for
        /// the next device.
        /// </summary>
        private void VideoDeviceDeactivating(object sender, EventArgs e)
        {
            if (_videoModel.Device != null)
            {
                _videoModel.Device.AspectRatioChanged -= OnAspectRatioChanged;
            }
            _videoSettings = null;
            _audioSettings = null;
		}
        
        private void OnAspectRatioChanged(object sender, EventArgs e)
        {
            if (_videoModel.Device == null)
            {
                return;
            }

            AspectRatio aspectRatio = _videoModel.Device.AspectRatio;
            _userControl.AspectRatioControl.SelectedItem = aspectRatio;
        }

        private void OnAspectRatioSelectionChanged(object sender, EventArgs e)
        {
            if (_videoModel.Device == null)
            {
                return;
            }

            // A selection that is not an AspectRatio makes aspr null, and null is passed on.
            AspectRatio aspr = _userControl.AspectRatioControl.SelectedItem as AspectRatio;
            _videoModel.Device.AspectRatio = aspr;
        }

        /// <summary>
        /// Slider values arrive as double and are truncated by the int cast; for example, 12.7 is
        /// stored as 12. The same holds for each slider handler below.
        /// </summary>
        private void OnBrightnessChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {            
            _videoSettings.Brightness.Value = (int)e.NewValue;
        }

        private void OnContrastChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _videoSettings.Contrast.Value = (int)e.NewValue;
        }

        private void OnHueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _videoSettings.Hue.Value = (int)e.NewValue;
        }

        private void OnSaturationChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _videoSettings.ColorSaturation.Value = (int)e.NewValue;
        }

        private void OnSharpnessChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _videoSettings.Sharpness.Value = (int)e.NewValue;
        }

        private void OnAudioChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _audioSettings.Volume.Value = (int)e.NewValue;
        }

        private void OnBalanceChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _audioSettings.Balance.Value = (int)e.NewValue;
        }
        
        private void OnVideoStandardChanged(object sender, EventArgs e)
        {
            if (_videoModel != null && _videoModel.Device != null)
            {
                // The selection is unboxed as a nullable, so a missing or non-VideoStandard
                // selection gives null and is ignored.
                VideoStandard? videoStandard = _userControl.VideoStandardControl.SelectedItem as VideoStandard?;
                if (videoStandard != null && _videoModel.Device.VideoStandard != videoStandard)
                {
                    // A different standard is applied by stopping the device, setting the standard
                    // and restarting preview, in that order.
                    _videoModel.Device.Stop();
                    _videoModel.Device.VideoStandard = (VideoStandard)videoStandard;
                    _videoModel.Device.StartPreview();
                }
            }
        }

        private void _cropCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            _videoSettings.CropTop.Value = 0;
            _videoSettings.CropBottom.Value = 0;
            _videoSettings.CropLeft.Value = 0;
            _videoSettings.CropRight.Value = 0;
        }

        /// <summary>
        /// Each edge is set to defaultCropSize, which is 16.
        /// </summary>
        private void _cropCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            _videoSettings.CropTop.Value = defaultCropSize;
            _videoSettings.CropBottom.Value = defaultCropSize;
            _videoSettings.CropLeft.Value = defaultCropSize;
            _videoSettings.CropRight.Value = defaultCropSize;
        }
        /// <summary>
        /// This runs on both showing and hiding; SetupControls fills the sliders only when the
        /// control is visible.
        /// </summary>
        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SetupControls();
        }

        /// <summary>
        /// Only a changed quality on a webcam stops the device, applies the quality and restarts
        /// preview. The same value, a non-Quality selection or a non-webcam device changes nothing.
        /// </summary>
        private void OnQualityChanged(object sender, EventArgs e)
        {
            if (_videoModel != null)
            {
                WebcamDevice device = _videoModel.Device as WebcamDevice;
                if (device != null)
                {
                    CyriRel.Quality quality = _userControl.QualityControl.SelectedItem as CyriRel.Quality;
                    if (quality != null && device.Quality != quality)
                    {
                        device.Stop();
                        device.Quality = quality;
                        FindRootView().FindView("PresetsView", true);
                        device.StartPreview();
                    }
                }
            }
        }

        /// <summary>
        /// Reloads every setting control from the current device and sets the enabled state. A null
        /// device returns without changing anything.
        /// </summary>
        private void SetupControls()
        {
            if (_videoModel.Device == null)
            {
                return;
            }
            // Both are re-read from the device on every call, so they follow whichever device the
            // video model holds at that moment.
            _videoSettings = _videoModel.Device.VideoSettings;
            _audioSettings = _videoModel.Device.AudioSettings;

            if (_videoSettings != null && _userControl.IsVisible == true)
            {
                EnableSettings();
                // Handlers are detached while the sliders and the crop box are filled, so these
                // programmatic changes are not written back to the device. They are reattached
                // afterwards.
                DisconnectHandlers();
                SetupSlider(_userControl._brightness, _videoSettings.Brightness);
                SetupSlider(_userControl._contrast, _videoSettings.Contrast);
                SetupSlider(_userControl._hue, _videoSettings.Hue);
                SetupSlider(_userControl._saturation, _videoSettings.ColorSaturation);
                SetupSlider(_userControl._sharpness, _videoSettings.Sharpness);
                // The crop box reflects only the top edge: any non-zero top crop checks it.
                // Because the handlers are detached, checking it here does not overwrite the
                // existing crop values with 16.
                if (_videoSettings.CropTop.Value==0)
                {
                    _userControl._cropCheckbox.IsChecked = false;
                }
                else
                {
                    _userControl._cropCheckbox.IsChecked = true;
                }
                ConnectHandlers();
            }
            if (_audioSettings != null && _userControl.IsVisible == true)
            {
                // Unsupported volume hides both volume and balance. Balance alone is hidden when
                // the audio is mono or when balance itself is unsupported.
                if (_audioSettings.Volume.NotSupported == true)
                {
                    _userControl.HideVolumeControl();
                    _userControl.HideBalanceControl();
                }
                else
                {
                    // Disconnect runs again because the video branch already attached each handler
                    // once. Event += adds duplicates, so without this every handler would be
                    // attached twice when both video and audio settings exist.
                    DisconnectHandlers();
                    SetupSlider(_userControl._volume, _audioSettings.Volume);
                    _userControl.ShowVolumeControl();
                    if (_audioSettings.IsMono == true || _audioSettings.Balance.NotSupported == true)
                    {
                        _userControl.HideBalanceControl();
                    }
                    else
                    {
                        SetupSlider(_userControl._balance, _audioSettings.Balance);
                        _userControl.ShowBalanceControl();
                    }
                    ConnectHandlers();
                }
            }

            // Capture state is checked even when the control is hidden or the settings are
            // missing.
            if (_videoModel.Device.IsCapturing == true)
            {
                DisableSettings();
                _userControl.AspectRatioControl.IsEnabled = false;
                _userControl.VideoStandardControl.IsEnabled = false;
                _userControl.QualityControl.IsEnabled = false;
            }
            else
            {
                // The sliders are not re-enabled here; only EnableSettings in the visible video
                // branch above does that.
                _userControl.AspectRatioControl.IsEnabled = true;
                _userControl.VideoStandardControl.IsEnabled = true;
                _userControl.QualityControl.IsEnabled = true;
            }
        }

        /// <summary>
        /// Each call adds one more subscription per event, so it must be preceded by
        /// DisconnectHandlers to keep a single subscription.
        /// </summary>
        private void ConnectHandlers()
        {
            _userControl._brightness.slider.ValueChanged += OnBrightnessChanged;
            _userControl._contrast.slider.ValueChanged += OnContrastChanged;
            _userControl._hue.slider.ValueChanged += OnHueChanged;
            _userControl._saturation.slider.ValueChanged += OnSaturationChanged;
            _userControl._sharpness.slider.ValueChanged += OnSharpnessChanged;
            _userControl._volume.ValueChanged += OnAudioChanged;
            _userControl._balance.ValueChanged += OnBalanceChanged;
            _userControl._cropCheckbox.Checked += _cropCheckbox_Checked;
            _userControl._cropCheckbox.Unchecked += _cropCheckbox_Unchecked;
        }
        private void DisconnectHandlers()
        {
            _userControl._brightness.slider.ValueChanged -= OnBrightnessChanged;
            _userControl._contrast.slider.ValueChanged -= OnContrastChanged;
            _userControl._hue.slider.ValueChanged -= OnHueChanged;
            _userControl._saturation.slider.ValueChanged -= OnSaturationChanged;
            _userControl._sharpness.slider.ValueChanged -= OnSharpnessChanged;
            _userControl._volume.ValueChanged -= OnAudioChanged;
            _userControl._balance.ValueChanged -= OnBalanceChanged;
            _userControl._cropCheckbox.Checked -= _cropCheckbox_Checked;
            _userControl._cropCheckbox.Unchecked -= _cropCheckbox_Unchecked;
        }

        /// <summary>
        /// This overload hands the setup to the slider model. The plain Slider overload below
        /// copies the range, steps and value itself.
        /// </summary>
        private static void SetupSlider(PinnacleSourceVerticalSliderModel smodel, DeviceParameter parameter)
        {            
            smodel.InitSlider(parameter);   
        }

        private static void SetupSlider(Slider slider, DeviceParameter parameter)
        {
            // An unsupported parameter only disables the slider and keeps its previous range and
            // value.
            if (parameter.NotSupported == true)
            {
                slider.IsEnabled = false;
                return;
            }
            
            slider.Minimum = parameter.Min;
            slider.Maximum = parameter.Max;
            slider.SmallChange = parameter.Step;
            // A large change is ten small steps; for example, Step 2 gives LargeChange 20.
            slider.LargeChange = parameter.Step * 10;
            slider.Value = parameter.Value;
        }

        /// <summary>
        /// Shows the slider value truncated to an int in the text box, or disables the box when the
        /// slider is disabled.
        /// </summary>
        private static void InitTextBox(TextBox textbox, Slider slider)
        {
            if (slider.IsEnabled == false)
            {
                textbox.IsEnabled = false;
                return;
            } 

            textbox.Text = ((int)slider.Value).ToString();
        }

        /// <summary>
        /// Volume and balance are enabled and disabled together with the video controls.
        /// </summary>
        private void EnableSettings()
        {
            _userControl._brightness.IsEnabled = true;
            _userControl._contrast.IsEnabled = true;
            _userControl._hue.IsEnabled = true;
            _userControl._saturation.IsEnabled = true;
            _userControl._sharpness.IsEnabled = true;
            _userControl._volume.IsEnabled = true;
            _userControl._balance.IsEnabled = true;
        }
        
        private void DisableSettings()
        {
            _userControl._brightness.IsEnabled = false;
            _userControl._contrast.IsEnabled = false;
            _userControl._hue.IsEnabled = false;
            _userControl._saturation.IsEnabled = false;
            _userControl._sharpness.IsEnabled = false;
            _userControl._volume.IsEnabled = false;
            _userControl._balance.IsEnabled = false;
        }

        /// <summary>
        /// When the device cannot do SECAM and SECAM is selected, the selection falls back to PAL.
        /// The SECAM item's enabled state then follows the device's support.
        /// </summary>
        private void UpdatePALSECAM()
        {
            if (_videoModel.Device == null)
            {
                return;
            }
            bool isSecamSupported = _videoModel.Device.IsSecamSupported;
            // object.Equals compares against the boxed value, so a null or non-VideoStandard
            // selection counts as not SECAM.
            bool isSecamSelected = object.Equals(_userControl.VideoStandardControl.SelectedItem, VideoStandard.SECAM);

            if (!isSecamSupported && isSecamSelected)
            {
                _userControl.VideoStandardControl.SelectedItem = VideoStandard.PAL;
            }

            _userControl.VideoStandardControl.ChangeItemState(VideoStandard.SECAM, isSecamSupported);
        }

        /// <summary>
        /// Acts only while the device is not capturing. It restores the device defaults, then
        /// SetupControls reloads the controls from those defaults.
        /// </summary>
        public void ResetSettings()
        {
            if (_videoModel != null && _videoModel.Device != null && _videoModel.Device.IsCapturing==false)
            {
                if (_videoSettings != null)
                {
                    _videoSettings.SetDefault();
                }
                if (_audioSettings != null)
                {
                    _audioSettings.SetDefault();
                }

                SetupControls();

                //set default aspect ratio
                if (_userControl.AspectRatioControl.IsVisible)
                {
                    _userControl.AspectRatioControl.SelectedItem = CyriRel.AspectRatio.Normal;
                }
            }
        }

        #endregion IView Members

        #endregion Methods


    }
}
