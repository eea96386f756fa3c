using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Device.DVDBD
{
    /// <summary>
    /// The DVD/Blu ray device model, published by ImportExtenderRegistration and created by ImportModel.
    /// </summary>
    public interface IDVDBDModel : IPublicInterface
    {
    }
}
