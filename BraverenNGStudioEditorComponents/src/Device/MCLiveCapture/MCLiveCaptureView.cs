/*
 * WPF view for the MultiCam Capture source: it hosts an MCLiveCaptureControl, binds it to the
 * model and forwards the model's activate and deactivate events to the control. Initialize and
 * Shutdown must be paired, since they register and unregister the control's volume panel with the
 * import model's volume manager and add and remove the event handlers.
 */
using System.Windows;
using System.Windows.Threading;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.VolumeManagement;

namespace Braveren.NGStudio.EditorComponents.Import.Device.MCLiveCapture
{
    public class MCLiveCaptureView : DeviceView
    {
        public const string ViewId = "MCLiveCaptureView";
        private MCLiveCaptureModel _model;
        private MCLiveCaptureControl _viewControl;

        public MCLiveCaptureView()
        {
            _viewControl = new MCLiveCaptureControl();
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        private Dispatcher _dispatcher
        {
            get;
            set;
        }

        #region interface and members

        public override string ViewName
        {
            get { return ViewId; }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;
                // Model must be set before Initialize, which uses _model; a model of another type
                // leaves _model null.
                _model = Model as MCLiveCaptureModel;
            }
        }

        public override FrameworkElement UIElement
        {
            get { return _viewControl; }
        }

        #endregion

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            PublicInterface.Get<IImportModel>().VolumeManager.RegisterVolumeControl(_viewControl._volumeControl);
            _model.Activated += OnModelActivated;
            _model.Deactivated += OnModelDeactivated;
            _viewControl.DataContext = Model;
            // Hides the tree control's more button for this source.
            _viewControl._treeControl.MoreButtonVisibility = System.Windows.Visibility.Collapsed;
        }

        public override void Shutdown()
        {
            PublicInterface.Get<IImportModel>().VolumeManager.UnregisterVolumeControl(_viewControl._volumeControl);
            _model.Activated -= OnModelActivated;
            _model.Deactivated -= OnModelDeactivated;
            // The control's PrepareShutdown runs after base.Shutdown, and the control is then
            // dropped, so no view member may use it after Shutdown.
            base.Shutdown();
            if (_viewControl != null)
                _viewControl.PrepareShutdown();
            _viewControl = null;
        }

        protected void OnModelDeactivated(object sender, System.EventArgs e)
        {
            _viewControl.Deactivate();
        }

        protected void OnModelActivated(object sender, System.EventArgs e)
        {
            _viewControl.Activate();
        }
    }
}
