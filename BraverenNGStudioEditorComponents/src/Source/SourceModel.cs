/*
 * Root of the source section's models. The constructor fetches the shared device viewer and
 * current-device changer. Initialize subscribes to the import model's end-of-device-change event
 * and adds the Pinnacle source, Pinnacle crop and DV source models as nested models before the
 * base initialization. Each completed device change raises a RefreshButton property notification.
 * Shutdown removes the subscription only if one was made.
 */
using System;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.Source.PinnacleSource;
using Braveren.NGStudio.EditorComponents.Import.Source.DVSource;


namespace Braveren.NGStudio.EditorComponents.Import.Source
{
    public class SourceModel : Model, ISourceModel, IPublicInterface
    {
        public SourceModel()
        {
            _deviceViewer = PublicInterface.Get<IDeviceViewer>();
            _currentDeviceChanger = PublicInterface.Get<ICurrentDeviceChanger>();
        }

        public ICurrentDeviceChanger CurrentDeviceChanger => _currentDeviceChanger;

        public IDeviceViewer DeviceViewer => _deviceViewer;

        public bool IsDeviceChangingValid()
        {
            // Without an ImportModel at the root there is nothing to ask, so device changes are
            // reported as allowed.
            ImportModel importModel = FindRootModel() as ImportModel;
            if (importModel == null)
            {
                return true;
            }
            return importModel.IsDeviceChangingValid();
        }

        public override void Initialize(MVCInfo info)
        {
            // Kept so that Shutdown can remove the same handler from the same DeviceManager; null
            // means no subscription was made.
            _importModel = FindRootModel() as IImportModel;

            if (_importModel != null)
            {
                _importModel.DeviceManager.CurrentDeviceEndChange += OnDeviceManagerCurrentDeviceEndChange;
            }

            // Each nested model is created from whichever class implements the given interface,
            // and the result is cast with as, so a type that is not a Model is passed on as null.
            Model model = ClassTypeImplementingInterface.CreateInstance<IPinnacleSourceModel>() as Model;
            AddNestedModel(model);

            Model cropModel = ClassTypeImplementingInterface.CreateInstance<IPinnacleSourceCropModel>() as Model;
            AddNestedModel(cropModel);

            Model dvSourceModel = ClassTypeImplementingInterface.CreateInstance<IDVSourceModel>() as Model;
            AddNestedModel(dvSourceModel);

            base.Initialize(info);
        }

        public override bool Shutdown()
        {
            if (_importModel != null)
            {
                _importModel.DeviceManager.CurrentDeviceEndChange -= OnDeviceManagerCurrentDeviceEndChange;
            }
            return base.Shutdown();
        }

        public string Description
        {
            get { return "SourceModel"; }
        }

        private void OnDeviceManagerCurrentDeviceEndChange(object sender, EventArgs e)
        {
            // Bindings that watch RefreshButton re-evaluate each time the current device finishes
            // changing.
            OnPropertyChanged("RefreshButton");
        }

        private IDeviceViewer _deviceViewer;
        private ICurrentDeviceChanger _currentDeviceChanger;
        private IImportModel _importModel = null;
    }
}
