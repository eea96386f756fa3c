// Stand-in for the host's stop-motion save dialog (Cyrofen.NGStudio.JohanssonTools): a plain window that asks whether
// to save the named project, with Save, Don't save and Cancel; closing it counts as Cancel.
using System.Windows;
using System.Windows.Controls;

namespace Cyrofen.NGStudio.JohanssonTools
{
	public class StopMotionSaveDialog : Window
	{
		public StopMotionSaveDialog(string projectName)
		{
			Title = projectName;
			SizeToContent = SizeToContent.WidthAndHeight;
			WasCanceled = true;
			StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(8) };
			buttons.Children.Add(Answer("Save", true, false));
			buttons.Children.Add(Answer("Don't save", false, false));
			buttons.Children.Add(Answer("Cancel", false, true));
			Content = buttons;
		}

		public bool DoSave { get; private set; }

		public bool WasCanceled { get; private set; }

		Button Answer(string text, bool doSave, bool wasCanceled)
		{
			Button button = new Button { Content = text, Margin = new Thickness(4), MinWidth = 80 };
			button.Click += (sender, e) =>
			{
				DoSave = doSave;
				WasCanceled = wasCanceled;
				Close();
			};
			return button;
		}
	}
}
