/*
 * Code-behind for a slider with a companion text box and a reset button, used to edit one
 * DeviceParameter. InitSlider copies the parameter's range, step, value and default into the
 * slider. From then on, slider moves are truncated to whole numbers and mirrored into the text
 * box, typed text is pushed back to the slider on Enter or focus loss, and the reset button
 * returns the slider to the default. The reset button is drawn at half opacity whenever the slider
 * sits on its default value.
 */
using Braveren.AppFramework.WPF;
using CyriRel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.Import.Source.PinnacleSource
{
    /// <summary>
    /// Interaction logic for PinnacleSourceVerticalSliderModel.xaml
    /// </summary>
    /// 
    public partial class PinnacleSourceVerticalSliderModel : UserControl
    {
        public int sliderDefaultValue { get; set; }

        public PinnacleSourceVerticalSliderModel()
        {
            InitializeComponent();

            // Handlers are wired only if all three named parts exist after InitializeComponent.
            if (slider != null && slider_Text != null && restButton != null)
            {
                slider.ValueChanged += OnSliderChanged;
                slider_Text.GotFocus += OnSliderTextGotFocus;
                slider_Text.LostFocus += OnSliderTextChanged;
                slider_Text.KeyDown += OnSliderText_KeyDown;
                slider_Text.PreviewTextInput += OnSliderText_PreviewTextInput;
                restButton.Click += OnSliderReset;
            }

        }

        public void InitSlider(DeviceParameter parameter)
        {
            // For an unsupported parameter the slider is only disabled; its range and value stay
            // as they were, but the default is still taken over below.
            if (parameter.NotSupported)
            {
                slider.IsEnabled = false;
            }
            else
            {
                slider.IsEnabled = true;
                slider.Minimum = parameter.Min;
                slider.Maximum = parameter.Max;
                slider.SmallChange = parameter.Step;
                slider.LargeChange = parameter.Step * 10;
                slider.Value = parameter.Value;
            }

            sliderDefaultValue = parameter.Default;
            if(slider.Value == sliderDefaultValue)
            {
                restButton.Opacity = 0.5;
            }
            else
            {
                restButton.Opacity = 1;
            }

        }

        private void OnSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Assigning the truncated value raises ValueChanged once more, which then finds a
            // whole number and changes nothing; a drag to 3.7 ends at 3.
            slider.Value = (int)slider.Value;
            slider_Text.Text = slider.Value.ToString();

            if (slider.Value == sliderDefaultValue)
            {
                restButton.Opacity = 0.5;
            }
            else
            {
                restButton.Opacity = 1;
            }
        }

        private void OnSliderTextGotFocus(object sender, RoutedEventArgs e)
        {
            slider_Text.SelectAll();
        }

        private void OnSliderTextChanged(object sender, RoutedEventArgs e)
        {
            double textValue = 0;
            // Accepted only if the text parses, its truncated value lies within the slider range
            // and it differs from the current value: with range 0 to 100 and value 5, "42.9" moves
            // the slider to 42, while "150", "abc" or "5.9" restore the text to "5".
            if(double.TryParse(slider_Text.Text, out textValue) && (int)textValue >= slider.Minimum && (int) textValue <= slider.Maximum && (int)textValue != slider.Value)
            {
                slider.Value = (int)textValue;
            }
            else
            {
                //Tried to set slider out of bounds or just typed words
                slider_Text.Text = ((int)slider.Value).ToString();
            }
        }

        private void OnSliderText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                OnSliderTextChanged(sender, e);
            }

            // Space is swallowed so it cannot enter the box.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void OnSliderText_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!isNumberic(e.Text))
                e.Handled = true;
            else
                e.Handled = false;
        }


        /// <summary>
        /// A single leading minus sign is dropped, then every remaining character must be a digit,
        /// so "-12" passes and "1.5" fails; a null or empty string fails, while a lone "-" passes
        /// because nothing is left to check.
        /// </summary>
        public static bool isNumberic(string _string)
        {
            if (string.IsNullOrEmpty(_string)) return false;

            if (_string[0] == '-') _string = _string.Remove(0, 1); // Reomve the first -

            foreach (char _char in _string)
            {
                if (!char.IsNumber(_char)) return false;
            }
            return true;
        }
        /// <summary>
        /// Lets a paste through only when it carries a string that passes isNumberic; pastes of
        /// non-text data are cancelled as well.
        /// </summary>
        private void OnSliderText_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string _text = (string)e.DataObject.GetData(typeof(string));
                if (!isNumberic(_text))
                    e.CancelCommand();
            }
            else e.CancelCommand();
        }


        private void OnSliderReset(object sender, RoutedEventArgs e)
        {
            slider.Value = (int)sliderDefaultValue;
            slider_Text.Text = sliderDefaultValue.ToString();
        }

        private void UpDown_Click(object sender, RoutedEventArgs e)
        {
            var stateButton = sender as StateButton;
            if (stateButton == null || slider == null)
            {
                return;
            }
            // The buttons are told apart by their element names; each click moves the slider by 1,
            // and the slider keeps the result within its range.
            if (stateButton.Name == "UpButton")
            {
                slider.Value += 1;
            }
            else if (stateButton.Name == "DownButton")
            {
                slider.Value -= 1;
            }
        }
    }
}
