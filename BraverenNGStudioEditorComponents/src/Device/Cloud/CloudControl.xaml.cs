namespace Braveren.NGStudio.EditorComponents.Import.Device.Cloud
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CloudControl.xaml
    /// </summary>
    public partial class CloudControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloudControl"/> class.
        /// </summary>
        public CloudControl()
        {
            // Builds the WebBrowser element declared in the XAML. The control adds no behavior of
            // its own.
            this.InitializeComponent();
        }
    }
}
