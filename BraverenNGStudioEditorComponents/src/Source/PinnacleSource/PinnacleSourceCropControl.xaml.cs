/*
 * Crop control with no logic beyond its XAML content and a settable reference to its
 * PinnacleSourceCropView.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Import.Source.PinnacleSource
{
    public partial class PinnacleSourceCropControl : UserControl
    {
        public PinnacleSourceCropControl()
        {
            InitializeComponent();
        }

        public PinnacleSourceCropView PinnacleSourceCropView { get; set; }
    }
}
