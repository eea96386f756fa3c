/*
 * Four linked numeric boxes for hours, minutes, seconds and frames that edit a TimeCode. A box's
 * ValueChanged fills default boxes with digits and parses all four into the stored TimeCode.
 * Setting TimeCode raises TimeCodeChanged, and the control handles that itself by writing the
 * parts back into the boxes through the dispatcher. Key presses at a caret end move focus to a
 * neighbouring box.
 */
using Braveren.NGStudio.EditorComponents.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braveren.NGStudio.EditorComponents.Import.Controls
{
    /// <summary>
    /// Interaction logic for TimecodeTextBoxControl.xaml
    /// </summary>
    public partial class TimecodeTextBoxControl : UserControl
    {
        public static DependencyProperty IsEditableProperty = DependencyProperty.Register
            ("IsEditable", typeof(bool), typeof(TimecodeTextBoxControl), new FrameworkPropertyMetadata(true));

        public static DependencyProperty NavigationVisibilityProperty = DependencyProperty.Register
            ("NavigationVisibility", typeof(Visibility), typeof(TimecodeTextBoxControl),
                new FrameworkPropertyMetadata(Visibility.Collapsed));

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public Visibility NavigationVisibility
        {
            get { return (Visibility)GetValue(NavigationVisibilityProperty); }
            set { SetValue(NavigationVisibilityProperty, value); }
        }

        public event EventHandler TimeCodeChanged;

        /// <summary>
        /// The setter replaces the stored value with one built from the given TimeCode and raises
        /// TimeCodeChanged, while the getter returns the stored instance itself.
        /// </summary>
        private CyriRel.TimeCode _timeCode = new CyriRel.TimeCode();
        public CyriRel.TimeCode TimeCode
        {
            get { return _timeCode; }
            set { SetTime(value); }
        }

        public bool IsDefaultState
        {
            get
            {
                // This is true when any one of the four boxes is still in its default state.
                for (int i = 0; i < 4; i++)
                {
                    if (GetTextBox(i).IsInDefaultState)
                    {
                        return true;
                    }
                }
                
                return false;
            }
        }

        public bool IsTimecodeFocused
        {
            get
            {
                for (int i = 0; i < 4; i++)
                {
                    if (GetTextBox(i).IsFocused)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public TimecodeTextBoxControl()
        {
            InitializeComponent();
            // The control's own subscription keeps the event non-null for the direct raises in
            // SetTime and UpdateTimeCode.
            TimeCodeChanged += OnTimeCodeChanged;
            for (int i = 0; i < 4; i++)
            {
                // GetTextBox returns null for -1 and 4, so the first box has no left neighbour and
                // the last has no right neighbour.
                GetTextBox(i).LeftTexBox = GetTextBox(i - 1);
                GetTextBox(i).RightTexBox = GetTextBox(i + 1);
                // Every box starts capped at 59, and SetFramerate then narrows the frames box, so
                // 25 fps gives a maximum of 24.
                GetTextBox(i).MaxNumber = 59;
            }
        }

        public void SetFramerate(int framerate)
        {
            _timeCode.Framerate = framerate;
            TextBox4.MaxNumber = framerate - 1;
        }

        public void ClearTimeCode()
        {
            TextBox1.ResetToDefaultText();
            TextBox2.ResetToDefaultText();
            TextBox3.ResetToDefaultText();
            TextBox4.ResetToDefaultText();
            _timeCode.Reset();
        }

        private void SetTime(CyriRel.TimeCode timeCode)
        {
            _timeCode = new CyriRel.TimeCode(timeCode);
            TimeCodeChanged(this, EventArgs.Empty);
        }

        private void UpdateTextBoxes()
        {
            if (TextBox1.IsInDefaultState)
            {
                TextBox1.ResetToDefaultDigits();
            }
            if (TextBox2.IsInDefaultState)
            {
                TextBox2.ResetToDefaultDigits();
            }
            if (TextBox3.IsInDefaultState)
            {
                TextBox3.ResetToDefaultDigits();
            }
            if (TextBox4.IsInDefaultState)
            {
                TextBox4.ResetToDefaultDigits();
            }
        }

        private void UpdateTimeCode()
        {
            // This is captured before SetTime, so an empty time code forces both the update and
            // the event even when the typed numbers match its fields.
            bool isStateChanged = _timeCode.IsEmpty;
            int hours = Convert.ToInt32(TextBox1.Text);
            int minutes = Convert.ToInt32(TextBox2.Text);
            int seconds = Convert.ToInt32(TextBox3.Text);
            int frames = Convert.ToInt32(TextBox4.Text);

            if (hours != _timeCode.Hours ||
                minutes != _timeCode.Minutes ||
                seconds != _timeCode.Seconds ||
                frames != _timeCode.Frames ||
                isStateChanged)
            {
                _timeCode.SetTime(hours, minutes, seconds, frames);
            }

            // The event fires when the stored hours, minutes and seconds equal the typed ones
            // after SetTime, or when the code was empty; frames play no part in this check.
            if ((hours == _timeCode.Hours &&
                minutes == _timeCode.Minutes &&
                seconds == _timeCode.Seconds) ||
                 isStateChanged)
            {
                TimeCodeChanged(this, EventArgs.Empty);
            }
        }

        private void OnTimeCodeChanged(object sender, EventArgs e)
        {
            // The box updates are queued at Background priority rather than run inline.
            Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
            {
                TextBox1.SetValue(_timeCode.Hours);
                TextBox2.SetValue(_timeCode.Minutes);
                TextBox3.SetValue(_timeCode.Seconds);
                TextBox4.SetValue(_timeCode.Frames);
            }), DispatcherPriority.Background, null);
        }

        private void StackPanel_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (CurrentTextBox != null)
            {
                // At the end of a full box, any key other than Back, Clear or Left moves focus
                // right, and the event is left unhandled.
                if (CurrentTextBox.CaretIndex == CurrentTextBox.InputsCount && e.Key != Key.Back && e.Key != Key.Clear && e.Key != Key.Left)
                {
                    CurrentTextBox.JumpToRightTextBox();
                }
                if (CurrentTextBox.CaretIndex == 0)
                {
                    // At the start of a box these keys move focus left and are marked handled, so
                    // they do not act inside the box being left.
                    if (e.Key == Key.Back || e.Key == Key.Clear || e.Key == Key.Left)
                    {
                        e.Handled = true;
                        CurrentTextBox.JumpToLeftTextBox();
                    }
                }
            }
        }

        private NumbersOnlyTextBox CurrentTextBox
        {
            get
            {
                return Keyboard.FocusedElement as NumbersOnlyTextBox;
            }
        }

        private NumbersOnlyTextBox GetTextBox(int index)
        {
            switch (index)
            {
                case 0:
                    return TextBox1;
                case 1:
                    return TextBox2;
                case 2:
                    return TextBox3;
                case 3:
                    return TextBox4;
            }
            return null;
        }

        private void TextBox_ValueChanged(object sender, EventArgs e)
        {
            // Changes before the control is loaded are not parsed into the time code and do not
            // raise TimeCodeChanged.
            if (!IsLoaded)
            {
                return;
            }

            // Default boxes get their digits first, so all four hold numbers when UpdateTimeCode
            // parses them.
            UpdateTextBoxes();
            UpdateTimeCode();
        }
    }
}
