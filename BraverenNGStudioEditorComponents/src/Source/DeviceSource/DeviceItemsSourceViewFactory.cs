/*
 * Lets the view framework choose DeviceItemsSourceView for device item source models. GetRanking
 * answers TypeMatch for a DeviceItemsSourceModel or any subclass and NoMatch otherwise. Create
 * builds a new view on each call, ignoring model and hint.
 */
using System.Windows;

using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Source.DeviceSource
{
    public class DeviceItemsSourceViewFactory : IViewFactory
    {
        // MARK: - IViewFactory

        public IView Create(IModel model, MvViewHint hint)
        {
            return new DeviceItemsSourceView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if ( false == typeof(DeviceItemsSourceModel).IsAssignableFrom(model.GetType()) )
            {
                return MvRanking.NoMatch;
            }
            return MvRanking.TypeMatch;
        }
    }
}
