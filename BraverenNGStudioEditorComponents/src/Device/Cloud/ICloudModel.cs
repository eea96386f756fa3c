using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Cloud
{
    /// <summary>
    /// The cloud device model, published by ImportExtenderRegistration and created by ImportModel.
    /// </summary>
    public interface ICloudModel : IPublicInterface
    {
    }
}
