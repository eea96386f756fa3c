using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Source.DVSource
{
    /// <summary>
    /// Video standard of a DV source.
    /// </summary>
    public interface IDVSourceModel : IPublicInterface
    {
    }
}
