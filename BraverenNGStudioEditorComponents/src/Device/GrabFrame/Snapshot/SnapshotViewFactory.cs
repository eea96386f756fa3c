/*
 * Supplies the snapshot view to the view manager: GetRanking decides from the model's runtime type
 * whether this factory matches, and Create builds the view without reading the model or the hint.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.Snapshot
{
    /// <summary>
    /// Offers SnapshotView for any SnapshotModel, including subclasses, and declines every other
    /// model.
    /// </summary>
    class SnapshotViewFactory: IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {        
            // Each call returns a fresh view, so no view instance is shared between models.
            return new SnapshotView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (typeof(SnapshotModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.Better;
            }

            return MvRanking.NoMatch;
        }
    }
}
