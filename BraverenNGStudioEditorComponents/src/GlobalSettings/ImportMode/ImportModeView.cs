/*
 * Builds the import-mode settings panel, which has a presets switcher listing capture formats and
 * a scene-detection ON/OFF switcher, each with a popup that hosts another view's UI. Initialize
 * wires the panel to the root ImportView, the presets and scene-detection views, the video device
 * model, the task manager and the control panel adapter singleton, so those must already exist
 * when it runs. Each time the video model activates, the presets list is rebuilt from the device's
 * standard capture profile. The selected preset index is kept in step with the adapter's
 * CaptureFormatIndex in both directions. Both switchers are disabled while a capture task runs.
 */
using System;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice;
using Braveren.NGStudio.EditorComponents.Import.CaptureManagement;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.ElromexTools;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api.CyriRel;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.Scenedetection;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode
{

    public class ImportModeView : View
    {
        public const string ViewId = "ImportModeView";

        /// <summary>
        /// Preset item labels; the device profile's Name is compared against dvFormat and
        /// mpeg_4Format to decide which pair of formats is listed.
        /// </summary>
        public const string aviFormat = "AVI";
        public const string dvFormat = "DV";
        public const string mpegFormat = "MPEG";
        public const string mpeg2Format = "MPEG2";
        public const string mpeg_4Format = "MPEG-4";
        public const string mp4Format = "MP4";

        internal ImportModeControl _userControl;


        public ImportModeView()
        {
            _userControl = new ImportModeControl();
            // Subscribed in the constructor, before Initialize, so every SelectedIndexChanged the
            // control raises is written to the adapter's CaptureFormatIndex.
            _userControl.PresetsItemControl.SelectedIndexChanged += new EventHandler(PresetsItemControl_SelectedIndexChanged);
        }

        public override string ViewName
        {
            get { return ViewId; }
        }

        public override System.Windows.FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            
            _userControl.DataContext = Model;
            // The root view is cast to ImportView and used without a null check, so Initialize
            // requires the root to be an ImportView.
            ImportView importView = FindRootView() as ImportView;
            _userControl.JohanssonUIMode = importView.JohanssonUIMode;

            IView presetsView = FindView("PresetsView", false);

            _userControl.PresetsItemControl.PopupContent = presetsView.UIElement;

            // The switcher starts ON for any adapter method other than None.
            if (ImportControlPanelAdapter.Instance.SceneDetectMethod == SceneDetectMethod.None)
                _userControl.ScenedetectionItemControl.SelectedItem = CyriRel.Switcher.OFF;
            else
                _userControl.ScenedetectionItemControl.SelectedItem = CyriRel.Switcher.ON;

            ScenedetectionView scenedetectionView = FindView(ScenedetectionView.ViewId, false) as ScenedetectionView;
            _userControl.ScenedetectionItemControl.PopupContent = scenedetectionView.UIElement;
            // The scene-detection view handles the switcher itself, enabling or disabling its
            // control and writing the method to the adapter.
            _userControl.ScenedetectionItemControl.SelectedItemChanged += scenedetectionView.OnSceneDetectionSwitcherChanged;
            
            // Activated is removed again in OnVideoModelShuttingDown, StateChanged in
            // OnImportModelShuttingDown, and the adapter handler in Shutdown.
            VideoDeviceModel videoModel = FindRootView().Model.FindModel(typeof(VideoDeviceModel), true) as VideoDeviceModel;
            videoModel.Activated += OnVideoModelActivated;
            videoModel.ShuttingDown += OnVideoModelShuttingDown;

            ImportModel model = importView.Model as ImportModel;
            model.TaskManager.StateChanged += OnTaskManagerStateChanged;
            model.ShuttingDown += OnImportModelShuttingDown;

            ImportControlPanelAdapter.Instance.PropertyChanged += OnControlPanelPropertyChanged;

            IView fileNameView = importView.FindView("NameSettingsView", true);
            _userControl.FileNameView = fileNameView.UIElement;
        }

        public override void Shutdown()
        {
            // The adapter is a singleton that exists apart from this view, so its handler is
            // detached here; the check covers the case where no instance exists at shutdown.
            if (ImportControlPanelAdapter.Instance != null)
                ImportControlPanelAdapter.Instance.PropertyChanged -= OnControlPanelPropertyChanged;

            base.Shutdown();
        }

        public void ResetPresets()
        {
            // Index 1 is the second preset in every list OnVideoModelActivated builds: MPEG for a
            // DV or other profile, and MPEG2 for an MPEG-4 profile.
            _userControl.PresetsItemControl.SelectedIndex = 1;
        }

        public void ResetScenedetection()
        {
            _userControl.ScenedetectionItemControl.SelectedItem = ImportControlPanelAdapter.Instance.SceneDetectMethod == SceneDetectMethod.None ? CyriRel.Switcher.OFF : CyriRel.Switcher.ON;
        }

        private void OnTaskManagerStateChanged(object sender, EventArgs e)
        {
            ImportModel importModel = Model.FindRootModel() as ImportModel;
            // Presets and scene detection are locked only while a capture task is running;
            // other task modes leave them as they are.
            if (importModel.TaskManager.Mode == TaskMode.Capture)
            {
                // The updates are queued to the control's dispatcher so they run on its UI thread,
                // and IsRunning is read when the queued action runs, not when the event fires.
                _userControl.Dispatcher.BeginInvoke((Action)(() =>
                {
                    _userControl.PresetsItemControl.IsEnabled = !importModel.TaskManager.IsRunning;
                    _userControl.ScenedetectionItemControl.IsEnabled = !importModel.TaskManager.IsRunning;
                }));
            }
        }

        private void OnVideoModelShuttingDown(object sender, ModelShuttingDownEventArgs e)
        {
            VideoDeviceModel videoModel = FindRootView().Model.FindModel(typeof(VideoDeviceModel), true) as VideoDeviceModel;
            videoModel.Activated -= OnVideoModelActivated;
        }

        private void OnImportModelShuttingDown(object sender, ModelShuttingDownEventArgs e)
        {
            ImportModel model = sender as ImportModel;
            if (model != null)
            {
                if (model.TaskManager != null)
                {
                    model.TaskManager.StateChanged -= OnTaskManagerStateChanged;
                }
            }
        }

        private void OnVideoModelActivated(object sender, EventArgs e)
        {
            VideoDeviceModel videoModel = FindRootView().Model.FindModel(typeof(VideoDeviceModel), true) as VideoDeviceModel;

            // The adapter's index is read before the items are cleared so the rebuilt list can
            // reselect the same position; every branch adds exactly two formats before Custom, so
            // index 2 always lands on Custom.
            int index = ImportControlPanelAdapter.Instance.CaptureFormatIndex;
            _userControl.PresetsItemControl.Items.Clear();

            VideoStandard standard = videoModel.Device.VideoStandard;
            // Only the Standard format group's profile for the device's current video standard
            // decides the list; a null profile falls through to the AVI branch.
            CaptureProfile profile = videoModel.Device.Profiles.GetProfile(standard, (int)CaptureFormatGroup.Standard);

            if (profile != null && profile.Name == dvFormat)
            {
                _userControl.PresetsItemControl.Items.Add(dvFormat);
                _userControl.PresetsItemControl.Items.Add(mpegFormat);
            }
            else if (profile != null && profile.Name == mpeg_4Format)
            {
                _userControl.PresetsItemControl.Items.Add(mp4Format);
                _userControl.PresetsItemControl.Items.Add(mpeg2Format);
            }
            else
            {
                _userControl.PresetsItemControl.Items.Add(aviFormat);
                // AVI stays in the list even without a profile, but its item state is off when the
                // profile is null.
                _userControl.PresetsItemControl.ChangeItemState(aviFormat, profile != null);
                _userControl.PresetsItemControl.Items.Add(mpegFormat);
            }

            _userControl.PresetsItemControl.Items.Add(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.CaptureManagement.CaptureFormatGroup.Custom"));
            _userControl.PresetsItemControl.SelectedIndex = index;
        }

        private void OnControlPanelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == CapturePropertyName.CaptureFormat)
            {
                // The comparison skips a redundant update when the adapter already holds this
                // control's index, which is the case after PresetsItemControl_SelectedIndexChanged
                // writes it.
                if (_userControl.PresetsItemControl.SelectedIndex != ImportControlPanelAdapter.Instance.CaptureFormatIndex)
                {
                    // The adapter is read again inside the queued action, so the latest index is
                    // applied even if it changed after the event fired.
                    _userControl.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        _userControl.PresetsItemControl.SelectedIndex = ImportControlPanelAdapter.Instance.CaptureFormatIndex;
                    }));
                }
            }
        }

        private void PresetsItemControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The list position itself is stored as the format index; with the lists built above,
            // 0 and 1 are formats and 2 is Custom.
            ImportControlPanelAdapter.Instance.CaptureFormatIndex = _userControl.PresetsItemControl.SelectedIndex;
        }
    }

}
