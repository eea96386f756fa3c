using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{
    /// <summary>
    /// refer to the factory of WorkspaceTabContent ToolTabFactory
    /// </summary>
    public class ProjectBinsTagFactory : IViewFactory
    {

        #region IViewFactory Members
        /// <summary>
        /// refer to the factory of TabView
        /// </summary>
        public IView Create(IModel model, MvViewHint hint)
        {
            return new ProjectBinsTagView();
        }
        /// <summary>
        /// refer to the factory of TabView
        /// </summary>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Only ProjectBinsTagModel and its subtypes get this view, with Special ranking. Every
            // other model gets NoMatch.
            if (typeof(ProjectBinsTagModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.Special;
            }
            else
            {
                return MvRanking.NoMatch;
            }
        }
        #endregion
    }
}
