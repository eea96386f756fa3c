/*
 * Wires a ScanForMediaControl to the model it is given. The model must be set to a
 * ScanForMediaModel before Initialize, which subscribes to its Activated and Deactivated events
 * and binds the control to it. Shutdown undoes those steps in reverse.
 */
using System;
using System.Windows;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Device.ScanForMedia
{
    /// <summary>
    /// Pairs a ScanForMediaControl with a ScanForMediaModel: the control follows the model's
    /// activation, where it restores the last folder and hooks the tree's scan events.
    /// </summary>
    public class ScanForMediaView : DeviceView
    {
        public const string ViewId = "ScanForMediaView";

        private ScanForMediaControl _userControl;
        private ScanForMediaModel _model;

        public ScanForMediaView()
        {
            _userControl = new ScanForMediaControl();
        }

        public override string ViewName
        {
            get { return ViewId; }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;
                // The cast reads the value back through the base getter. With `as`, any other
                // model type leaves _model null, and then Initialize throws on the subscription.
                _model = Model as ScanForMediaModel;
            }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            _model.Activated += OnModelActivated;
            _model.Deactivated += OnModelDeactivated;
            _userControl.DataContext = Model;
        }

        /// <summary>
        /// The handlers are removed before the control is dropped, so a late Activated or
        /// Deactivated cannot reach a null control. After Shutdown, UIElement returns null.
        /// </summary>
        public override void Shutdown()
        {
            _model.Activated -= OnModelActivated;
            _model.Deactivated -= OnModelDeactivated;
            base.Shutdown();
            _userControl.DataContext = null;
            _userControl = null;
        }

        private void OnModelActivated(object sender, EventArgs e)
        {
            _userControl.Activate();
        }

        private void OnModelDeactivated(object sender, EventArgs e)
        {
            _userControl.Deactivate();
        }
    }
}
