/*
 * Sets up the device item source model as the parent of three nested models, each created from its
 * interface through ClassTypeImplementingInterface: IPinnacleSourceModel, IPinnacleSourceCropModel
 * and IDVSourceModel, added in that order.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Source.PinnacleSource;
using Braveren.NGStudio.EditorComponents.Import.Source.DVSource;

namespace Braveren.NGStudio.EditorComponents.Import.Source.DeviceSource
{
    public class DeviceItemsSourceModel : Model, IDeviceItemsSourceModel
    {
        public string Description { get { return "Device item source Model"; } }

        public override void Initialize(MVCInfo info)
        {
            // Add pinnacle source model
            Model  pinnacleSourceModel = ClassTypeImplementingInterface.CreateInstance<IPinnacleSourceModel>() as Model;
            this.AddNestedModel(pinnacleSourceModel);

            // Add pinnacle source crop model
            Model pinnacleSourceCropModel = ClassTypeImplementingInterface.CreateInstance<IPinnacleSourceCropModel>() as Model;
            this.AddNestedModel(pinnacleSourceCropModel);

            // Add dv source model
            Model dvSourceModel = ClassTypeImplementingInterface.CreateInstance<IDVSourceModel>() as Model;
            this.AddNestedModel(dvSourceModel);

            // The nested models are added first, so they are already attached when the base
            // Initialize runs with the same MVCInfo.
            base.Initialize(info);
        }
    }
}
