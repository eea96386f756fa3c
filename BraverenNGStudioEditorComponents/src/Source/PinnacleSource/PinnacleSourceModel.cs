/*
 * Exposes the current-device changer's device as Device, for a Pinnacle source view to bind
 * against. Initialize finds the root ImportModel and then subscribes to the changer's
 * end-of-change event. Each such event caches the root model's current device model and raises
 * PropertyChanged for Device. Shutdown removes the subscription, so Initialize and Shutdown are
 * expected to be called in pairs.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Controls;
using Braveren.NGStudio.EditorComponents.Import.Device;
using Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.ElromexTools;
using System;

namespace Braveren.NGStudio.EditorComponents.Import.Source.PinnacleSource
{
    public class PinnacleSourceModel : Model, IPinnacleSourceModel
    {
        #region Private Members

        private ImportModel _rootModel = null;

        private IDeviceModel _currentDeviceModel = null;

        private ICurrentDeviceChanger _deviceChanger;

        #endregion Private Members

        #region Public Properties

        /// <summary>
        /// Gets the description of this model
        /// </summary>
        public string Description { get { return "Pinnacle Source Model"; } }

        public MediaDevice Device
        {
            get { return _deviceChanger.CurrentDevice; }
        }

        #endregion Public Properties

        #region Constructor

        public PinnacleSourceModel() : base()
        {
            _deviceChanger = PublicInterface.Get<ICurrentDeviceChanger>();
        }

        #endregion Constructor

        #region Event Handlers

        /// <summary>
        /// Relies on _rootModel, which Initialize assigns before it subscribes this handler.
        /// </summary>
        private void OnCurrentDeviceEndChange(object sender, EventArgs e)
        {
            _currentDeviceModel = _rootModel.CurrentDeviceModel;

            OnPropertyChanged("Device");
        }

        #endregion Event Handlers

        #region Overriden Methods

        public override bool Shutdown()
        {
            _deviceChanger.CurrentDeviceEndChange -= OnCurrentDeviceEndChange;

            return base.Shutdown();
        }

        public override void Initialize(MVCInfo info)
        {
            // The root is cast directly, so a root model that is not an ImportModel throws here,
            // before any subscription is made.
            _rootModel = (ImportModel)FindRootModel();

            _deviceChanger.CurrentDeviceEndChange += OnCurrentDeviceEndChange;

            base.Initialize(info);
        }

        #endregion Overriden Methods

    }
}
