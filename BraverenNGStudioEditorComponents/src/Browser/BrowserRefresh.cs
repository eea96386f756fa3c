/*
 * Rebuilds the import browser's folder tree while keeping the user's check marks and the folder
 * that was on display. BackgroundExecute raises RefreshStarted and runs Refresh on a
 * BackgroundWorker. Refresh takes a snapshot of the fully checked folder ids and of the partly
 * checked folders with their checked file ids, and only then queues the reload on the UI
 * dispatcher. On the UI thread the tree is reloaded and rebound. Drives whose id starts with A: or
 * B: are force-loaded if needed, full and then partial checks are reapplied, and the old folder is
 * reselected. _IsNeedRestoreFDD is shared state: the snapshot sets it and the queued UI step reads
 * it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Threading;

using Braveren.LocalizationTools;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell;

using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
	public class BrowserRefresh
	{
		public event EventHandlerT<string> RefreshStarted;
		public event EventHandlerT<string> RefreshFinished;
		public event EventHandlerT<string> BrowserUpdated;

		private ITreeShellProvider ShellProvider { get; set; }

		TreeShellControl _treeShellControl;

		List<ImportRecord> _listCheckedFiles;

		bool _IsNeedRestoreFDD;

		/// <summary>
		/// Both the provider and the tree control are shared with the caller; this class keeps no
		/// copies of their data.
		/// </summary>
		public BrowserRefresh(ITreeShellProvider shellHelper, TreeShellControl treeShellControl)
		{
			ShellProvider = shellHelper;
			_treeShellControl = treeShellControl;
		}

		/// <summary>
		/// Resets the A:/B: flag before each run, because the snapshot methods only ever set it to
		/// true.
		/// </summary>
		public void BackgroundExecute()
		{
			_IsNeedRestoreFDD = false;
			BackgroundWorker bw = new BackgroundWorker();
			bw.WorkerReportsProgress = false;
			bw.WorkerSupportsCancellation = true;

			bw.DoWork += new DoWorkEventHandler((s, bwArgs) =>
			{
				BackgroundWorker helper = s as BackgroundWorker;
				Refresh(helper);
			});

			// Refresh only queues the UI work with BeginInvoke, so this handler may run before
			// that queued reload has executed.
			bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, bwArgs) =>
			{
				if (RefreshFinished != null)
				{
					RefreshFinished("");
				}
			});

			if (RefreshStarted != null)
			{
				string message = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportSourceBrowser.PrepareForRefresh");
				RefreshStarted(message);
			}
			bw.RunWorkerAsync();
		}

		void Refresh(BackgroundWorker bw)
		{
			// The displayed folder is saved and cleared here so it can be reselected after the
			// reload.
			FolderItem saveDisplayedFolder = null;
			if (ShellProvider.DisplayedFolder != null)
			{
				saveDisplayedFolder = ShellProvider.DisplayedFolder;
				ShellProvider.DisplayedFolder = null;
			}

			// This snapshot must come before ClearAll, because it reads SourceModel.CheckedItems
			// to find which files were checked.
			Stack<PartlyFolder> partlyCheckedFolders = new Stack<PartlyFolder>();
			GetPartlyCheckedFolders(ShellProvider.Root, partlyCheckedFolders);

			ShellProvider.SourceModel.UiDispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate()
			{
				ShellProvider.SourceModel.ClearAll();
			});

			Stack<string> fullCheckedFolderIds = new Stack<string>();
			GetFullCheckedItem(ShellProvider.Root, fullCheckedFolderIds);
						
			ShellProvider.SourceModel.UiDispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate() 
			{
				// Refresh the folder tree
				// Display the new Root in the treeview

				_treeShellControl.DataContext = null;
				// DataContext is cleared before Reload and then rebound to the new folder list, so
				// the tree view shows the reloaded Root.
				ShellProvider.Reload();
				_treeShellControl.DataContext = ShellProvider.GetFolderList();
	
				if (_IsNeedRestoreFDD)
				{
					// Runs before checks are reapplied, so that A:/B: folders are loaded when
					// GetFolder looks up their ids.
					RestoreFDD();
				}

				SetFullCheckedItem(fullCheckedFolderIds);
				SetPartlyCheckedItem(partlyCheckedFolders);

				string message = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportSourceBrowser.NoItemsText");
				OnBrowserUpdated(message);

				//  Restore the FolderItem that was previously selected
				//  If we did find one in the previous step, display it

				if (saveDisplayedFolder != null && ShellProvider.SelectFolder(saveDisplayedFolder.Identifier, saveDisplayedFolder.FirstLevel.Identifier))
				{
					RestoreBrowser(saveDisplayedFolder);
				}
			});
		}

		private void OnBrowserUpdated(string message)
		{
			if (BrowserUpdated != null)
			{
				BrowserUpdated(message);
			}
		}

		/// <summary>
		/// Force-loads only the top-level drive children whose identifier starts with A: or B:,
		/// ignoring case.
		/// </summary>
		void RestoreFDD()
		{
			foreach (FolderItem child in ShellProvider.Root.Children)
			{
				if (child.FolderType == FolderType.drive)
				{
					if (child.Identifier.ToUpper().StartsWith("A:")
						|| child.Identifier.ToUpper().StartsWith("B:"))
					{
						child.ForceLoadFolderItems();
					}
				}
			}
		}

		private void RestoreBrowser(FolderItem displayedFolder)
		{
			FolderItem folder = ShellProvider.GetFolder(displayedFolder.Identifier, displayedFolder.FirstLevel.Identifier);
			if (folder != null)
			{
				string message = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportSourceBrowser.CreatingMediaFilesList");
				OnBrowserUpdated(message);

				List<IImportObject> list = new List<IImportObject>();
				foreach (ImportRecord record in folder.MediaItems)
				{
					IImportObject itemObj = ShellProvider.SourceModel.RecoverItem(record.Id);
					if (itemObj != null)
					{
						list.Add(itemObj);
					}
				}

				if (list.Count > 0)
				{
					ShellProvider.SourceModel.AddItems(list);
				}
				else
				{
					message = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportSourceBrowser.NoItemsText");
					OnBrowserUpdated(message);
				}
			}
		}

		/// <summary>
		/// Records a checked item's id without descending, because its whole subtree is covered. It
		/// does not go below items whose subfolders were never loaded, so unexpanded parts of the
		/// tree cost nothing.
		/// </summary>
		private void GetFullCheckedItem(FolderItem item, Stack<string> fullCheckedIds)
		{
			if (item.IsChecked == true)
			{
				if (!_IsNeedRestoreFDD)
				{
					string idUpper = item.Identifier.ToUpper();
					if (idUpper.StartsWith("A:") || idUpper.StartsWith("B:"))
					{
						_IsNeedRestoreFDD = true;
					}
				}

				fullCheckedIds.Push(item.Identifier);
				return;
			}

			if (!item.IsSubfoldersLoaded)
			{
				return;
			}

			foreach (FolderItem child in item.Children)
			{
				GetFullCheckedItem(child, fullCheckedIds);
			}
		}

		/// <summary>
		/// Visits items in an indeterminate state or of type folder, and recurses only through
		/// those. Parents are pushed before their children, so popping later handles the deepest
		/// folders first.
		/// </summary>
		private void GetPartlyCheckedFolders(FolderItem item, Stack<PartlyFolder> partlyCheckedFolders)
		{
			if (item.IsChecked == null || item.FolderType == FolderType.folder)
			{
				if (!_IsNeedRestoreFDD)
				{
					string idUpper = item.Identifier.ToUpper();
					if (idUpper.StartsWith("A:") || idUpper.StartsWith("B:"))
					{
						_IsNeedRestoreFDD = true;
					}
				}

				PartlyFolder pf = new PartlyFolder(item.Identifier);
				foreach (ImportRecord record in item.MediaItems)
				{
					if (ShellProvider.SourceModel.CheckedItems.Contains(record.Id))
					{
						pf.Files.Add(record.Id);
					}
				}

				partlyCheckedFolders.Push(pf);

				foreach (FolderItem child in item.Children)
				{
					GetPartlyCheckedFolders(child, partlyCheckedFolders);
				}
			}
		}

		/// <summary>
		/// First enumerates the stack without popping it, collecting every media record under each
		/// checked folder, and checks those records in a single SetCheckItems call. Then it pops
		/// the stack to mark the folders themselves. Ids whose folders no longer exist are skipped.
		/// </summary>
		private void SetFullCheckedItem(Stack<string> fullCheckedIds)
		{
			_listCheckedFiles = new List<ImportRecord>();
			foreach (string id in fullCheckedIds)
			{
				FolderItem folder = ShellProvider.GetFolder(id);
				if (folder != null)
				{
					FullCheckedList(folder);
				}
			}
			
			bool isChecked = true;
			ShellProvider.SourceModel.SetCheckItems(_listCheckedFiles, isChecked, true);

			//отмечаем папки
			while (fullCheckedIds.Count > 0)
			{
				string id = fullCheckedIds.Pop();
				FolderItem folder = ShellProvider.GetFolder(id);
				if (folder != null)
				{
					folder.SetIsChecked(isChecked, true, true);
				}
			}
		}

		/// <summary>
		/// Recursive walk that appends every record in the folder and in all its descendants to
		/// _listCheckedFiles.
		/// </summary>
		private void FullCheckedList(FolderItem folder)
		{
			//получаем выбранные файлы
			foreach (ImportRecord record in folder.MediaItems)
			{
				_listCheckedFiles.Add(record);
			}
	
			if (folder.Children.Count == 0)
			{
				return;
			}

			foreach (FolderItem child in folder.Children)
			{
				FullCheckedList(child);
			}
		}

		/// <summary>
		/// Children come off the stack before their parent, so isChildrenChecked sees the states
		/// already restored below it. Example: with 4 media items, 4 saved ids and all children
		/// checked, the folder becomes true. If a child is unchecked, or only 2 of the 4 ids were
		/// saved, it becomes null. With 0 saved ids it stays false and nothing is changed. Folders
		/// without media items are skipped.
		/// </summary>
		private void SetPartlyCheckedItem(Stack<PartlyFolder> partlyCheckedFolders)
		{
			while (partlyCheckedFolders.Count > 0)
			{
				PartlyFolder pf = partlyCheckedFolders.Pop();
				FolderItem folder = ShellProvider.GetFolder(pf.Id);

				if (folder != null && folder.MediaItems.Count > 0)
				{
					List<ImportRecord> listChecked = new List<ImportRecord>();
					int checkedCount = 0;
					foreach (ImportRecord ir in folder.MediaItems)
					{
						if (pf.Files.Contains(ir.Id))
						{
							listChecked.Add(ir);
							checkedCount++;
						}
					}

					bool isChildrenChecked = true;
					foreach (FolderItem child in folder.Children)
					{
						if (child.IsChecked != true)
						{
							isChildrenChecked = false;
							break;
						}
					}

					bool? enumFolder = false;
					if (checkedCount == folder.MediaItems.Count && checkedCount > 0)
					{
						if (isChildrenChecked)
						{
							enumFolder = true;
						}
						else
						{
							enumFolder = null;
						}
					}
					else if (checkedCount < folder.MediaItems.Count && checkedCount > 0)
					{
						enumFolder = null;
					}

					if (enumFolder != false)
					{
						ShellProvider.SourceModel.SetCheckItems(listChecked, true, true);
						folder.SetIsChecked(enumFolder, true, true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Holds a folder id together with the ids of its media records that were checked when the
	/// snapshot was taken.
	/// </summary>
	class PartlyFolder
	{
		internal string Id { get; private set; }
		internal List<string> Files { get; private set; }

		internal PartlyFolder(string folderId)
		{
			Id = folderId;
			Files = new List<string>();
		}
	}
}
