/*
 * Model with a fixed description; ScenedetectionViewFactory matches it to create
 * ScenedetectionView.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.Scenedetection
{
    public class ScenedetectionModel : Model, IPublicInterface, IScenedetectionModel
    {
        public string Description
        {
            get { return "Scenedetection Model"; }
        }
    }
}
