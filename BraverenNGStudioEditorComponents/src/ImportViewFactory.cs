using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import
{
    public class ImportViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new ImportView();
        }

        /// <summary>
        /// Ranks Perfect for ImportModel and any subclass, NoMatch otherwise; a null model throws
        /// here.
        /// </summary>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return typeof(ImportModel).IsAssignableFrom(model.GetType()) ? MvRanking.Perfect : MvRanking.NoMatch;
        }
    }
}
