/*
 * Wraps a single StopMotionTools control as a framework view, and StopMotionSettingsViewFactory
 * creates it when the hint's config is "StopMotionToolsView". Initialize makes the view's model
 * the control's DataContext. Shutdown removes the control from the root ImportModel's shortcut
 * manager exclusions before the base shutdown runs.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.StopMotionSettings;
namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.StopMotionSettings
{
    public class StopMotionToolsView : Braveren.AppFramework.WPF.View
    {
        public const string ViewId = "StopMotionToolsView";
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
            // Assigning DataContext raises the control's DataContext change, which hooks the model
            // and resets its values.
            _userControl.DataContext = this.Model;
        }

        public override void Shutdown()
        {
            ImportModel Rmodel = base.FindRootView().Model as ImportModel;
            Rmodel.ShortcutManager.RemoveElementExclusion(_userControl);
            base.Shutdown();
        }

        private StopMotionTools _userControl = new StopMotionTools();
    }
}
