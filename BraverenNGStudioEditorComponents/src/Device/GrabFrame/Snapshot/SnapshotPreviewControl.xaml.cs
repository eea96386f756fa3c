/*
 * Hosts the snapshot preview. It exposes its video presenter to the base control. While loaded, it
 * places the grab-frame button and the live switch into their presenters, and it detaches them
 * again on unload. It shows the transport buttons only for a controllable device that is not in
 * camera mode.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using Braveren.NGStudio.EditorComponents.Import.Device.BaseControls;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.Controls.VideoControls;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.Snapshot
{
    public partial class SnapshotPreviewControl : GrabFramePreviewBaseControl
    {
        #region private ctor
        SnapshotModel Model
        {
            // Null when the DataContext is not a SnapshotModel.
            get { return this.DataContext as SnapshotModel; }
        }

        public override ContentPresenter VideoContentPresenter
        {
            get { return _videoControlPresenter; }
        }
        #endregion

        #region public ctor
        public SnapshotPreviewControl()
        {
            InitializeComponent();
            Loaded +=OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Only an empty presenter is filled, so a repeated Loaded event does not reassign the
            // same button or switch.
            if (_grabFrameButtonPresenter.Content == null)
            {
                _grabFrameButtonPresenter.Content = _grabFrameButton;
            }

            if (_liveSwitchControlPresenter.Content == null)
            {
                _liveSwitchControlPresenter.Content = _liveSwitchControl;
            }
        }

        /// <summary>
        /// Clearing Content frees the button and the switch from their presenters. A WPF element
        /// can have only one parent, so this lets them be placed again the next time the control
        /// loads.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e) 
        {
            if (_grabFrameButtonPresenter != null)
            {
                _grabFrameButtonPresenter.Content = null;
            }

            if (_liveSwitchControlPresenter != null)
            {
                _liveSwitchControlPresenter.Content = null;
            }
        }

        #endregion

        #region public func

        public void UpdateTransportControl(PinnacleDevice device)
        {
            // Hidden, rather than Collapsed, keeps the layout space of the transport row while it
            // is not shown.
            if (device is ControllableDevice && !((ControllableDevice)device).IsCameraMode)
            {
                _transportControl.Visibility = Visibility.Visible;
            }
            else
            {
                _transportControl.Visibility = Visibility.Hidden;
            }
        }
        #endregion
    }
}
