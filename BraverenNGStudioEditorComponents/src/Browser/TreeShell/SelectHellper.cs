/*
 * Declares an attached bool property, NeedSelect, which defaults to true, with static get and set
 * accessors so XAML and code can read or write it on any UIElement.
 */
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell
{
	public static class SelectHellper
	{
		public static readonly DependencyProperty NeedSelectProperty =
			DependencyProperty.RegisterAttached("NeedSelect", typeof(bool), typeof(SelectHellper),
												new FrameworkPropertyMetadata(true));

		public static void SetNeedSelect(UIElement element, bool value)
		{
			element.SetValue(NeedSelectProperty, value);
		}

		public static bool GetNeedSelect(UIElement element)
		{
			return (bool)element.GetValue(NeedSelectProperty);
		}

	}


}
