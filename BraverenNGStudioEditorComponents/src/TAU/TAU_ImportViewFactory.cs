/*
 * Pairs TAU_ImportModel, and any subclass of it, with a new TAU_ImportView.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.TAU
{
    class TAU_ImportViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new TAU_ImportView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // A null model throws here.
            return typeof(TAU_ImportModel).IsAssignableFrom(model.GetType()) ? MvRanking.Perfect : MvRanking.NoMatch;
        }
    }
}
