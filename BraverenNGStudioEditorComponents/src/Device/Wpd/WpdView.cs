/*
 * Wraps a WpdControl as the device view named by ViewId and caches the assigned model as a
 * WpdModel. Initialize registers the control's volume control and forwards the model's state,
 * deactivation and refresh events to the control, so Model must be set before Initialize is
 * called. Shutdown undoes those steps and then drops its references to the control and its parts.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Device.Wia;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Wpd
{
    public class WpdView : DeviceView
    {
        public const string ViewId = "ImageView";
        WpdControl _userControl;
        WpdModel _model;

        public WpdView()
        {
            _userControl = new WpdControl();
        }

        public override string ViewName
        {
            get { return ViewId; }
        }
        /// <summary>
        /// Get and set the model.
        /// </summary>
        public override IModel Model
        {
            set
            {
                base.Model = value;
                // Null when the model is not a WpdModel; Initialize and Shutdown subscribe and
                // unsubscribe through this field, so they need a WpdModel.
                _model = Model as WpdModel;
            }
        }

        public override System.Windows.FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            PublicInterface.Get<IImportModel>().VolumeManager.RegisterVolumeControl(_userControl._volumeControl);
            _model.DeviceStateChanged += OnModelDeviceStateChanged;
            _model.Deactivated += OnModelDeactivated;
            _model.Refreshed += OnModelRefreshed;
            _userControl.DataContext = Model;
            _userControl._treeControl.MoreButtonVisibility = System.Windows.Visibility.Collapsed;
        }

        public override void Shutdown()
        {
            PublicInterface.Get<IImportModel>().VolumeManager.UnregisterVolumeControl(_userControl._volumeControl);
            _model.DeviceStateChanged -= OnModelDeviceStateChanged;
            _model.Deactivated -= OnModelDeactivated;
            _model.Refreshed -= OnModelRefreshed;
            // The base shutdown runs while the control's data context and child references are
            // still set; they are cleared only afterwards.
            base.Shutdown();

            if (_userControl != null)
            {
                _userControl.DataContext = null;
                _userControl._browserControl = null;
                _userControl.Peview_PART = null;
                _userControl._treeControl = null;
            }

            _userControl = null;
        }

        private void OnModelDeactivated(object sender, System.EventArgs e)
        {
            _userControl.Deactivate();
        }

        private void OnModelDeviceStateChanged(object sender, DeviceStateEventArgs args)
        {
            // The state string decides what the control shows: an empty state shows the browser,
            // and anything else becomes status text.
            _userControl.ModelStateUpdate(args.DeviceState);
        }

        private void OnModelRefreshed(object sender, System.EventArgs e)
        {
            _userControl.Refresh();
        }
    }
}
