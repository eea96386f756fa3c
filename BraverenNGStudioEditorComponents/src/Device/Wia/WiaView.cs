/*
 * MVC view that hosts a WiaControl. The Model setter caches the WiaModel cast. Initialize
 * registers the volume control, subscribes to three model events that forward to control methods,
 * and binds the control. Shutdown undoes these steps and then drops the control's parts. Model
 * must be set before Initialize, which uses the cached model.
 */
using System;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Controls;
using Braveren.NGStudio.EditorComponents.Import.Device.BaseControls;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.VolumeManagement;
using Braveren.PinnacleServices;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Wia
{
    public class WiaView : DeviceView
    {
        #region members
        public const string ViewId = "WiaView";

        private WiaControl _userControl;

        /// <summary>
        /// Null if the assigned model is not a WiaModel; Initialize would then fail on the event
        /// subscriptions.
        /// </summary>
        private WiaModel _model = null;
        #endregion

        #region constructor
        public WiaView()
        {
            _userControl = new WiaControl();
        }
        #endregion

        #region properties
        public override string ViewName
        {
            get { return ViewId; }
        }

        /// <summary>
        /// Only the setter is overridden; reads go to the base property.
        /// </summary>
        public override IModel Model
        {
            set
            {
                base.Model = value;
                _model = Model as WiaModel;
            }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }
        #endregion

        #region methods
        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

            IImportModel importModel = PublicInterface.Get<IImportModel>();
            importModel.VolumeManager.RegisterVolumeControl(_userControl._volumeControl);

            _model.DeviceStateChanged += OnModelDeviceStateChanged;
            _model.Deactivated += OnModelDeactivated;
            _model.Refreshed += OnModelRefreshed;
            // Setting DataContext triggers the control's handler, which passes SourceModel to the
            // child controls.
            _userControl.DataContext = Model;

            _userControl._treeControl.MoreButtonVisibility = Visibility.Collapsed;
        }

        public override void Shutdown()
        {
            IImportModel importModel = PublicInterface.Get<IImportModel>();
            importModel.VolumeManager.UnregisterVolumeControl(_userControl._volumeControl);

            _model.DeviceStateChanged -= OnModelDeviceStateChanged;
            _model.Deactivated -= OnModelDeactivated;
            _model.Refreshed -= OnModelRefreshed;

            // Runs after the model events are detached, so no handler can reach the control while
            // it is torn down.
            base.Shutdown();

            // Nulls the named parts, so the control is unusable afterwards.
            if (_userControl != null)
            {
                _userControl.DataContext = null;
                _userControl._browserControl = null;
                _userControl.Peview_PART = null;
                _userControl._treeControl = null;
            }

            _userControl = null;
        }

        private void OnModelDeactivated(object sender, EventArgs e)
        {
            _userControl.Deactivate();
        }

        /// <summary>
        /// An empty state makes the control switch to its ready layout.
        /// </summary>
        private void OnModelDeviceStateChanged(object sender, DeviceStateEventArgs args)
        {
            _userControl.ModelStateUpdate(args.DeviceState);
        }

        private void OnModelRefreshed(object sender, EventArgs e)
        {
            _userControl.Refresh();
        }
        #endregion
    }
}
