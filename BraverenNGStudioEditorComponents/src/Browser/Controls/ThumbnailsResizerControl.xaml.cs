/*
 * Grows or shrinks the thumbnail-size slider in coarse steps from two buttons. Each step is one
 * fifteenth of the slider's range, and the result is clamped to the slider's limits.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Import.Browser.Controls
{
    /// <summary>
    /// Interaction logic for ThumbnailsResizerControl.xaml
    /// </summary>
    public partial class ThumbnailsResizerControl
    {
		#region Private properties
		
        private int _bigStepsCount = 15;
        /// <summary>
        /// With Minimum 50 and Maximum 200, the step is (200 - 50) / 15 = 10.
        /// </summary>
        private double BigSliderStep
        {
            get { 
				return (controlSizeSlider.Maximum - controlSizeSlider.Minimum) / _bigStepsCount; 
			}
        }

        private ImportSourceModel SourceModel
        {
            get { 
				return DataContext as ImportSourceModel; 
			}
        }
		#endregion

        #region Constructor

        public ThumbnailsResizerControl()
        {
            InitializeComponent();
        }
		
		#endregion
		
        #region Events

        private void OnMaxItemsButtonClicked(object sender, RoutedEventArgs e)
        {
            var x_new = controlSizeSlider.Value + BigSliderStep;
            // Value 195 plus a step of 10 gives 205, which is not below 200, so the value is set
            // to the Maximum of 200.
            controlSizeSlider.Value = (x_new < controlSizeSlider.Maximum) ? x_new : controlSizeSlider.Maximum;
        }

        private void OnMinItemsButtonClicked(object sender, RoutedEventArgs e)
        {
            var x_new = controlSizeSlider.Value - BigSliderStep;
            // This mirrors the other button: a result that is not above Minimum snaps to Minimum.
            controlSizeSlider.Value = (x_new > controlSizeSlider.Minimum) ? x_new : controlSizeSlider.Minimum;
        }
        #endregion

    }
}
