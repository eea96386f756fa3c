// Stand-in for the editor's shared controls (Braveren.NGStudio.EditorComponents.Util, assembly X_EditorComponentsUtil).
using System;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Util
{
	/// <summary>A text box for a number of InputsCount digits up to MaxNumber, one field of a time code; it shows
	/// DefaultText until a value is typed or set. ValueChanged follows each change of its text.</summary>
	public class NumbersOnlyTextBox : TextBox
	{
		private const string DefaultText = "--";

		public event EventHandler ValueChanged;

		/// <summary>Bubbles up when the box gets or loses the keyboard focus.</summary>
		public static readonly System.Windows.RoutedEvent TextBoxFocusChangedEvent = System.Windows.EventManager.RegisterRoutedEvent(
			"TextBoxFocusChanged", System.Windows.RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(NumbersOnlyTextBox));

		protected override void OnGotFocus(System.Windows.RoutedEventArgs e)
		{
			base.OnGotFocus(e);
			RaiseEvent(new System.Windows.RoutedEventArgs(TextBoxFocusChangedEvent, this));
		}

		protected override void OnLostFocus(System.Windows.RoutedEventArgs e)
		{
			base.OnLostFocus(e);
			RaiseEvent(new System.Windows.RoutedEventArgs(TextBoxFocusChangedEvent, this));
		}

		public NumbersOnlyTextBox()
		{
			MaxLength = InputsCount;
			Text = DefaultText;
		}

		public int MaxNumber { get; set; } = int.MaxValue;

		public int InputsCount { get { return 2; } }

		public NumbersOnlyTextBox LeftTexBox { get; set; }

		public NumbersOnlyTextBox RightTexBox { get; set; }

		public bool IsInDefaultState { get { return Text == DefaultText; } }

		public void ResetToDefaultText() { Text = DefaultText; }

		public void ResetToDefaultDigits() { Text = new string('0', InputsCount); }

		public void SetValue(int value) { Text = value.ToString("D" + InputsCount); }

		public void JumpToRightTextBox()
		{
			if (RightTexBox != null)
			{
				RightTexBox.Focus();
				RightTexBox.CaretIndex = 0;
			}
		}

		public void JumpToLeftTextBox()
		{
			if (LeftTexBox != null)
			{
				LeftTexBox.Focus();
				LeftTexBox.CaretIndex = LeftTexBox.Text.Length;
			}
		}

		protected override void OnPreviewTextInput(System.Windows.Input.TextCompositionEventArgs e)
		{
			e.Handled = !System.Linq.Enumerable.All(e.Text, char.IsDigit);
			if (!e.Handled && IsInDefaultState)
			{
				Text = string.Empty;
			}
			base.OnPreviewTextInput(e);
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			int number;
			if (int.TryParse(Text, out number) && number > MaxNumber)
			{
				SetValue(MaxNumber);
				return;
			}
			ValueChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>The capture countdown. It shows no countdown: CountdownStart raises CaptureCountdownCallBackEvent at once.</summary>
	public class CountdownControl : Control
	{
		public enum CountdownView
		{
			Shooting
		}

		public static event Action CaptureCountdownCallBackEvent;

		public void CountdownStart(CountdownView view)
		{
			CaptureCountdownCallBackEvent?.Invoke();
		}
	}
}
