/*
 * Holds the animation import settings. The chosen frame rate preset is exposed as a bindable
 * dependency property. Through IResetSettings, the frame-rate combo box can be returned to its
 * first entry.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Import.Controls;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode
{
    public partial class AnimationSettingsControl : UserControl, IResetSettings
    {
        public AnimationSettingsControl()
        {
            InitializeComponent();
        }

        public FrameRatePreset AnimationFrameRate
        {
            get { return (FrameRatePreset)GetValue(AnimationFrameRateProperty); }
            set { SetValue(AnimationFrameRateProperty, value); }
        }
        /// <summary>
        /// Registered without metadata, so no default value, coercion or change callback is
        /// attached to AnimationFrameRate.
        /// </summary>
        public static readonly DependencyProperty AnimationFrameRateProperty =
            DependencyProperty.Register("AnimationFrameRate", typeof(FrameRatePreset), typeof(AnimationSettingsControl));

        /// <summary>
        /// Reset to the defaults
        /// </summary>
        public void ResetSettings()
        {
            // Set the UI to default settings
            comboFrameRate.SelectedIndex = 0;
        }
    }
}
