using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.Metadata
{
    /// <summary>
    /// Metadata (collection and tags) given to the imported files.
    /// </summary>
    public interface IMetadataModel : IPublicInterface
    {
    }
}
