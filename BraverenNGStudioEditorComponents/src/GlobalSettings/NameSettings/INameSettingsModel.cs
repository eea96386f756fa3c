using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.NameSettings
{
    /// <summary>
    /// Name rule of the imported files.
    /// </summary>
    public interface INameSettingsModel : IPublicInterface
    {
    }
}
