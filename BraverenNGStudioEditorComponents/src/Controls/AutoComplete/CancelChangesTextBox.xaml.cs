/*
 * Wraps an inner text box so that typed text stays provisional until it is accepted or cancelled.
 * Text holds the last accepted value. Enter and loss of focus normalize the inner text with the
 * file-name utility, store it and raise the bubbling TextAccepted event. Escape puts the accepted
 * value back into the inner box. A mouse press anywhere in the host window moves focus away from
 * the text box when it has focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Controls.AutoComplete
{
    public partial class CancelChangesTextBox : UserControl
    {
        /// <summary>
        /// Bubbles, so an ancestor element can handle acceptance from several of these controls
        /// with one handler.
        /// </summary>
        public static readonly RoutedEvent TextAcceptedEvent = EventManager.RegisterRoutedEvent("TextAccepted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CancelChangesTextBox));

        public event RoutedEventHandler TextAccepted
        {
            add { AddHandler(TextAcceptedEvent, value); }
            remove { RemoveHandler(TextAcceptedEvent, value); }
        }

        public static readonly DependencyProperty BackgroundHintProperty = DependencyProperty.Register("BackgroundHint", typeof(string), typeof(CancelChangesTextBox), new FrameworkPropertyMetadata(string.Empty));

        [Localizability(LocalizationCategory.Text, Modifiability = Modifiability.Modifiable, Readability = Readability.Readable)]
        public string BackgroundHint
        {
            get { return (string)GetValue(BackgroundHintProperty); }
            set { SetValue(BackgroundHintProperty, value); }
        }

        private string _text = string.Empty;
        private Window _parentWindow;

        public CancelChangesTextBox()
        {
            InitializeComponent();
            // The empty string equals the initial _text, so this assignment does nothing.
            Text = string.Empty;
        }

        public int MaxLength
        {
            get { return this.edit.MaxLength; }
            set { if (value != this.edit.MaxLength) this.edit.MaxLength = value; }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                // Only a real change is pushed into the inner box, so assigning the current
                // accepted value again leaves what the user is typing untouched.
                if (_text != value)
                {
                    var oldText = _text;
                    _text = value;
                    OnTextChanged(oldText, _text);
                }
            }
        }

        public BraverenInfoTextBox TextBox
        {
            get { return this.edit; }
        }

        /// <summary>
        /// If the control gets the keyboard focus, the current text of the textbox is taken over
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Whatever the inner box shows on focus becomes the accepted value, which Escape later
            // restores.
            Text = this.edit.Text;
        }

        /// <summary>
        /// if the textbox loose the focus, the text will be accepted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AcceptText();
        }

        private void OnTextChanged(string prevText, string newText)
        {
            this.edit.Text = newText;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                {
                    AcceptText();
                    // Selecting everything after acceptance lets the next keystroke replace the
                    // whole value.
                    this.edit.SelectAll();
                    break;
                }
                case Key.Escape:
                {
                    CancelChanges();
                    break;
                }
                case Key.Tab:
                case Key.Up:
                {
                    // Tab and Up are listed but do nothing.
                    break;
                }
            }
        }

        private void AcceptText()
        {
            // Normalizing happens before storing, so the box and Text hold the same normalized
            // form. The event is raised even when the text did not change.
            this.edit.Text = FileNameUtils.Normalize(this.edit.Text);
            Text = this.edit.Text;
            RoutedEventArgs e = new RoutedEventArgs(TextAcceptedEvent);
            RaiseEvent(e);             
        }

        private void CancelChanges()
        {
            // The box is rewritten only when it differs from the accepted value.
            if (!this.edit.Text.Equals(Text))
            {
                this.edit.Text = Text;
            }
        }

        private void textBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {            
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            _parentWindow = Window.GetWindow(this);
            _parentWindow.MouseDown += OnParentWindowMouseDown;
        }

        private void OnParentWindowMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Focus moves to the first focusable element of the window, which takes it away from
            // the text box.
            if (this.TextBox.IsFocused || this.TextBox.IsKeyboardFocused)
            {
                _parentWindow.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }
        }
    }
}
