/*
 * Supplies a new ScanForMediaView, ignoring model and hint, and ranks only ScanForMediaModel
 * instances, including subclasses, as a match.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Device.ScanForMedia
{
    public class ScanForMediaViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new ScanForMediaView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Any other model type gets NoMatch.
            if (!typeof(ScanForMediaModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.NoMatch;
            }

            return MvRanking.Right;
        }
    }
}
