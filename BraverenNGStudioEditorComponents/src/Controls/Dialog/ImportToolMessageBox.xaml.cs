/*
 * A dialog window that shows a title and a message and closes with a nullable result: true for Yes
 * or OK, false for No, and null for Close. IsChoosingMode switches between a Yes/No pair and a
 * single OK button, and the constructor starts with the single OK button. Pressing the left mouse
 * button on the top grid drags the window.
 */
using System.Windows;
using System.Windows.Input;
using Braveren.LocalizationTools;

namespace Braveren.NGStudio.EditorComponents.Import.Controls.Dialog
{
    public partial class ImportToolMessageBox : Window
    {
        private bool _isChoosingMode;

        public ImportToolMessageBox(string title, string text)
        {
            InitializeComponent();
            _noButton.Content = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Controls.Dialog.ImportToolMessageBox.NO");
            _yesButton.Content = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Controls.Dialog.ImportToolMessageBox.YES");
            _titleLabel.Text = title;
            _messageTextBlock.Text = text;
            IsChoosingMode = false;
        }

        /// <summary>
        /// Write-only. True shows No beside Yes; false hides No and relabels Yes as OK.
        /// </summary>
        public bool IsChoosingMode
        {
            set
            {
                _isChoosingMode = value;
                if (_isChoosingMode)
                {
                    _noButton.Visibility = Visibility.Visible;
                    _yesButton.Content = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Controls.Dialog.ImportToolMessageBox.YES");
                }
                else
                {
                    _noButton.Visibility = Visibility.Collapsed;
                    _yesButton.Content = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Controls.Dialog.ImportToolMessageBox.OK");
                }
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            // In WPF, setting DialogResult works only on a window opened with ShowDialog. A null
            // result distinguishes closing the window from answering No.
            DialogResult = null;
            Close();
        }

        private void OnYesClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void OnTopGridMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button held down, which this handler's event
            // guarantees.
            DragMove();
        }

        private void OnNoClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
