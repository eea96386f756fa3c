/*
 * Code-behind for a source settings panel. The constructor fills the aspect ratio, video standard
 * and quality lists. Show and hide methods toggle the volume and balance widgets, and
 * ResetSettings hands off to the attached PinnacleSourceView. The view is a plain settable
 * property, so whoever creates the control must assign it before ResetSettings is called, or that
 * call fails with a null reference.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Controls;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.ElromexTools;
using CyriRel;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Import.Source.PinnacleSource
{
    /// <summary>
    /// Interaction logic for PinnacleSourceControl.xaml
    /// </summary>
    /// 
    public partial class PinnacleSourceControl : UserControl, IResetSettings
    {
        public PinnacleSourceView PinnacleSourceView { get; set; }

        public PinnacleSourceControl()
        {
            InitializeComponent();


            AspectRatioControl.Items.Add(AspectRatio.Normal);
            AspectRatioControl.Items.Add(AspectRatio.Wide);
            // Only the aspect ratio list gets an initial selection; the video standard and quality
            // lists start with nothing selected.
            AspectRatioControl.SelectedItem = AspectRatio.Normal;


            VideoStandardControl.Items.Add(VideoStandard.PAL);
            VideoStandardControl.Items.Add(VideoStandard.NTSC);
            VideoStandardControl.Items.Add(VideoStandard.SECAM);

            QualityControl.Items.Add(CyriRel.Quality.FillSize);
            QualityControl.Items.Add(CyriRel.Quality.QuarterSize);
            
        }

        public void HideVolumeControl()
        {
            _volumePath.Visibility = Visibility.Hidden;
            _volume.Visibility = Visibility.Hidden;
            _leftPath.Visibility = Visibility.Hidden;
            _rightPath.Visibility = Visibility.Hidden;
            // Hidden keeps the elements' layout space, so the grid column is also set to zero
            // width to remove the gap; ShowVolumeControl undoes this with a 1* width.
            volumeColumn.Width = new GridLength(0);


        }

        public void ShowVolumeControl()
        {
            _volumePath.Visibility = Visibility.Visible;
            _volume.Visibility = Visibility.Visible;
            _leftPath.Visibility = Visibility.Visible;
            _rightPath.Visibility = Visibility.Visible;
            volumeColumn.Width = new GridLength(1, GridUnitType.Star);
        }

        public void HideBalanceControl()
        {
            _balance.Visibility = Visibility.Hidden;
        }

        public void ShowBalanceControl()
        {
            _balance.Visibility = Visibility.Visible;
        }

        public void ResetSettings()
        {
            PinnacleSourceView.ResetSettings();
        }
    }
}
