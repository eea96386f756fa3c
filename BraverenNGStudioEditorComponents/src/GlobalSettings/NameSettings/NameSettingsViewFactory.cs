/*
 * Lets the view framework choose NameSettingsView: GetRanking gives KindOf for a NameSettingsModel
 * or any subclass and NoMatch otherwise, and Create always returns a new view, ignoring its
 * arguments.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.NameSettings
{
    public class NameSettingsViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new NameSettingsView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (typeof(NameSettingsModel).IsAssignableFrom(model.GetType()) == false)
            {
                return MvRanking.NoMatch;
            }

            return MvRanking.KindOf;
        }
    }
}
