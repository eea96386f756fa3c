/*
 * Lets the user rename folders shown in a tree in place, passing edit-mode requests and the final
 * rename to each folder's own ShellProvider. Editing starts on F2 or on a click on the item that
 * is already selected. OnTextAccepted then renames whatever folder the tree has selected at that
 * moment. Access-denied and I/O failures become modal reports through an IErrorHandler looked up
 * from PublicInterface. The public members let the host show or hide the more button and rebuild
 * the tree's item views.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;

namespace Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell
{
	/// <summary>
	/// Interaction logic for TreeShellControl.xaml
	/// </summary>
	public partial class TreeShellControl : UserControl
	{
		public TreeShellControl()
		{
			InitializeComponent();
		}

		private void OnTreeKeyDown(object sender, KeyEventArgs e)
		{
			// F2 starts renaming the selected folder.
			if (e.Key == Key.F2)
			{
				// The "as" cast yields null when nothing is selected or the selection is not a
				// FolderItem, so F2 then does nothing.
				FolderItem folder = tree.SelectedItem as FolderItem;
				if (folder != null)
				{
					folder.ShellProvider.SetItemInEditMode(folder);
				}
			}
		}

		private void OnTextAccepted(string arg)
		{
			FolderItem folder = tree.SelectedItem as FolderItem;
			// Empty names are ignored. Access-denied and I/O errors are shown as modal
			// errors. Without an IErrorHandler they become InvalidOperationException.
			if (folder != null && !string.IsNullOrEmpty(arg))
			{
				try
				{
					// Only these two exception types are caught, so any other failure from
					// RenameItem leaves this handler.
					folder.ShellProvider.RenameItem(folder, arg);
				}
				catch (UnauthorizedAccessException)
				{
					var errorHandler = PublicInterface.Get<IErrorHandler>();
					if (errorHandler == null)
					{
						throw new InvalidOperationException("IErrorHandler implementation is not found");
					}
					errorHandler.ReportModalError(null, "Import", LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.Warning.AccessDenied"), LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.Warning.Header"));
				}
				catch (System.IO.IOException e)
				{
					var errorHandler = PublicInterface.Get<IErrorHandler>();
					if (errorHandler == null)
					{
						throw new InvalidOperationException("IErrorHandler implementation is not found");
					}
					// Only an I/O message containing this exact English text is swapped for the
					// localized "already exists" warning; any other message is shown as it stands.
					string message = e.Message.Contains("Cannot create a file when that file already exists") ? LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.Warning.FolderAlreadyExists") : e.Message;
					errorHandler.ReportModalError(null, "Import", message, LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.Warning.Header"));
				}
			}
		}

		private void OnTextBlockMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			EditableTextBlock textView = sender as EditableTextBlock;
			if (textView != null)
			{
				FolderItem item = textView.DataContext as FolderItem;
				if (item != null)
				{
					FolderItem folder = tree.SelectedItem as FolderItem;
					if (folder != null)
					{
						// A click on the item that is already selected starts renaming, with 1000
						// passed to the provider. A click on any other item only selects it.
						if (item.Equals(folder))
						{
							folder.ShellProvider.SetItemInEditMode(folder, 1000);
						}
					}
				}
			}
		}

		public Visibility MoreButtonVisibility
		{
			get
			{
				// Both accessors pass straight through to moreButton, so the control keeps no
				// visibility state of its own.
				return this.moreButton.Visibility;
			}
			set
			{
				this.moreButton.Visibility = value;
			}
		}

		/// <summary>
		/// Does the same as TreeItemsRefresh: it regenerates the item views and never sets a
		/// DataContext itself.
		/// </summary>
		public void NotifyDataContextChange()
		{
			this.tree.Items.Refresh();
		}

		public void TreeItemsRefresh()
		{
			this.tree.Items.Refresh();
		}
	}
}
