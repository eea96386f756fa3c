/*
 * Code-behind for the stop-motion settings panel, which is bound to a StopMotionSettingsModel
 * through its DataContext. The panel is visible only while the model's current device is a
 * stop-motion MediaDevice. Visibility is re-evaluated whenever the shared
 * ImportControlPanelAdapter raises PropertyChanged or the device changer finishes a change. The
 * image-duration text box is filtered on every keystroke, and ImageDurationString keeps the last
 * accepted text so that invalid input can be reverted. The value is committed to the model's
 * ImageDuration when the box loses focus, and pressing Enter forces that by moving focus away.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.StopMotionSettings
{
	/// <summary>
	/// Interaction logic for StopMotionSettingsControl
	/// </summary>
	public partial class StopMotionSettingsControl
	{
        /// <summary>
        /// DataContextChanged is hooked before InitializeComponent, so a DataContext assigned
        /// during initialization is also seen; the adapter subscription is removed again in
        /// OnUnloaded.
        /// </summary>
        public StopMotionSettingsControl()
        {
            this.Unloaded += OnUnloaded;
            this.DataContextChanged += this.OnDataContextChange;
            InitializeComponent();
            ImportControlPanelAdapter.Instance.PropertyChanged += OnControlPanelPropertyChanged;
        }

        public string ImageDurationString { get; set; }

        /// <summary>
        /// Removing the handler before adding it again keeps a single subscription when the
        /// constructor has already added one or the control is loaded again. The box is seeded from
        /// the model before the model is told the control is loaded, is given its back-reference
        /// and opens the project, which requires the DataContext to be a StopMotionSettingsModel at
        /// this point.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ImportControlPanelAdapter.Instance.PropertyChanged -= OnControlPanelPropertyChanged;
            ImportControlPanelAdapter.Instance.PropertyChanged += OnControlPanelPropertyChanged;
            this.UpdateControlVisibility();
            ImageDurationString = this.model.ImageDuration.ToString();
            ImageDurationInputTextBox.Text = this.model.ImageDuration.ToString();
            this.model.OnControlLoaded(false);
            this.model.control = this;
            this.model.OpenStopMotionProject();
        }

        /// <summary>
        /// Detaching here matters because the adapter is a shared instance whose event would
        /// otherwise keep this control reachable after unload.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ImportControlPanelAdapter.Instance.PropertyChanged -= OnControlPanelPropertyChanged;
            ( this.DataContext as StopMotionSettingsModel ).CurrentDeviceChanger.CurrentDeviceEndChange -= OnCurrentDeviceEndChange;
        }

        private void OnControlPanelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateControlVisibility();
        }

	    /// <summary>
	    /// The panel is collapsed when there is no model, no changer or no current device. A
	    /// current device that is not a MediaDevice makes the as-cast yield null, so it stays
	    /// collapsed as well.
	    /// </summary>
	    private void UpdateControlVisibility()
	    {
		    var visibility = Visibility.Collapsed;

		    if (!( this.DataContext is StopMotionSettingsModel ) ||
			    (this.DataContext as StopMotionSettingsModel).CurrentDeviceChanger == null ||
			    (this.DataContext as StopMotionSettingsModel).CurrentDeviceChanger.CurrentDevice == null)
		    {
			    this.Visibility = Visibility.Collapsed;
			    return;
		    }

		    var device = ( this.DataContext as StopMotionSettingsModel ).CurrentDeviceChanger.CurrentDevice as MediaDevice;
		    if (device != null && device.Type == DeviceType.StopMotion)
		    {
			    visibility = Visibility.Visible;
		    }

		    this.Visibility = visibility;
	    }

	    private void OnCurrentDeviceEndChange(object sender, EventArgs e)
	    {
			this.UpdateControlVisibility();
		}

		/// <summary>
		/// Moves the end-of-change subscription from the previous model to the new one, so that
		/// only the current model's device changes drive visibility.
		/// </summary>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The subscription is removed from the previous model held in e.OldValue.
			if (e.OldValue is StopMotionSettingsModel )
			{
				(e.OldValue as StopMotionSettingsModel).CurrentDeviceChanger.CurrentDeviceEndChange -= OnCurrentDeviceEndChange;
			}

			if (this.DataContext is StopMotionSettingsModel)
			{
				( this.DataContext as StopMotionSettingsModel ).CurrentDeviceChanger.CurrentDeviceEndChange += OnCurrentDeviceEndChange;
			}
		}



        /// <summary>
        /// Empty text, or text that parses to zero (for example "000"), reverts the box to the
        /// model's current value. The empty check comes first because Convert.ToInt32 would throw
        /// on an empty string. TextChanged has already limited the text to digits and seven
        /// significant digits, so the parse fits in an Int32.
        /// </summary>
        private void ImageDurationInputTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            StopMotionSettingsModel model = this.DataContext as StopMotionSettingsModel;
            if (this.ImageDurationInputTextBox.Text == string.Empty || Convert.ToInt32(this.ImageDurationInputTextBox.Text) == 0)
            {
                this.ImageDurationString = model.ImageDuration.ToString();
                this.ImageDurationInputTextBox.Text = model.ImageDuration.ToString();
            }
            else
            {
                model.ImageDuration = Convert.ToInt32(this.ImageDurationInputTextBox.Text);
            }
        }

        /// <summary>
        /// The pattern accepts only digits or an empty string, and any other text is replaced with
        /// the last accepted text. Leading zeros are ignored for the length limit, so "00012345678"
        /// trims to eight digits and is replaced with "9999999". Assigning Text here raises
        /// TextChanged again, but the new text passes the checks, so the handler does not recurse
        /// further.
        /// </summary>
        private void ImageDurationInputTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Regex.IsMatch(this.ImageDurationInputTextBox.Text, @"^(\d)*$"))
            {
                if (this.ImageDurationInputTextBox.Text.TrimStart("0".ToArray()).Length <= 7)
                {
                    this.ImageDurationString = this.ImageDurationInputTextBox.Text;
                }
                else
                {
                    this.ImageDurationInputTextBox.Text = this.ImageDurationString = "9999999";
                }
            }
            else
            {
                this.ImageDurationInputTextBox.Text = ImageDurationString;
            }
        }

        public void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Subscribes only when the new DataContext is a StopMotionSettingsModel; other values are
        /// ignored.
        /// </summary>
        private void OnDataContextChange(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(e.NewValue is StopMotionSettingsModel model))
                return;

            model.PropertyChanged += this.OnModelPropertyChanged;
        }

        /// <summary>
        /// Updates ImageDurationString together with the text, so a later invalid edit reverts to
        /// the model's value rather than to older text.
        /// </summary>
        public void FreshImageDuration()
        {
            this.ImageDurationString = this.model.ImageDuration.ToString();
            this.ImageDurationInputTextBox.Text = this.model.ImageDuration.ToString();
        }

        /// <summary>
        /// Null whenever the DataContext is not a StopMotionSettingsModel.
        /// </summary>
        private StopMotionSettingsModel model
        {
            get
            {
                return this.DataContext as StopMotionSettingsModel;
            }
        }

        /// <summary>
        /// Measures the width, in device-independent units, of content rendered in the label's font
        /// family, style, weight, stretch and size. The brush has no effect on the width.
        /// </summary>
        private double GetLabelTextPixel(Label label,string content)
        {
            Typeface typeface = new Typeface(label.FontFamily, label.FontStyle, label.FontWeight, label.FontStretch);
            FormattedText formattedText = new FormattedText(content, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, label.FontSize, Brushes.Black);
            return formattedText.Width;
        }

        private double _speedValueIncreaceStep = 0.1;

        /// <summary>
        /// Enter moves logical focus to the nearest focusable ancestor within the text box's focus
        /// scope, so the box loses focus and LostFocus commits the value. If no ancestor is
        /// focusable, the focused element of that scope is set to null.
        /// </summary>
        private void ImageDurationInputTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                if (e.Key == Key.Return)
                {
                    FrameworkElement el = (FrameworkElement)tb.Parent;
                    while (el != null && !el.Focusable)
                        el = (FrameworkElement)el.Parent;

                    FocusManager.SetFocusedElement(FocusManager.GetFocusScope(tb), el);
                }
            }
        }

        /// <summary>
        /// When keyboard focus leaves without landing on another element, logical focus is moved to
        /// an ancestor in the same way, so that the box does not keep logical focus.
        /// </summary>
        private void ImageDurationInputTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                if (e.NewFocus == null)
                {
                    FrameworkElement el = (FrameworkElement)tb.Parent;
                    while (el != null && !el.Focusable)
                        el = (FrameworkElement)el.Parent;

                    FocusManager.SetFocusedElement(FocusManager.GetFocusScope(tb), el);
                }
            }
        }
    }
}
