/*
 * Hosts a file-system device as a WPF control, creating the control up front and wiring it to a
 * FileSystemModel. Initialize registers the control's volume control with the import model's
 * volume manager and relays model activation and deactivation to the control; Shutdown undoes both
 * registrations before releasing the control. Model must be set before Initialize.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.VolumeManagement;
using System;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.Import.Device.FileSystem
{
    public class FileSystemView : DeviceView
    {
        #region public variables
        public const string ViewId = "VolumeView";

        #endregion

        #region private variables
        private FileSystemModel _model;
        private FileSystemControl _viewControl;
        #endregion

        public FileSystemView()
        {
            _viewControl = new FileSystemControl();
        }

        public override string ViewName => ViewId;
        public override IModel Model
        {
            set
            {
                base.Model = value;
                // A value that is not a FileSystemModel leaves _model null, and Initialize and
                // Shutdown both dereference it.
                _model = Model as FileSystemModel;
            }
        }
        public override FrameworkElement UIElement => _viewControl;

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            PublicInterface.Get<IImportModel>().VolumeManager.RegisterVolumeControl(_viewControl._volumeControl);
            _model.Activated += OnModelActivated;
            _model.Deactivated += OnModelDeactivated;
            // The control's bindings resolve against the model.
            _viewControl.DataContext = Model;
            _viewControl._treeControl.MoreButtonVisibility = Visibility.Collapsed;
        }

        public override void Shutdown()
        {
            PublicInterface.Get<IImportModel>().VolumeManager.UnregisterVolumeControl(_viewControl._volumeControl);
            _model.Activated -= OnModelActivated;
            _model.Deactivated -= OnModelDeactivated;
            base.Shutdown();
            _viewControl?.PrepareShutdown();
            // After shutdown, UIElement returns null.
            _viewControl = null;
        }

        private void OnModelDeactivated(object sender, EventArgs e)
        {
            _viewControl.Deactivate();
        }

        private void OnModelActivated(object sender, EventArgs e)
        {
            _viewControl.Activate();
        }
    }
}
