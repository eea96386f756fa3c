/*
 * Shows the device item source list as a DeviceItemsSourceControl bound to the model, with the
 * views named PinnacleSourceView and DVSourceView registered as popups per device type. Initialize
 * runs base initialization first, then sets the data context and looks up the child views. A child
 * view that is not found is skipped, so its device types get no popup.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api.Import.DeviceManagement;

namespace Braveren.NGStudio.EditorComponents.Import.Source.DeviceSource
{
    public class DeviceItemsSourceView : View
    {
        public const string ViewId = "DeviceItemsSourceView";

        private DeviceItemsSourceControl _userControl = new DeviceItemsSourceControl();

        public override string ViewName
        {
            get { return ViewId; }
        }

        public override System.Windows.FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

            _userControl.DataContext = Model;

            IView pinnacleView = FindView("PinnacleSourceView", false);
            if ( null != pinnacleView )
            {
                // One UI element is registered under both SDigital and Webcam, so both device
                // types show the same popup instance.
                _userControl.PopupControls.Add(DeviceType.SDigital, pinnacleView.UIElement);
                _userControl.PopupControls.Add(DeviceType.Webcam, pinnacleView.UIElement);
            }

            IView dvView = FindView("DVSourceView", false);
            if ( null != dvView )
            {
                _userControl.PopupControls.Add(DeviceType.Controllable, dvView.UIElement);
            }
        }

        public override void Shutdown()
        {
            base.Shutdown();
        }
    }
}
