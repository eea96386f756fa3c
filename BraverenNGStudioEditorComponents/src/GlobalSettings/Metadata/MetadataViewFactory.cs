/*
 * Creates MetadataView instances for the MVC framework. It ranks itself preferred for
 * MetadataModel and its subclasses, and reports no match for every other model.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.Metadata
{
    /// <summary>
    /// MetadataViewFactory to build MetadataControl's
    /// </summary>
    public class MetadataViewFactory : IViewFactory
    {
        /// <summary>
        /// Ignores the model and hint and returns a new view on each call.
        /// </summary>
        public IView Create(IModel model, MvViewHint hint)
        {
            return new MetadataView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // IsAssignableFrom also accepts types derived from MetadataModel.
            if (!typeof(MetadataModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.NoMatch;
            }

            return MvRanking.Preferred;
        }
    }
}
