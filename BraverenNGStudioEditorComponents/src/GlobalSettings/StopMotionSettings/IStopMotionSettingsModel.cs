using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.StopMotionSettings
{
    /// <summary>
    /// Stop-motion capture settings.
    /// </summary>
    public interface IStopMotionSettingsModel : IPublicInterface
    {
    }
}
