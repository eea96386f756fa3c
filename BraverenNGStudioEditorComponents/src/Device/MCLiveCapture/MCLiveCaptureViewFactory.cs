/*
 * Supplies the view for live-capture models: GetRanking reports Exact only for MCLiveCaptureModel
 * or a subclass, and Create returns a new MCLiveCaptureView without reading the model or hint.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Device.MCLiveCapture
{
    /// <summary>
    /// Matches only models assignable to MCLiveCaptureModel; everything else ranks NoMatch.
    /// </summary>
    class MCLiveCaptureViewFactory : IViewFactory
    {
        #region IViewFactory implementation
        public IView Create(IModel model, MvViewHint hint)
        {
            return new MCLiveCaptureView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // A null model throws here, since GetType is called on it.
            if (!typeof(MCLiveCaptureModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.NoMatch;
            }
            return MvRanking.Exact;
        }
        #endregion
    }
}
