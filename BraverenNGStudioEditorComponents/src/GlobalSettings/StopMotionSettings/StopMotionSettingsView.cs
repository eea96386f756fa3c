/*
 * Wraps a single StopMotionSettingsControl as a framework view and makes the view's model that
 * control's DataContext. Shutdown first removes the control from the root ImportModel's shortcut
 * manager exclusions, then runs the base shutdown. The factory serves models that are
 * StopMotionSettingsModel or a subclass, and chooses between this view and StopMotionToolsView
 * from the hint's config value.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.StopMotionSettings;
namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.StopMotionSettings
{
    public class StopMotionSettingsView : Braveren.AppFramework.WPF.View
    {
        public const string ViewId = "StopMotionSettingsView";
        public override string ViewName
        {
            get
            {
                return ViewId;
            }
        }

        public override System.Windows.FrameworkElement UIElement
        {
            get
            {
                return _userControl;
            }
        }

        public override void Initialize(Braveren.AppFramework.WPF.MVCInfo info)
        {
            base.Initialize(info);
            // Model is read only after base.Initialize has run with info, so the control binds to
            // the model the base view holds at that point.
            _userControl.DataContext = this.Model;
        }

        public override void Shutdown()
        {
            // The root view's model is cast to ImportModel so its ShortcutManager can be reached.
            ImportModel Rmodel = base.FindRootView().Model as ImportModel;
            Rmodel.ShortcutManager.RemoveElementExclusion(_userControl);
            base.Shutdown();
        }

        private StopMotionSettingsControl _userControl = new StopMotionSettingsControl();
    }

    public class StopMotionSettingsViewFactory : Braveren.AppFramework.WPF.IViewFactory
    {
        public Braveren.AppFramework.WPF.IView Create(Braveren.AppFramework.WPF.IModel model, Braveren.AppFramework.WPF.MvViewHint hint)
        {
            // Convert.ToString turns a null config into an empty string, so a hint with no config
            // falls through to the settings view; only the exact text "StopMotionToolsView"
            // selects the tools view.
            if (System.Convert.ToString(hint.config) == "StopMotionToolsView")
            {
                return new StopMotionToolsView();
            }
            else
            {

                return new StopMotionSettingsView();
            }
        }

        public Braveren.AppFramework.WPF.MvRanking GetRanking(Braveren.AppFramework.WPF.IModel model, Braveren.AppFramework.WPF.MvViewHint hint)
        {
            // Only StopMotionSettingsModel or a subclass gets a ranking; any other model gets NoMatch
            // and is left to other factories.
            if (!typeof(Braveren.NGStudio.EditorComponents.Import.GlobalSettings.StopMotionSettings.StopMotionSettingsModel).IsAssignableFrom(model.GetType()))
            {
                return Braveren.AppFramework.WPF.MvRanking.NoMatch;
            }
            return Braveren.AppFramework.WPF.MvRanking.Preferred;
        }
    }
}
