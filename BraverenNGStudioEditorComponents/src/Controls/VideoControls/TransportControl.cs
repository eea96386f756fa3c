/*
 * Shows a device's transport mode on the play, stop, rewind and fast-forward buttons by toggling
 * at most one of them, and detaches the buttons from their bindings at shutdown.
 */
using System.Windows.Controls;
using System.Windows.Data;
using CyriRel;

namespace Braveren.NGStudio.EditorComponents.Import.Controls.VideoControls {
    /// <summary>
    /// Interaction logic for TransportControl.xaml
    /// </summary>
    public partial class TransportControl : UserControl {
        #region Private

        #endregion

        #region Constructor
        public TransportControl() {
            this.InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Clears every binding on the four transport buttons, then the data context, so the
        /// control no longer follows its bound source.
        /// </summary>
        public void PrepareShutdown() {
            BindingOperations.ClearAllBindings(this.TogglePlayButton);
            BindingOperations.ClearAllBindings(this.StopButton);
            BindingOperations.ClearAllBindings(this.FastRewindButton);
            BindingOperations.ClearAllBindings(this.FastForwardButton);

            this.DataContext = null;
        }

        /// <summary>
        /// Resets each StateButton in NavigationPanel to Normal, skipping other child types, and
        /// also resets the play toggle directly.
        /// </summary>
        private void UnselectNavigationButtons() {
            foreach (var btn in this.NavigationPanel.Children) {
                Braveren.AppFramework.WPF.StateButton stateButton = btn as Braveren.AppFramework.WPF.StateButton;
                if (stateButton != null) {
                    stateButton.State = Braveren.AppFramework.WPF.StateButton.StateType.Normal;
                }
            }
            this.TogglePlayButton.State = Braveren.AppFramework.WPF.StateButton.StateType.Normal;
        }

        /// <summary>
        /// Everything is reset first, so at most one button is toggled afterwards; both pause modes
        /// light the stop button.
        /// </summary>
        public void UpdateNavigationButtons(DeviceMode deviceMode) {
            this.UnselectNavigationButtons();
            switch (deviceMode) {
                case DeviceMode.Pause:
                case DeviceMode.HDV_Pause:
                    this.StopButton.State = Braveren.AppFramework.WPF.StateButton.StateType.Toggled;
                    break;
                case DeviceMode.Play:
                    this.TogglePlayButton.State = Braveren.AppFramework.WPF.StateButton.StateType.Toggled;
                    break;
                case DeviceMode.HDV_Play:
                // Unlike plain Play, these modes leave the play button Normal.
                case DeviceMode.DV_Capture:
                    this.TogglePlayButton.State = Braveren.AppFramework.WPF.StateButton.StateType.Normal;
                    break;
                case DeviceMode.VarispeedReverse:
                case DeviceMode.HDV_VarispeedReverse:
                case DeviceMode.HDV_KeyFrameSearchReverse:
                case DeviceMode.DV_VarispeedReverse:
                    this.FastRewindButton.State = Braveren.AppFramework.WPF.StateButton.StateType.Toggled;
                    break;
                case DeviceMode.VarispeedForward:
                case DeviceMode.HDV_VarispeedForward:
                case DeviceMode.HDV_KeyFrameSearchForward:
                case DeviceMode.DV_VarispeedForward:
                    this.FastForwardButton.State = Braveren.AppFramework.WPF.StateButton.StateType.Toggled;
                    break;
                // These modes leave every button Normal without logging.
                case DeviceMode.ImpendingStop:
                case DeviceMode.FastRewind:
                    break;
                default:
                    // Any other mode is logged with its value in hexadecimal, and all buttons stay
                    // Normal.
                    DebugLog.Trace(DebugLog.UIUser, CyriRel.DebugLog.EventLevel,
                        string.Format("DV/HDV Transport control: unknown device mode 0x{0:X}\n", deviceMode));
                    break;
            }
        }
    }

}
