/*
 * Popup content for scene detection, made up of four radio buttons that choose the method and a
 * combo of intervals in seconds, laid out in the first four rows of a grid. Row heights hold the
 * supported-method set: a row at height 25 is shown and counts as supported, a row at 0 is hidden,
 * and row i stands for the method whose numeric value is i + 1. Initialize and Reset set the rows,
 * LoadSettings pushes a method and interval into the controls, and Collect reads them back into a
 * new SceneDetectionSettings. Any button click or combo change asks the owning ScenedetectionView
 * to write the collected settings to the device.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using Braveren.NGStudio.EditorComponents.Import.CaptureManagement;
using Braveren.NGStudio.EditorComponents.Import.Controls;
using Braveren.NGStudio.Api.CyriRel;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.Scenedetection
{
    /// <summary>
    /// Interaction logic for ScenedetectionControl.xaml
    /// </summary>
    public partial class ScenedetectionControl : UserControl, IResetSettings
    {
        public ScenedetectionView ScenedetectionView { get; set; }
        /// <summary>
        /// Interval choices in seconds; the combo index is a position in this list, so LoadSettings
        /// and Collect translate through it.
        /// </summary>
        private List<int> _intervals = new List<int> { 5, 10, 20, 30, 60, 120, 300, 600 };
                        
        public ScenedetectionControl()
        {
            InitializeComponent();
            foreach (int interval in _intervals)
            {
                _secondsCombo.Items.Add(interval);
            }
        }

        public void Initialize(SceneDetectionSettings settings)
        {
            // All four rows are hidden first, so only the methods listed in settings end up
            // visible.
            for (int i = 0; i < 4; i++)
            {
                _grid.RowDefinitions[i].Height = new GridLength(0);
            }

            foreach (SceneDetectMethod method in settings.SupportedMethods)
            {
                // Methods map to rows by value: value v uses row v - 1, so value 3 uses row 2.
                int index = (int)method - 1;
                _grid.RowDefinitions[index].Height = new GridLength(25);
            }
        }

        /// <summary>
        /// Shows all four rows again, a state that Collect reads as every method being supported.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < 4; i++)
            {
                _grid.RowDefinitions[i].Height = new GridLength(25);
            }
        }

        public void LoadSettings(SceneDetectionSettings settings)
        {
            SetMethod(settings.Method);

            int index = _intervals.IndexOf(settings.Interval);
            // An interval not found in the list falls back to index 2, which is 20 seconds.
            if (index < 0)
                index = 2;

            _secondsCombo.SelectedIndex = index;
        }

        public SceneDetectionSettings Collect()
        {
            SceneDetectionSettings settings = new SceneDetectionSettings();

            for (int i = 0; i < 4; i++)
            {
                // A row counts as supported only at exactly height 25, the value Initialize and
                // Reset use.
                if (_grid.RowDefinitions[i].Height == new GridLength(25))
                    settings.SupportedMethods.Add((SceneDetectMethod)i + 1);
            }

            // The checks run in order, so a later checked button overrides an earlier one; with no
            // button checked, Method keeps whatever a new SceneDetectionSettings holds.
            if (_timeButton.IsChecked == true)
                settings.Method = SceneDetectMethod.TimeFull;

            if (_contentButton.IsChecked == true)
                settings.Method = SceneDetectMethod.Content;

            if (_intervalButton.IsChecked == true)
                settings.Method = SceneDetectMethod.Interval;

            if (_manualButton.IsChecked == true)
                settings.Method = SceneDetectMethod.Manual;

            // A disabled control, as left when the switcher is OFF, reports None whichever button
            // is checked.
            if (!IsEnabled)
                settings.Method = SceneDetectMethod.None;

            // With nothing selected in the combo, Interval keeps the new object's value.
            if (_secondsCombo.SelectedIndex >= 0)
                settings.Interval = _intervals[_secondsCombo.SelectedIndex];

            return settings;
        }

        private void SetMethod(SceneDetectMethod method)
        {
            // Any other method, including None, leaves the buttons as they are.
            switch (method)
            {
                case SceneDetectMethod.TimeFull:
                    _timeButton.IsChecked = true;
                    break;

                case SceneDetectMethod.Content:
                    _contentButton.IsChecked = true;
                    break;

                case SceneDetectMethod.Interval:
                    _intervalButton.IsChecked = true;
                    break;

                case SceneDetectMethod.Manual:
                    _manualButton.IsChecked = true;
                    break;
            }
        }

        public void ResetSettings()
        {
            ScenedetectionView.ResetSettings();
        }

        #region event handler
        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            SetSettings();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetSettings();
        }

        private void SetSettings()
        {
            // ScenedetectionView is assigned by the view's Initialize; until then, changes are not
            // forwarded.
            if (ScenedetectionView != null)
                ScenedetectionView.SetSettingsToDevice();
        }
        #endregion
    }
}
