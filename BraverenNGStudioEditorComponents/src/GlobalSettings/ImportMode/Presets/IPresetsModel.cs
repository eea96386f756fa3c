using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.Presets
{
    /// <summary>
    /// Capture format presets model, nested in the import mode model.
    /// </summary>
    public interface IPresetsModel : IPublicInterface
    {
    }
}
