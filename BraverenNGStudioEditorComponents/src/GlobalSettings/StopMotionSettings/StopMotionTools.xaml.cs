/*
 * Provides the stop-motion tool panel, whose DataContext is expected to be a
 * StopMotionSettingsModel. The panel is visible only while the model's current device is a
 * StopMotion device, and it rechecks this on load and whenever the ImportControlPanelAdapter
 * singleton raises PropertyChanged. Buttons toggle the ruler, concentric-circle and arrow tools,
 * which exclude one another, or step the speed; afterwards the speed tooltip and label are
 * refreshed from the model. When a new model is assigned, the panel hooks its PropertyChanged to
 * follow "Speed", shows placeholder speed texts and calls ResetValue on the model.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;


namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.StopMotionSettings
{
    /// <summary>
    /// StopMotionTools.xaml
    /// </summary>
    public partial class StopMotionTools : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        public StopMotionTools()
        {
            // The event handlers are attached before InitializeComponent, so the first DataContext
            // assignment still reaches OnDataContextChange.
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
            this.DataContextChanged += OnDataContextChange;
            InitializeComponent();

            ImportControlPanelAdapter.Instance.PropertyChanged += OnControlPanelPropertyChanged;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler before adding it leaves exactly one subscription from this
            // control, even though the constructor has already subscribed and the control may be
            // loaded again after an unload.
            ImportControlPanelAdapter.Instance.PropertyChanged -= OnControlPanelPropertyChanged;
            ImportControlPanelAdapter.Instance.PropertyChanged += OnControlPanelPropertyChanged;
            this.UpdateControlVisibility();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {

            // While the control is unloaded the singleton no longer calls into it; OnLoaded
            // subscribes again.
            ImportControlPanelAdapter.Instance.PropertyChanged -= OnControlPanelPropertyChanged;
            (DataContext as StopMotionSettingsModel).CurrentDeviceChanger.CurrentDeviceEndChange -= OnCurrentDeviceEndChange;
        }


        private void OnControlPanelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateControlVisibility();
        }

        /// <summary>
        /// The panel is collapsed unless all of these hold: the DataContext is a
        /// StopMotionSettingsModel, its CurrentDeviceChanger is set, and that changer's
        /// CurrentDevice has type StopMotion. For example, a loaded device of any other type leaves
        /// it Collapsed.
        /// </summary>
        private void UpdateControlVisibility()
        {
            System.Windows.Visibility newVisibility = System.Windows.Visibility.Collapsed;
            if (!(this.DataContext is StopMotionSettingsModel) || (this.DataContext as StopMotionSettingsModel).CurrentDeviceChanger == null || (this.DataContext as StopMotionSettingsModel).CurrentDeviceChanger.CurrentDevice == null)
            {
                this.Visibility = Visibility.Collapsed;
                return;
            }

            MediaDevice currentDevice = (this.DataContext as StopMotionSettingsModel).CurrentDeviceChanger.CurrentDevice;

            if (currentDevice != null && currentDevice.Type == Api.Import.DeviceManagement.DeviceType.StopMotion)
            {
                newVisibility = Visibility.Visible;

            }

            Visibility = newVisibility;
        }

        private void OnCurrentDeviceEndChange(object sender, EventArgs e)
        {
            this.UpdateControlVisibility();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is StopMotionSettingsModel)
            {
                (this.DataContext as StopMotionSettingsModel).CurrentDeviceChanger.CurrentDeviceEndChange -= OnCurrentDeviceEndChange;
            }

            if (this.DataContext is StopMotionSettingsModel)
            {
                (this.DataContext as StopMotionSettingsModel).CurrentDeviceChanger.CurrentDeviceEndChange += OnCurrentDeviceEndChange;
            }
        }


        /// <summary>
        /// Only the "Speed" property refreshes the combo tooltip; other property names are ignored.
        /// </summary>
        public void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Speed")
            {
                SpeedCombo.ToolTip = model.GetSpeedTooltip();
            }

        }

        private void OnDataContextChange(object sender, DependencyPropertyChangedEventArgs e)
        {

            StopMotionSettingsModel stopMotionToolsModel = e.NewValue as StopMotionSettingsModel;
            // A null or non-model DataContext leaves the labels and tooltips as they are.
            if (stopMotionToolsModel == null)
            {
                return;
            }
            stopMotionToolsModel.PropertyChanged += OnModelPropertyChanged;

            // The placeholder tooltip and label are set before ResetValue, so they are already in
            // place when the model raises change events during the reset.
            SpeedCombo.ToolTip = string.Format(StringTranslator.GetString("ImportComponent.StopmotionSettings.SpeedTooltipNull"), new object[0]);


            string speedLabel = StringTranslator.GetString("ImportComponent.StopmotionSettings.SpeedLabelNull"); ;
            SpeedLabel.Content = speedLabel;
            SpeedLabel.ToolTip = speedLabel;
            stopMotionToolsModel.ResetValue();
        }

        private void OnButtonClicked(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button))
            {
                return;
            }

            // Buttons are told apart by their Name, so a Name in the markup must match these
            // strings exactly.
            if ((sender as Button).Name == "Ruler")
            {
                this.model.RulerState = !this.model.RulerState;
                // Turning one tool on clears the other two, so after any button press this method
                // has left at most one of the three states true.
                if (this.model.RulerState)
                {
                    this.model.ConcentricCirclesState = false;
                    this.model.ToolArrowState = false;
                }

                var ssModel = model.GetStopMotionModel();
                // ShapeType is changed only when no stop-motion model exists, ShowFocus is 0, or
                // AfState plus MfState is 0. For example, AfState 0 and MfState 0 give 0 and the
                // shape is reset; otherwise it stays as it was. For the ruler the shape becomes
                // Pointer whether the ruler is switched on or off.
                if (ssModel == null || ssModel.ShowFocus == 0 || ssModel.AfState + ssModel.MfState == 0)
                {
                    this.model.ShapeType = ToolType.Pointer;
                }
            }
            else if ((sender as Button).Name == "ConcentricCircles")
            {
                this.model.ConcentricCirclesState = !this.model.ConcentricCirclesState;
                if (this.model.ConcentricCirclesState)
                {
                    this.model.RulerState = false;
                    this.model.ToolArrowState = false;
                }

                var ssModel = model.GetStopMotionModel();
                if (ssModel == null || ssModel.ShowFocus == 0 || ssModel.AfState + ssModel.MfState == 0)
                {
                    // With circles switched on the shape becomes ConcentricCircles; switching them
                    // off returns it to Pointer.
                    this.model.ShapeType = this.model.ConcentricCirclesState ? ToolType.ConcentricCircles : ToolType.Pointer;
                }
            }
            else if ((sender as Button).Name == "ToolArrow")
            {
                this.model.ToolArrowState = !this.model.ToolArrowState;
                if (this.model.ToolArrowState)
                {
                    this.model.RulerState = false;
                    this.model.ConcentricCirclesState = false;
                }

                var ssModel = model.GetStopMotionModel();
                if (ssModel == null || ssModel.ShowFocus == 0 || ssModel.AfState + ssModel.MfState == 0)
                {
                    // With the arrow switched on the shape becomes ArrowLine; switching it off
                    // returns it to Pointer.
                    this.model.ShapeType = this.model.ToolArrowState ? ToolType.ArrowLine : ToolType.Pointer;
                }
            }
            else if ((sender as Button).Name == "Minus")
            {
                this.model.DecreaceSpeed();
            }
            else if ((sender as Button).Name == "Plus")
            {
                this.model.IncreaceSpeed();
            }

            // The refresh runs after every button, including one with an unrecognised name, so the
            // speed texts always reflect the model's current values.
            this.SpeedCombo.ToolTip = model.GetSpeedTooltip();
            string content = model.GetSpeedLabel();
            SetSpeedLable(content);
            SpeedLabel.ToolTip = content;
        }

        #region private method
        /// <summary>
        /// Returns null when the DataContext is not a StopMotionSettingsModel.
        /// </summary>
        private StopMotionSettingsModel model
        {
            get
            {
                return this.DataContext as StopMotionSettingsModel;
            }
        }

        private void SetSpeedLable(string content)
        {
            SpeedLabel.Content = content;
        }

        /// <summary>
        /// Measures the width of the content in the label's own font family, style, weight, stretch
        /// and size, laid out left to right in the current culture, and returns it in
        /// device-independent units.
        /// </summary>
        private double GetLabelTextPixel(Label label, String content)
        {
            Typeface typeface = new Typeface(label.FontFamily, label.FontStyle, label.FontWeight, label.FontStretch);
            FormattedText formattedText = new FormattedText(content, System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, typeface, label.FontSize, Brushes.Black);
            return formattedText.Width;
        }
        #endregion
    }
}
