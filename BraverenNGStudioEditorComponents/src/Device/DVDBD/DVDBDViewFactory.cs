using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Device.DVDBD
{
    public class DVDBDViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new DVDBDView();
        }

        /// <summary>
        /// Only DVDBDModel or a subclass matches; any other model gets NoMatch.
        /// </summary>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (!typeof(DVDBDModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.NoMatch;
            }

            return MvRanking.Right;
        }
    }
}
