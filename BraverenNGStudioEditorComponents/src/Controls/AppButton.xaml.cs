/*
 * Code-behind for a user control that loads its XAML-defined content in its constructor and holds
 * the handler for its main button's click.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Import.Controls
{
    /// <summary>
    /// Interaction logic for AppButton.xaml
    /// </summary>
    public partial class AppButton : System.Windows.Controls.UserControl
    {
        public AppButton()
        {
            InitializeComponent();
        }

        private void OnMainButtonClick(object sender, RoutedEventArgs e)
        {
        }
    }
}
