// Stand-in for the host's WPF toolkit controls (Braveren.AppFramework.WPF, assembly AfWPFTools): each is the plainest
// subclass of the WPF control it acts as.
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Braveren.AppFramework.WPF
{
	public class StateButton : ToggleButton
	{
	}

	public class SoftScrollViewer : ScrollViewer
	{
	}

	public class BraverenInfoTextBox : TextBox
	{
	}

	public class JogShuttle : RangeBase
	{
	}

	public class SelectionListBox : ListBox
	{
	}

	public class AutoCompleteEditBox : TextBox
	{
	}

	public class InspectorItemComboSlider : Slider
	{
	}

	public class AudioMeter : Control
	{
	}
}
