// Stand-in for the host's WPF toolkit (Braveren.AppFramework.WPF, assembly AfWPFTools): its window and collection types.
using System;
using System.Collections;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
	/// <summary>The host's window: a plain WPF window.</summary>
	public class BraverenWindow : Window
	{
	}

	/// <summary>The host's message box: the WPF message box, plus the answers kept for "don't ask again" ids.</summary>
	public static class BraverenMessageBox
	{
		static readonly System.Collections.Generic.Dictionary<string, MessageBoxResult> _dontAskAgain = new System.Collections.Generic.Dictionary<string, MessageBoxResult>();

		public static MessageBoxResult GetDontAskAgain(string dontAskId)
		{
			MessageBoxResult result;
			lock (_dontAskAgain)
				return dontAskId != null && _dontAskAgain.TryGetValue(dontAskId, out result) ? result : MessageBoxResult.None;
		}

		public static void SetDontAskAgain(string dontAskId, MessageBoxResult result)
		{
			lock (_dontAskAgain)
				_dontAskAgain[dontAskId] = result;
		}

		public static void ResetDontAskAgain(string dontAskId)
		{
			lock (_dontAskAgain)
				_dontAskAgain.Remove(dontAskId);
		}

		public static MessageBoxResult Show(string dontAskId, MessageBoxResult dontAskResult, Window owner, string message, string caption,
			MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
		{
			return MessageBox.Show(owner, message, caption, button, icon, defaultResult);
		}

		public static MessageBoxResult Show(string message, string caption, MessageBoxButton button, MessageBoxImage icon)
		{
			return MessageBox.Show(message, caption, button, icon);
		}

		public static MessageBoxResult Show(Window owner, string message, string caption, MessageBoxButton button)
		{
			return MessageBox.Show(owner, message, caption, button);
		}

		public static MessageBoxResult Show(Window owner, string message, string caption, MessageBoxButton button, MessageBoxImage icon)
		{
			return MessageBox.Show(owner, message, caption, button, icon);
		}

		public static MessageBoxResult Show(Window owner, string message, string caption, MessageBoxButton button, MessageBoxImage icon,
			MessageBoxResult defaultResult)
		{
			return MessageBox.Show(owner, message, caption, button, icon, defaultResult);
		}
	}

	/// <summary>The items added to a collection.</summary>
	public class NotifyBraverenCollectionChangedEventArgs : EventArgs
	{
		public NotifyBraverenCollectionChangedEventArgs(IList newItems)
		{
			NewItems = newItems;
		}

		public IList NewItems { get; private set; }
	}
}
