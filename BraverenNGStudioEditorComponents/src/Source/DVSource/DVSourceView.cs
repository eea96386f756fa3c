/*
 * Keeps the DV video standard selector in step with the active video device. Initialize finds the
 * VideoDeviceModel under the root model, hooks its Activated event and the control's visibility
 * and selection events, and gives the control a back-reference for ResetSettings. On activation
 * the device's own standard is stored as the automatic choice and Default is selected. A selection
 * change pushes the chosen standard to the device with a stop and a preview restart, and the
 * selector is disabled while the device captures. Shutdown unhooks the same handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.ElromexTools;


namespace Braveren.NGStudio.EditorComponents.Import.Source.DVSource
{
    public class DVSourceView : View
    {
        public const string ViewId = "DVSourceView";

        public override string ViewName => ViewId;
        public override FrameworkElement UIElement => _userControl;

        private DVSourceControl _userControl = new DVSourceControl();

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

            // If no VideoDeviceModel is found, Activated stays unhooked and OnVideoStandardChanged
            // ignores every selection.
            _videoModel = FindRootView().Model.FindModel(typeof(VideoDeviceModel), true) as VideoDeviceModel;
            if (_videoModel != null)
            {
                _videoModel.Activated += VideoDeviceActivated;
            }

            _userControl.IsVisibleChanged += OnVisibleChanged;

            _userControl.VideoStandardControl.SelectedIndexChanged += OnVideoStandardChanged;

            _userControl.DVSourceView = this;
        }

        public override void Shutdown()
        {
            _videoModel.Activated -= VideoDeviceActivated;
            _videoModel = null;

            _userControl.IsVisibleChanged -= OnVisibleChanged;

            _userControl.VideoStandardControl.SelectedIndexChanged -= OnVideoStandardChanged;

            base.Shutdown();
        }

        private void VideoDeviceActivated(object sender, EventArgs e)
        {
            // Stored so that Default, and later ResetSettings, map back to the standard the device
            // reported when it was activated.
            _autoStandard = _videoModel.Device.VideoStandard;

            _userControl.VideoStandardControl.SelectedItem = VideoStandard.Default;
            _userControl.VideoStandardControl.Visibility = Visibility.Visible;
        }

        private void OnVideoStandardChanged(object sender, EventArgs e)
        {
            if (_videoModel != null && _videoModel.Device != null)
            {
                VideoStandard? videoStandard = _userControl.VideoStandardControl.SelectedItem as VideoStandard?;
                // Default is never sent to the device as is; it becomes the stored automatic
                // standard. Example: the device reported NTSC on activation, then runs PAL, and
                // the user picks Default, so NTSC is applied.
                if (videoStandard == VideoStandard.Default)
                {
                    videoStandard = _autoStandard;
                }
                // The device is stopped and its preview restarted only when the standard really
                // differs, so picking the standard already in use does not interrupt the preview.
                if (videoStandard != null && _videoModel.Device.VideoStandard != videoStandard)
                {
                    _videoModel.Device.Stop();
                    _videoModel.Device.VideoStandard = (VideoStandard)(int)videoStandard;
                    _videoModel.Device.StartPreview();
                }
            }
        }

        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SetupControls();
        }

        private void SetupControls()
        {
            // Checked again on each visibility change, so the selector is locked whenever the
            // control is shown while the device is capturing.
            if (_videoModel.Device != null && _videoModel.Device.IsCapturing)
            {
                _userControl.VideoStandardControl.IsEnabled = false;
            }
            else
            {
                _userControl.VideoStandardControl.IsEnabled = true;
            }
        }

        public void ResetSettings()
        {
            // Skipped while capturing, the same condition under which SetupControls disables the
            // selector.
            if (_videoModel != null && _videoModel.Device != null && !_videoModel.Device.IsCapturing)
            {
                _userControl.VideoStandardControl.SelectedItem = _autoStandard;
            }
        }

        private VideoDeviceModel _videoModel;
        private VideoStandard _autoStandard;
    }
}
