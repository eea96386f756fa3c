/*
 * A view factory that ranks itself Preferred for a CloudModel or any subclass and NoMatch for
 * anything else. It creates a new CloudView whatever the model or hint.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Cloud
{
    public class CloudModelViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new CloudView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (typeof(CloudModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.Preferred;
            }
            return MvRanking.NoMatch;
        }
    }
}
