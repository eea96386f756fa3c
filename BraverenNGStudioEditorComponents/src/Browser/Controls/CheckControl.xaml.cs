using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Import.Browser.Controls
{
    /// <summary>
    /// Check all and uncheck all buttons for the items the browser shows; the buttons run the
    /// source model's commands.
    /// </summary>
    public partial class CheckControl : UserControl
    {
        public CheckControl()
        {
            InitializeComponent();
        }
    }
}
