/*
 * Wraps a NameSettingsControl as a framework view. Initialize gives the control the view's model
 * as its data context and binds its filename type and prefix type two-way to the shared control
 * panel adapter. It also registers the control with the import model's shortcut manager as an
 * exclusion for the Left, Right and Return keys. Shutdown removes those exclusions before the base
 * shutdown.
 */
using System.Windows;
using System.Windows.Data;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.NameSettings
{
    public class NameSettingsView : View
    {
        public const string ViewId = "NameSettingsView";

        public override string ViewName
        {
            get { return ViewId; }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        /// <summary>
        /// Created together with the view, so UIElement is non-null even before Initialize.
        /// </summary>
        private NameSettingsControl _userControl = new NameSettingsControl();

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

            _userControl.DataContext = Model;

            Binding filenameTypeBinding = new Binding();
            filenameTypeBinding.Source = ImportControlPanelAdapter.Instance;
            filenameTypeBinding.Path = new PropertyPath("FilenameType");
            filenameTypeBinding.Mode = BindingMode.TwoWay;
            _userControl.SetBinding(NameSettingsControl.FilenameTypeProperty, filenameTypeBinding);

            Binding filePrefixBinding = new Binding();
            filePrefixBinding.Source = ImportControlPanelAdapter.Instance;
            filePrefixBinding.Path = new PropertyPath("FilePrefixType");
            filePrefixBinding.Mode = BindingMode.TwoWay;
            _userControl.SetBinding(NameSettingsControl.FilePrefixTypeProperty, filePrefixBinding);

            // Both Initialize and Shutdown expect the root view's model to be an ImportModel.
            ImportModel model = FindRootView().Model as ImportModel;

            model.ShortcutManager.AddExclusion(System.Windows.Input.Key.Left, _userControl);
            model.ShortcutManager.AddExclusion(System.Windows.Input.Key.Right, _userControl);

            model.ShortcutManager.AddExclusion(System.Windows.Input.Key.Return, _userControl);
        }

        public override void Shutdown()
        {
            ImportModel model = FindRootView().Model as ImportModel;

            // One call drops every key exclusion registered for the control.
            model.ShortcutManager.RemoveElementExclusion(_userControl);

            base.Shutdown();
        }
    }
}
