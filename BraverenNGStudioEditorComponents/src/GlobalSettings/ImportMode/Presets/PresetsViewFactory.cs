/*
 * Creates a PresetsView for any model, ranking it Special for PresetsModel and its subclasses and
 * NoMatch for every other model.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.Presets
{
    public class PresetsViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new PresetsView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (typeof(PresetsModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.Special;
            }
            return MvRanking.NoMatch;
        }
    }
}
