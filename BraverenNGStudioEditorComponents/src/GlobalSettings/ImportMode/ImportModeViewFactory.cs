using System;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode
{
	/// <summary>
	/// Creates ImportModeView for any model that is an ImportModeModel or derives from it, and
	/// ranks every other model NoMatch.
	/// </summary>
	public class ImportModeViewFactory : IViewFactory
	{
        public IView Create(IModel model, MvViewHint hint)
        {
            return new ImportModeView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            Type type = model.GetType();
            if (!typeof(ImportModeModel).IsAssignableFrom(type))
            {
                return MvRanking.NoMatch;
            }
            return MvRanking.Perfect;
        }
    }
}
