/*
 * Code-behind for a control that exposes a popup flag and two slider values as dependency
 * properties for XAML binding. A button toggles the popup, and losing keyboard focus from anywhere
 * inside the control closes it. A reset button restores both sliders to the defaults registered
 * with their properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Import.Controls
{
    public partial class OpacityControl : UserControl
    {
        /// <summary>
        /// Defaults are popup closed, upper slider 0.5 and bottom slider 3.0; SetDefaultParameters
        /// reads these same registered values.
        /// </summary>
        public static DependencyProperty ShowPopupProperty = DependencyProperty.Register("ShowPopup",typeof(bool), typeof(OpacityControl), new FrameworkPropertyMetadata(false));
        public static DependencyProperty UpSliderValueProperty = DependencyProperty.Register("UpSliderValue",typeof(double), typeof(OpacityControl), new FrameworkPropertyMetadata(0.5));
        public static DependencyProperty BottomSliderValueProperty = DependencyProperty.Register("BottomSliderValue", typeof(double), typeof(OpacityControl), new FrameworkPropertyMetadata(3.0));
        
        public bool ShowPopup
        {
            set { SetValue(ShowPopupProperty, value); }
            get { return (bool) GetValue(ShowPopupProperty); }
        }
        public double UpSliderValue
        {
            set { SetValue(UpSliderValueProperty, value); }
            get { return (double)GetValue(UpSliderValueProperty); }
        }
        public double BottomSliderValue
        {
            set { SetValue(BottomSliderValueProperty, value); }
            get { return (double) GetValue(BottomSliderValueProperty); }
        }

        public OpacityControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Flips the flag, so one button both opens and closes the popup.
        /// </summary>
        private void OnPopupBtnClick(object sender, RoutedEventArgs e)
        {
            ShowPopup = !ShowPopup;
        }

        /// <summary>
        /// Fires when IsKeyboardFocusWithin changes. It only closes the popup when focus leaves and
        /// never opens it when focus returns.
        /// </summary>
        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool newValue = (bool) e.NewValue;
            if (newValue == false)
            {
                ShowPopup = false;
            }
        }

        /// <summary>
        /// Reads the defaults from the property metadata, so a reset always matches the values
        /// given in Register.
        /// </summary>
        private void SetDefaultParameters()
        {
            BottomSliderValue = (double)BottomSliderValueProperty.DefaultMetadata.DefaultValue;
            UpSliderValue = (double)UpSliderValueProperty.DefaultMetadata.DefaultValue;
        }

        private void OnResetSettingsBtnClick(object sender, RoutedEventArgs e)
        {
            SetDefaultParameters();
        }
    }
}
