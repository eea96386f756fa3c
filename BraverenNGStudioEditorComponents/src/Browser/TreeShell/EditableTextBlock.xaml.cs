/*
 * Provides a text block that switches to an in-place text box for editing, plus an attached
 * behaviour that scrolls a selected tree item into view. Setting IsInEditMode to true saves the
 * current Text. Setting it to false, through Return, Escape or lost focus, raises TextAccepted
 * with the text box contents. The text box is captured in its Loaded handler, which must run
 * before TextAccepted can fire. TreeViewItemBehavior hooks or unhooks each item's Selected event
 * as its attached flag changes.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell
{
    /// <summary>
    /// control to edit a single line text box
    /// </summary>
    public partial class EditableTextBlock : UserControl
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock),
                new PropertyMetadata(string.Empty));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditableTextBlock),
                new PropertyMetadata(false, new PropertyChangedCallback(IsInEditModeChangedCallback)));

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        private static void IsInEditModeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditableTextBlock etb = d as EditableTextBlock;
            if (etb != null)
            {
                // Entering edit mode saves Text so Escape can restore it. Leaving raises
                // TextAccepted every time, even after Escape, in which case Text has already been
                // restored.
                if (etb.IsInEditMode)
                {
                    etb._oldText = etb.Text;
                }
                else
                {
                    etb.RaiseTextAccepted();
                }
            }
        }

        public string TextFormat
        {
            get { return (string)GetValue(TextFormatProperty); }
            set
            {
                // Only assignments through this wrapper turn an empty format into "{0}"; values
                // set through SetValue or bindings bypass it.
                if (value == string.Empty)
                    value = "{0}";

                SetValue(TextFormatProperty, value);
            }
        }

        public static readonly DependencyProperty TextFormatProperty =
            DependencyProperty.Register("TextFormat", typeof(string), typeof(EditableTextBlock),
                new PropertyMetadata("{0}"));

        /// <summary>
        /// Example: TextFormat "Name: {0}" with Text "A" gives "Name: A". A format that refers to
        /// {1} makes string.Format throw FormatException.
        /// </summary>
        public string FormattedText { get { return string.Format(TextFormat, Text); } }

        public EditableTextBlock()
        {
            InitializeComponent();
            this.Focusable = true;
            // Clearing FocusVisualStyle removes the default focus rectangle while the control
            // stays focusable.
            this.FocusVisualStyle = null;
        }

        private string _oldText;

        private TextBox _textBox;

        public event EventHandlerT<string> TextAccepted;

        private void RaiseTextAccepted()
        {
            // No event is raised until the text box has loaded at least once.
            if (TextAccepted != null && _textBox != null)
                TextAccepted(_textBox.Text);
        }

        private void OnTextBoxLoaded(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                _textBox = tb;

                // Focusing and selecting all means the first keystroke replaces the whole text.
                _textBox.Focus();
                _textBox.SelectAll();
            }
        }

        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            IsInEditMode = false;
        }

        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (IsInEditMode)
            {
                // Keypad plus and minus are inserted by hand and marked handled, so nothing
                // further processes those keys. Example: Text "ab12" with caret 2 and "12"
                // selected becomes "ab" after the removal, then "ab+" after the insert, with the
                // caret moved to 3.
                if (e.Key == Key.Add || e.Key == Key.Subtract)
                {
                    string txt = e.Key == Key.Add ? "+" : "-";
                    int index = _textBox.CaretIndex;
                    string sel = _textBox.SelectedText;
                    string f = _textBox.Text;
                    if (!string.IsNullOrEmpty(sel))
                    {
                        f = f.Remove(index, sel.Length);
                    }
                    f = f.Insert(index, txt);
                    index += txt.Length;

                    _textBox.Text = f;
                    _textBox.CaretIndex = index;

                    e.Handled = true;
                }
            }

            // Return and Escape end editing whether or not IsInEditMode was already set.
            if (e.Key == Key.Return)
            {
                IsInEditMode = false;
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                // Text is restored before edit mode ends, so the TextAccepted raised by that
                // change comes after the restore.
                Text = _oldText;
                IsInEditMode = false;
                e.Handled = true;
            }
        }
    }

    public static class TreeViewItemBehavior
    {
        public static readonly DependencyProperty IsBroughtIntoViewWhenSelectedProperty =
            DependencyProperty.RegisterAttached(
            "IsBroughtIntoViewWhenSelected",
            typeof(bool),
            typeof(TreeViewItemBehavior),
            new UIPropertyMetadata(false, OnIsBroughtIntoViewWhenSelectedChanged));

        public static bool GetIsBroughtIntoViewWhenSelected(TreeViewItem treeViewItem)
        {
            return (bool)treeViewItem.GetValue(IsBroughtIntoViewWhenSelectedProperty);
        }

        public static void SetIsBroughtIntoViewWhenSelected(TreeViewItem treeViewItem, bool value)
        {
            treeViewItem.SetValue(IsBroughtIntoViewWhenSelectedProperty, value);
        }

        static void OnIsBroughtIntoViewWhenSelectedChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            TreeViewItem item = depObj as TreeViewItem;
            if (item == null)
                return;

            if (!(e.NewValue is bool))
                return;

            // True subscribes the item's Selected handler and false unsubscribes it.
            if ((bool)e.NewValue)
                item.Selected += OnTreeViewItemSelected;
            else
                item.Selected -= OnTreeViewItemSelected;
        }

        static void OnTreeViewItemSelected(object sender, RoutedEventArgs e)
        {
            // Selected bubbles up through parent tree items, so only the item that was itself
            // selected is handled.
            if (sender != e.OriginalSource)
                return;

            TreeViewItem item = e.OriginalSource as TreeViewItem;
            if (item != null)
            {
                // A 15-unit-high rectangle at the item's top-left asks the scroll host to reveal
                // just that strip. The whole item's bounds include any expanded children.
                Rect toBring = new Rect(new Point(0,0), new Size(0,15));

                item.BringIntoView(toBring);
            }
        }
    }
}
