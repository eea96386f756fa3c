using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Device.HDDDevice
{
    /// <summary>
    /// The camera card/hard disk device model, published by ImportExtenderRegistration and created by ImportModel.
    /// </summary>
    public interface IHDDDeviceModel : IPublicInterface
    {
    }
}
