/*
 * GetRanking returns BestMatch for DVSourceModel or any subclass and NoMatch for any other model;
 * Create returns a new DVSourceView whatever the model or hint.
 */
using System;

using Braveren.AppFramework.WPF;


namespace Braveren.NGStudio.EditorComponents.Import.Source.DVSource
{
    public class DVSourceViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new DVSourceView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            Type type = model.GetType();
            if (!typeof(DVSourceModel).IsAssignableFrom(type))
            {
                return MvRanking.NoMatch;
            }

            return MvRanking.BestMatch;
        }
    }
}
