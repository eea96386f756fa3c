/*
 * Drives the scene-detection popup and keeps three copies of its settings in step: the control's
 * buttons and interval, the adapter singleton's method and interval, and the video device's
 * SceneDetectionSettings. When the video model activates, the device's supported methods decide
 * which rows the control shows and a default method is chosen. Whenever the control becomes
 * visible it is reloaded from the device. The ON/OFF switcher in ImportModeView calls
 * OnSceneDetectionSwitcherChanged, and the control calls SetSettingsToDevice and ResetSettings
 * back through the property that Initialize sets.
 */
using System;
using System.Windows;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.CaptureManagement;
using Braveren.NGStudio.EditorComponents.Import.Controls;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode;
using Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice;
using Braveren.NGStudio.Api.CyriRel;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.Scenedetection
{
    public class ScenedetectionView : View
    {
        public const string ViewId = "ScenedetectionView";

        private ScenedetectionControl _userControl = new ScenedetectionControl();

        /// <summary>
        /// Method restored when scene detection is switched back on; it is taken from the control
        /// when switching off and from the device's settings on activation.
        /// </summary>
        private SceneDetectMethod _defaultMethod = SceneDetectMethod.Manual;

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

            VideoDeviceModel videoModel = Model.FindRootModel().FindModel(typeof(VideoDeviceModel), true) as VideoDeviceModel;
            videoModel.Activated += OnVideoModelActivated;
            videoModel.Deactivated += OnVideoModelDeactivated;
            _userControl.IsVisibleChanged += OnIsVisibleChanged;
            _userControl.ScenedetectionView = this;
        }

        public override void Shutdown()
        {
            VideoDeviceModel videoModel = Model.FindRootModel().FindModel(typeof(VideoDeviceModel), true) as VideoDeviceModel;
            if (videoModel != null)
            {
                videoModel.Activated -= OnVideoModelActivated;
                videoModel.Deactivated -= OnVideoModelDeactivated;
            }
            _userControl.IsVisibleChanged -= OnIsVisibleChanged;
            base.Shutdown();
        }

        public void OnSceneDetectionSwitcherChanged(object sender, EventArgs e)
        {
            BraverenItemControl switcher = sender as BraverenItemControl;
            // Settings are collected before IsEnabled changes, so when switching OFF from an
            // enabled control the method still reflects the checked button rather than None.
            SceneDetectionSettings settings = _userControl.Collect();
            if (switcher.SelectedItem == CyriRel.Switcher.ON)
            {
                _userControl.IsEnabled = true;
                // Switching ON replaces only the collected method with the remembered default,
                // keeps the collected interval and supported rows, and reloads the control from
                // that.
                settings.Method = _defaultMethod;
                _userControl.LoadSettings(settings);
                ImportControlPanelAdapter.Instance.SceneDetectMethod = _defaultMethod;
            }
            else
            {
                // A None result means the control was already disabled, so the earlier default is
                // kept.
                if (settings.Method != SceneDetectMethod.None)
                    _defaultMethod = settings.Method;

                ImportControlPanelAdapter.Instance.SceneDetectMethod = SceneDetectMethod.None;
                _userControl.IsEnabled = false;
            }
        }

        private void OnVideoModelActivated(object sender, EventArgs e)
        {
            VideoDeviceModel videoModel = sender as VideoDeviceModel;

            SceneDetectionSettings sceneDetect = videoModel.Device.SceneDetectionSettings;
            // A device without scene-detection settings leaves the control and the default method
            // unchanged.
            if (sceneDetect != null)
            {
                _userControl.Initialize(sceneDetect);
                _defaultMethod = sceneDetect.GetDefaultSupportedMethod(ImportControlPanelAdapter.Instance.SceneDetectMethod);
                // The device receives the chosen default method and the adapter's stored interval,
                // while the control is enabled only if the adapter's method is not None.
                videoModel.Device.SceneDetectionSettings = new SceneDetectionSettings { Method = _defaultMethod, Interval = ImportControlPanelAdapter.Instance.SceneDetectionInterval };
                _userControl.IsEnabled = ImportControlPanelAdapter.Instance.SceneDetectMethod != SceneDetectMethod.None;
            }
        }

        private void OnVideoModelDeactivated(object sender, EventArgs e)
        {
            _userControl.Reset();
        }
     
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            VideoDeviceModel videoModel = Model.FindRootModel().FindModel(typeof(VideoDeviceModel), true) as VideoDeviceModel;
            // Reloading on each show makes the popup reflect the device's current settings,
            // including changes made while it was hidden.
            if (_userControl.IsVisible)
            {
                SceneDetectionSettings sceneDetect = videoModel.Device.SceneDetectionSettings;
                _userControl.Initialize(sceneDetect);
                _userControl.LoadSettings(sceneDetect);
            }
        }

        public void SetSettingsToDevice()
        {
            VideoDeviceModel videoModel = Model.FindRootModel().FindModel(typeof(VideoDeviceModel), true) as VideoDeviceModel;

            // Collect reports None for a disabled control, so in that case None is written to both
            // the adapter and the device.
            SceneDetectionSettings settings = _userControl.Collect();
            ImportControlPanelAdapter.Instance.SceneDetectMethod = settings.Method;
            ImportControlPanelAdapter.Instance.SceneDetectionInterval = settings.Interval;

            videoModel.Device.SceneDetectionSettings = settings;
        }

        public void ResetSettings()
        {
            VideoDeviceModel videoModel = Model.FindRootModel().FindModel(typeof(VideoDeviceModel), true) as VideoDeviceModel;
            SceneDetectionSettings sceneDetect = videoModel.Device.SceneDetectionSettings;
            if (sceneDetect != null)
            {
                // Chained assignment: the device's default method goes into both the settings
                // object and the adapter.
                ImportControlPanelAdapter.Instance.SceneDetectMethod = sceneDetect.Method = sceneDetect.DefaultMethod;
                sceneDetect.Interval = ImportControlPanelAdapter.Instance.DefaultSceneDetectionInterval;
                videoModel.Device.SceneDetectionSettings = sceneDetect;
                _userControl.IsEnabled = sceneDetect.Method != SceneDetectMethod.None;
                _userControl.LoadSettings(sceneDetect);
            }

            // Finally, the ImportModeView switcher is resynced from the adapter's method, so
            // ON/OFF matches the reset default.
            ImportModeView importModeView = FindRootView().FindView(ImportModeView.ViewId, true) as ImportModeView;
            importModeView.ResetScenedetection();
        }
    }
}
