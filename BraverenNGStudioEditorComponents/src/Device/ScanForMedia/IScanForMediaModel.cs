using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Device.ScanForMedia
{
    /// <summary>
    /// The scan for media device model, published by ImportExtenderRegistration and created by ImportModel.
    /// </summary>
    public interface IScanForMediaModel : IPublicInterface
    {
    }
}
