using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{
    /// <summary>
    /// Target folders per media type and the free space left on their drives.
    /// </summary>
    public interface ITargetDriveModel : IPublicInterface
    {
    }
}
