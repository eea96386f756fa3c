using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice
{
    /// <summary>
    /// The live capture model that ImportExtenderRegistration publishes and ImportModel creates.
    /// </summary>
    public interface IVideoDeviceModel : IPublicInterface
    {
    }
}
