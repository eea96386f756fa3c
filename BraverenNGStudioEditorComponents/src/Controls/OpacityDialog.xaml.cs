/*
 * Modal dialog that edits two import browser settings, image opacity and visible image count, with
 * two sliders. DisplayDialog opens a new window seeded from a FramePreviewControl data context. OK
 * writes both slider values to ISettings under ImportBrowser and closes; any other close puts the
 * sliders back to the seeded values.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.Layout;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Braveren.NGStudio.EditorComponents.Import.Controls
{
    /// <summary>
    /// Interaction logic for OpacityDialog.xaml
    /// </summary>
    public partial class OpacityDialog : BraverenWindow, System.ComponentModel.INotifyPropertyChanged
    {
        private static OpacityDialog _instance = new OpacityDialog();

        public static OpacityDialog Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// These hold the values captured when the dialog opened, and the Closing handler restores
        /// the sliders to them unless OK was pressed.
        /// </summary>
        public double ImagesOpacity { get; set; }
        public double VisibleImagesCount { get; set; }

        private bool _isSave;

        public OpacityDialog()
        {
            InitializeComponent();
            _isSave = false;
        }

        public void DisplayDialog()
        {
            // Each call shows a new window owned by the main window that shares this instance's
            // DataContext, so the caller's DataContext decides what is edited. If that DataContext
            // is not a FramePreviewControl, both seed values stay 0.
            OpacityDialog opacityDialog = new OpacityDialog();
            if (DataContext is FramePreviewControl) 
            {
                var framePreviewControlDataContext = DataContext as FramePreviewControl;
                if (framePreviewControlDataContext != null)
                {
                    opacityDialog.ImagesOpacity = framePreviewControlDataContext.ImagesOpacity;
                    opacityDialog.VisibleImagesCount = framePreviewControlDataContext.VisibleImagesCount;
                }
            }
            
            opacityDialog.Owner = Application.Current.MainWindow;
            opacityDialog.DataContext = DataContext;
            opacityDialog.ShowDialog();
        }

        private void SetDefaultParameters()
        {
            // Reset only moves the sliders, and nothing is saved until OK.
            _slider.Value = 0.2;
            _bottomSlider.Value = 2;
        }

        private void OnResetSettingsBtnClick(object sender, RoutedEventArgs e)
        {
            SetDefaultParameters();
        }

        private void OpacityDialogOK_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before Close so that the Closing handler keeps the chosen values.
            _isSave = true;
            SaveSliderValue();
            this.Close();
        }

        private void OpacityDialogCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OpacityDialog_Closing(object sender, CancelEventArgs e)
        {
            if (!_isSave)
            {
              _slider.Value = ImagesOpacity ;
              _bottomSlider.Value = VisibleImagesCount;
            }
        }

        private void SaveSliderValue()
        {
            // When no ISettings service is registered, the values are not persisted and no error
            // is raised.
            var settings = PublicInterface.Get<ISettings>();
            if (settings != null)
            {
                settings.WriteSettingDouble("ImportBrowser", "ImagesOpacity", _slider.Value);
                settings.WriteSettingDouble("ImportBrowser", "VisibleImagesCount", _bottomSlider.Value);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
