using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{
    /// <summary>
    /// Project-bin tag given to the imported files.
    /// </summary>
    public interface IProjectBinsTagModel : IPublicInterface
    {
    }
}
