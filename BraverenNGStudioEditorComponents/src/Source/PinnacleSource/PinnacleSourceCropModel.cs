/*
 * Exposes the current media device taken from the shared ICurrentDeviceChanger, which the
 * constructor fetches. Initialize stores the root model as ImportModel and subscribes to the end
 * of device changes. Each completed change stores the root's current device model and raises
 * PropertyChanged for Device, so bindings read the new device. Shutdown removes the subscription.
 */
using System;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Device;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;


namespace Braveren.NGStudio.EditorComponents.Import.Source.PinnacleSource
{
    class PinnacleSourceCropModel : Model, IPublicInterface, IPinnacleSourceCropModel
    {
        public string Description => "Pinnacle Source Crop Model";
        /// <summary>
        /// Read from the changer on every access, so it reflects the current device even between
        /// notifications.
        /// </summary>
        public MediaDevice Device => _deviceChanger.CurrentDevice;

        public PinnacleSourceCropModel()
        {
            _deviceChanger = PublicInterface.Get<ICurrentDeviceChanger>();
        }

        private void OnCurrentDeviceEndChange(object sender, EventArgs e)
        {
            _currentDeviceModel = _rootModel.CurrentDeviceModel;
            OnPropertyChanged("Device");
        }

        public override bool Shutdown()
        {
            _deviceChanger.CurrentDeviceEndChange -= OnCurrentDeviceEndChange;

            return base.Shutdown();
        }
        public override void Initialize(MVCInfo info)
        {
            // A direct cast, so a root model that is not an ImportModel throws
            // InvalidCastException here.
            _rootModel = (ImportModel)FindRootModel();

            _deviceChanger.CurrentDeviceEndChange += OnCurrentDeviceEndChange;
            base.Initialize(info);
        }

        private ImportModel _rootModel;
        private IDeviceModel _currentDeviceModel;
        private ICurrentDeviceChanger _deviceChanger;
    }
}
