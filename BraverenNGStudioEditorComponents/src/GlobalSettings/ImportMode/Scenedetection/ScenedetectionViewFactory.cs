using System;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.Scenedetection
{
	/// <summary>
	/// Creates ScenedetectionView for any model that is a ScenedetectionModel or derives from it,
	/// and ranks every other model NoMatch.
	/// </summary>
	public class ScenedetectionViewFactory : IViewFactory
	{
        public IView Create(IModel model, MvViewHint hint)
        {
            return new ScenedetectionView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            Type type = model.GetType();
            if (!typeof(ScenedetectionModel).IsAssignableFrom(type))
            {
                return MvRanking.NoMatch;
            }
            return MvRanking.Perfect;
        }

    }
}
