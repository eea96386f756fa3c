using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Preview
{
    public class PreviewViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new PreviewView();
        }

        /// <summary>
        /// Only PreviewModel or a subclass matches; any other model gets NoMatch.
        /// </summary>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (!typeof(PreviewModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.NoMatch;
            }

            return MvRanking.Right;
        }
    }
}
