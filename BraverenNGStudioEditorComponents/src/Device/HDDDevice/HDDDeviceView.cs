/*
 * Connects an HDDDeviceModel to an HDDDeviceControl. The control is created in the constructor,
 * and Initialize binds the model as its DataContext. Initialize also registers the control's
 * volume control with the import model's volume manager and forwards the model's Activated,
 * Deactivated and Refreshed events to the control. Shutdown reverses these steps and drops the
 * references.
 */
namespace Braveren.NGStudio.EditorComponents.Import.Device.HDDDevice
{
    using System;
    using System.Windows;

    using Braveren.NGStudio.EditorComponents.Import.VolumeManagement;
    using Braveren.AppFramework.WPF;
    using Braveren.AppFramework;

    public class HDDDeviceView : DeviceView
    {
        public const string ViewId = "HDDDeviceView";

        private HDDDeviceControl _userControl;
        private HDDDeviceModel _model;

        public HDDDeviceView()
        {
            _userControl = new HDDDeviceControl();
        }

        public override string ViewName
        {
            get { return ViewId; }
        }

        /// <summary>
        /// Caches the model as HDDDeviceModel; Initialize uses that cached value, so the model has
        /// to be set first.
        /// </summary>
        public override IModel Model
        {
            set
            {
                base.Model = value;
                _model = Model as HDDDeviceModel;
            }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        public override void Initialize(Braveren.AppFramework.WPF.MVCInfo info)
        {
            base.Initialize(info);

            IImportModel importModel = PublicInterface.Get<IImportModel>();
            importModel.VolumeManager.RegisterVolumeControl(this._userControl._volumeControl as IVolumeControl);

            _model.Activated += OnModelActivated;
            _model.Deactivated += OnModelDeactivated;
            _model.Refreshed += OnModelRefreshed;

            // Setting the DataContext runs the control's DataContext-changed handler, which hands
            // SourceModel to the child controls.
            _userControl.DataContext = Model;

            this._userControl._treeControl.MoreButtonVisibility = Visibility.Collapsed;
        }

        public override void Shutdown()
        {
            IImportModel importModel = PublicInterface.Get<IImportModel>();
            importModel.VolumeManager.UnregisterVolumeControl(_userControl._volumeControl as IVolumeControl);

            _model.Activated -= OnModelActivated;
            _model.Deactivated -= OnModelDeactivated;
            _model.Refreshed -= OnModelRefreshed;

            // The control fields are nulled only after the base shutdown has run.
            base.Shutdown();
            if(_userControl != null)
            {
                _userControl.DataContext = null;
                _userControl._browserControl = null;
                _userControl._treeControl = null;
                _userControl.Peview_PART = null;
            }
            _userControl = null;
        }

        private void OnModelActivated(object sender, EventArgs e)
        {
            _userControl.Activate();
        }

        private void OnModelDeactivated(object sender, EventArgs e)
        {
            _userControl.Deactivate();
        }

        private void OnModelRefreshed(object sender, EventArgs e)
        {
            _userControl.Refresh();
        }
    }
}
