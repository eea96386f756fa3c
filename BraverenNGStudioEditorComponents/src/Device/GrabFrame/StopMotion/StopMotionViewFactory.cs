/*
 * Pairs stop-motion models with StopMotionView for the view manager: GetRanking matches on the
 * model's runtime type, and Create returns a new view without reading either argument.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion
{
    /// <summary>
    /// Offers StopMotionView for any StopMotionModel, including subclasses, and declines every
    /// other model.
    /// </summary>
    public class StopMotionViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new StopMotionView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // The hint is never consulted, so a given model gets the same ranking under every
            // hint.
            if (typeof(StopMotionModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.Better;
            }

            return MvRanking.NoMatch;
        }

    }
}
