using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Device.MCLiveCapture
{
    /// <summary>
    /// The MC live capture model that ImportExtenderRegistration publishes and ImportModel creates.
    /// </summary>
    public interface IMCLiveCaptureModel : IPublicInterface
    {
    }
}
