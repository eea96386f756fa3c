using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Source.PinnacleSource
{
    /// <summary>
    /// Crop of the capture source of a Pinnacle device.
    /// </summary>
    public interface IPinnacleSourceCropModel : IPublicInterface
    {
    }
}
