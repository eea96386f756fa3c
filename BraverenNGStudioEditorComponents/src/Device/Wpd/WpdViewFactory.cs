using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Wpd
{
    public class WpdViewFactory : IViewFactory
    {
        #region IViewFactory Members

        public IView Create(IModel model, MvViewHint hint)
        {
            return new WpdView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Only WpdModel and its subclasses get this view; every other model gets NoMatch.
            if (!typeof(WpdModel).IsAssignableFrom(model.GetType()))
                return MvRanking.NoMatch;

            return MvRanking.BestMatch;
        }

        #endregion
    }
}
