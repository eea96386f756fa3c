using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Source.PinnacleSource
{
    /// <summary>
    /// Capture source adjustments of a Pinnacle device.
    /// </summary>
    public interface IPinnacleSourceModel : IPublicInterface
    {
    }
}
