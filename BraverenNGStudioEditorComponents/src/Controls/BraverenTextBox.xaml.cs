/*
 * A TextBox that rejects edits not matching InputRegex by putting back the last accepted text and
 * the caret position; with no regex every text is accepted.
 */
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace Braveren.NGStudio.EditorComponents.Import.Controls
{
    public partial class BraverenTextBox : TextBox
    {
        // Variable to store the previous valid text
        private string _text;

        public BraverenTextBox()
        {
            this.InitializeComponent();
        }

        public Regex InputRegex { get; set; }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.InputRegex != null)
            {
                // Empty text is accepted even when the pattern needs characters, so the user can
                // always clear the box.
                if (this.InputRegex.IsMatch(Text) || Text == string.Empty)
                {
                    _text = Text;
                }
                else
                {
                    int prevSelectionStart = SelectionStart;

                    // Setting Text fires TextChanged again; the restored text was accepted before,
                    // so that call normally takes the accepting branch.
                    Text = _text;

                    // Restoring Text moves the caret, so the position saved after the rejected
                    // edit is put back.
                    SelectionStart = prevSelectionStart;
                    e.Handled = true;
                }
            }
            else
            {
                _text = Text;
            }
        }
    }


}
