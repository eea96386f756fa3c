namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{
    using Braveren.AppFramework.WPF;

    /// <summary>
    /// Creates an instance of the ProjectBinsTagTreeView.
    /// </summary>
    public class ProjectBinsTagTreeFactory : IViewFactory
    {
        /// <summary>
        /// Create an instance of a view.
        /// </summary>
        /// <param name="model">The view's model</param>
        /// <param name="hint">The view hint object</param>
        /// <returns>Instance of the create view</returns>
        public IView Create(IModel model, MvViewHint hint)
        {
            // The view is created without the model; the framework assigns the model afterwards
            // through the Model setter.
            return new ProjectBinsTagTreeView();
        }

        /// <summary>
        /// Return the ranking between the specified model and hint object.
        /// </summary>
        /// <param name="model">The source model.</param>
        /// <param name="hint">The hint object.</param>
        /// <returns>Returns a <see cref="MvRanking"/> value indicating the match level
        /// between the specified model and hint object. </returns>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Only models that are or derive from ProjectBinsTagTreeModel get this view; every
            // other model is declined with NoMatch.
            if (!typeof(ProjectBinsTagTreeModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.NoMatch;
            }

            // Generic rather than a stronger ranking, so a more specific factory can still win for
            // the same model.
            return MvRanking.Generic;
        }
    }
}
