using System;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;


namespace Braveren.NGStudio.EditorComponents.Import.Source.PinnacleSource
{
    /// <summary>
    /// The view factory takes the responsibility of creating the view object matching with the queried model
    /// </summary>
    public class PinnacleSourceCropViewFactory : IViewFactory
    {
        //*************************************************************************
        // Public members
        //*************************************************************************

        public IView Create(IModel model, MvViewHint hint)
        {
            // One new view for each request. The model argument is not used here.
            return new PinnacleSourceCropView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            System.Type type = model.GetType();
            // Only models of type PinnacleSourceCropModel, or types derived from it, get this
            // view.
            if (!typeof(PinnacleSourceCropModel).IsAssignableFrom(type))
            {
                return MvRanking.NoMatch;
            }

            return MvRanking.Element;
        }
    }
}
