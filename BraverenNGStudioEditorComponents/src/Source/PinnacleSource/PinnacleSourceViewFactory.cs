/*
 * Creates a PinnacleSourceView for any model. It ranks the match Better when the model is a
 * PinnacleSourceModel and NoMatch otherwise.
 */
using Braveren.AppFramework.WPF;
using System;

namespace Braveren.NGStudio.EditorComponents.Import.Source.PinnacleSource
{
	public class PinnacleSourceViewFactory : IViewFactory
	{
		public IView Create(IModel model, MvViewHint hint)	
		{
			return new PinnacleSourceView(); 
		}
		
		/// <summary>
        /// Gets the ranking for this view
        /// </summary>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            Type classType = ((object)model).GetType();
            // IsAssignableFrom also accepts types derived from PinnacleSourceModel, so subclasses
            // match too.
            if (!typeof(PinnacleSourceModel).IsAssignableFrom(classType))
            {
				return MvRanking.NoMatch;
			}
			return MvRanking.Better;
		}
	}
}
