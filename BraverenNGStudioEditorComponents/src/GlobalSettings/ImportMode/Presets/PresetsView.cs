/*
 * Wraps a PresetsControl as an MVC view. Initialize hands the control its parent ImportModeView
 * and the view's model as DataContext, and subscribes to the root VideoDeviceModel so that every
 * ProfileChanged reloads the control with that model's device and profile. When the device model
 * shuts down, the ProfileChanged subscription is removed.
 */
using System;
using System.Windows;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.Presets
{
    public class PresetsView : View
    {
        public const string ViewId = "PresetsView";
        /// <summary>
        /// Created with the view and returned as its UIElement, so one control instance serves the
        /// view for its whole lifetime.
        /// </summary>
        internal PresetsControl _userControl = new PresetsControl();

        public override string ViewName
        {
            get { return ViewId; }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            // The model is found from the root view and is looked up again on shutdown instead of
            // being kept in a field.
            VideoDeviceModel videoDeviceModel = FindRootView().FindModel(typeof(VideoDeviceModel), true) as VideoDeviceModel;
            videoDeviceModel.ProfileChanged += OnProfileChanged;
            videoDeviceModel.ShuttingDown += OnVideoDeviceModelShuttingDown;

            _userControl.ImportModeView = ParentView as ImportModeView;
            _userControl.DataContext = Model;
        }

        public override void Shutdown()
        {
            base.Shutdown();
        }

        private void OnVideoDeviceModelShuttingDown(object sender, ModelShuttingDownEventArgs e)
        {
            (FindRootView().FindModel(typeof(VideoDeviceModel), true) as VideoDeviceModel).ProfileChanged -= OnProfileChanged;
        }

        public void OnProfileChanged(object sender, EventArgs e)
        {
            VideoDeviceModel deviceModel = sender as VideoDeviceModel;
            // The sender is cast to VideoDeviceModel, and its current device and profile go
            // straight to LoadDevice.
            _userControl.LoadDevice(deviceModel.Device, deviceModel.Profile);
        }

        private void OnPresetsChanged(object sender, EventArgs e)
        {
            UpdateVideoDeviceProfile();
        }

        private void UpdateVideoDeviceProfile()
        {
            var videoDeviceModel = FindRootView().FindModel(typeof(VideoDeviceModel), true) as VideoDeviceModel;
            if (videoDeviceModel != null)
            {
                videoDeviceModel.UpdateProfile();
            }
        }
    }
}
