/*
 * A two-button switch between live and file modes, backed by the bindable IsLiveState property.
 * Each button click flips the property, and the button states are kept opposite: LiveButton gets 1
 * and FileButton gets 0 when live.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.Layout
{
    /// <summary>
    /// LiveSwitchControl.xaml 的交互逻辑
    /// </summary>
    public partial class LiveSwitchControl : UserControl
    {
        /// <summary>
        /// Defaults to true. The change callback keeps the button states in step when the value is
        /// set from a binding or from code.
        /// </summary>
        public static DependencyProperty IsLiveStateProperty =
            DependencyProperty.Register(
                "IsLiveState",
                typeof(bool),
                typeof(LiveSwitchControl),
                new FrameworkPropertyMetadata(
                    true,
                    OnIsLiveStateChanged));

        public bool IsLiveState
        {
            get { return (bool)GetValue(IsLiveStateProperty); }
            set { SetValue(IsLiveStateProperty, value); }
        }

        public LiveSwitchControl()
        {
            InitializeComponent();
            // The change callback does not fire for the default value, so the initial button
            // states are set here.
            UpdateSwitchingState();
        }

        private void LiveButton_Click(object sender, RoutedEventArgs e)
        {
            IsLiveState = !IsLiveState;
            UpdateSwitchingState();
        }

        private void FileButton_Click(object sender, RoutedEventArgs e)
        {
            IsLiveState = !IsLiveState;
            UpdateSwitchingState();
        }

        private void UpdateSwitchingState()
        {
            // Convert.ToInt32 maps true to 1 and false to 0, so exactly one button shows state 1.
            LiveButton.State = Convert.ToInt32(IsLiveState);
            FileButton.State = Convert.ToInt32(!IsLiveState);
        }

        private static void OnIsLiveStateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as LiveSwitchControl;
            control.LiveButton.State = Convert.ToInt32(control.IsLiveState);
            control.FileButton.State = Convert.ToInt32(!control.IsLiveState);
        }
    }
}
