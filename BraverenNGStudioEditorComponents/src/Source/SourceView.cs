/*
 * Builds the source panel. The constructor creates the SourceControl. Initialize binds the control
 * to the model and copies the UI mode from the root view when it is an ImportView. It also
 * registers nested views' elements as popups keyed by device type: PinnacleSourceView under
 * SDigital and DVSourceView under Controllable. A view that is not found is skipped.
 */
using System.Windows;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.Source.PinnacleSource;
using Braveren.NGStudio.EditorComponents.Import.Source.DVSource;


namespace Braveren.NGStudio.EditorComponents.Import.Source
{
    public class SourceView : View
    {
        internal static readonly string ViewId = "SourceView";
        public override string ViewName => ViewId;
        public override FrameworkElement UIElement => _userControl;

        public SourceView()
        {
            _userControl = new SourceControl();
        }

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

            // Set after base.Initialize, which runs first, so the control binds to the SourceModel
            // that this view was created for.
            _userControl.DataContext = Model;

            ImportView importView = FindRootView() as ImportView;
            if (importView != null)
            {
                _userControl.JohanssonUIMode = importView.JohanssonUIMode;
            }

            IView pinnacleView = FindView("PinnacleSourceView", false);
            if (pinnacleView != null)
            {
                // Registered under SDigital; a second Add with the same device type would depend
                // on how PopupControls handles duplicate keys.
                _userControl.PopupControls.Add(DeviceType.SDigital, pinnacleView.UIElement);
            }

            IView dvView = FindView(DVSourceView.ViewId, false);
            if (dvView != null)
            {
                _userControl.PopupControls.Add(DeviceType.Controllable, dvView.UIElement);
            }
        }

        private SourceControl _userControl;
    }
}
