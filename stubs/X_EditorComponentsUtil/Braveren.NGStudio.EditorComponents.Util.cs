// Stand-in for the editor's shared controls (Braveren.NGStudio.EditorComponents.Util, assembly X_EditorComponentsUtil).
using System;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Util
{
	/// <summary>A text box for a number; ValueChanged follows each change of its text.</summary>
	public class NumbersOnlyTextBox : TextBox
	{
		public event EventHandler ValueChanged;

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			ValueChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	public class CountdownControl : Control
	{
	}
}
