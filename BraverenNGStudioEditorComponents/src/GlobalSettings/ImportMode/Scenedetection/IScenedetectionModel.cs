using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.Scenedetection
{
    /// <summary>
    /// Scene detection settings model, nested in the import mode model.
    /// </summary>
    public interface IScenedetectionModel : IPublicInterface
    {
    }
}
