/*
 * GetRanking returns BestMatch for SourceModel or any subclass and NoMatch for any other model;
 * Create returns a new SourceView whatever the model or hint.
 */
using System;

using Braveren.AppFramework.WPF;


namespace Braveren.NGStudio.EditorComponents.Import.Source
{
    public class SourceViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new SourceView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            Type type = model.GetType();
            if (!typeof(SourceModel).IsAssignableFrom(type))
            {
                return MvRanking.NoMatch;
            }

            return MvRanking.BestMatch;
        }
    }
}
