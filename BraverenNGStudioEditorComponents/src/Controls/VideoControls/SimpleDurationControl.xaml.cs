/*
 * Keeps a Duration that mirrors a timecode text box and raises DurationChanged when the box's
 * value changes or the clear button is pressed. UpdateFramerate sets the box's frame rate from a
 * device's video standard.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using CyriRel;

using Braveren.AppFramework.WPF;

using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.ElromexTools;


namespace Braveren.NGStudio.EditorComponents.Import.Controls.VideoControls
{
    /// <summary>
    /// Interaction logic for SimpleDurationControl.xaml
    /// </summary>
    public partial class SimpleDurationControl : UserControl
    {

        public event EventHandler DurationChanged;

        public TimeCode Duration
        {
            get;
            private set;
        }

        public SimpleDurationControl()
        {
            InitializeComponent();
        }

        public void UpdateFramerate(
            PinnacleDevice device)
        {
            if (device != null &&
                device.IsActivated)
            {
                // NTSC gives 30 frames and every other standard gives 25. A null or inactive
                // device leaves the current rate unchanged.
                _durationTimecodeTextBox.SetFramerate(VideoStandard.NTSC == device.VideoStandard ? 30 : 25);
            }
        }

        private void OnDurationChanged()
        {
            // Copying to a local means a handler unsubscribing between the null check and the call
            // cannot cause a null invocation.
            EventHandler tempEvent = DurationChanged;
            if (null != tempEvent)
                tempEvent(this, EventArgs.Empty);
        }

        private void OnDurationTimecodeChanged(
            object sender,
            EventArgs e)
        {
            // The private setter makes this handler the only place Duration is assigned.
            Duration = _durationTimecodeTextBox.TimeCode;
            OnDurationChanged();
        }

        private void OnDurationTimecodeClearButtonClick(
            object sender,
            RoutedEventArgs e)
        {
            _durationTimecodeTextBox.ClearTimeCode();
            // Duration is not reassigned here. Listeners see a cleared value only if clearing also
            // runs the timecode-changed handler.
            OnDurationChanged();
        }
    }
}
