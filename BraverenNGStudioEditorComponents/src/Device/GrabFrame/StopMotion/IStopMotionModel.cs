using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion
{
    /// <summary>
    /// The stop-motion model that ImportExtenderRegistration publishes and ImportModel creates.
    /// </summary>
    public interface IStopMotionModel : IPublicInterface
    {
    }
}
