using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.Snapshot
{
    /// <summary>
    /// The snapshot model that ImportExtenderRegistration publishes and ImportModel creates.
    /// </summary>
    public interface ISnapshotModel : IPublicInterface
    {
    }
}
