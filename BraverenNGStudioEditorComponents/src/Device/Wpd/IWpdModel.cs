using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Wpd
{
    /// <summary>
    /// The portable device device model, published by ImportExtenderRegistration and created by ImportModel.
    /// </summary>
    public interface IWpdModel : IPublicInterface
    {
    }
}
