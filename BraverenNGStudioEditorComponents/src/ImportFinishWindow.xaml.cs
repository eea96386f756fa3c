/*
 * Shows a modal dialog owned by the main window after an import. Run sets whether the Browse
 * button is visible. Browse opens the shared BrowsePath in Explorer. Both buttons close the dialog
 * with a true result.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Braveren.AppFramework.WPF;
namespace Braveren.NGStudio.EditorComponents.Import
{
    /// <summary>
    /// Interaction logic for ImportFinishWindow.xaml
    /// </summary>
    public partial class ImportFinishWindow : BraverenWindow
    {
        /// <summary>
        /// Static, so one path is shared by every instance. When it is empty, Browse only closes
        /// the dialog.
        /// </summary>
        public static string BrowsePath = string.Empty;

        public ImportFinishWindow()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
        }

        private void OkButton_Close(object sender, RoutedEventArgs e)
        { 
            // Setting DialogResult on a window shown with ShowDialog closes it.
            this.DialogResult = true;
        }

        private void OkButton_Browse(object sender, RoutedEventArgs e)
        {
            if (BrowsePath != string.Empty)
            {
                var theProcess = "explorer.exe";
                // The path is wrapped in quotes so Explorer receives a path with spaces as one
                // argument.
                Process.Start(theProcess, string.Format("\"{0}\"", BrowsePath));
            }
            this.DialogResult = true;
        }

        public static void Run(bool isImportCompleted)
        {
            ImportFinishWindow window = new ImportFinishWindow();
            // Browse is offered only when the import completed.
            window.ImportBtn.Visibility = isImportCompleted ? Visibility.Visible : Visibility.Collapsed;
            window.ShowDialog();
        }
    }
}
