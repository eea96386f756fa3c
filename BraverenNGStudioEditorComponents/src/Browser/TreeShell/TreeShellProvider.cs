/*
 * Abstract provider behind a folder tree used to pick import sources: a subclass builds the root
 * node through InitRootFolderItem, and this class resolves path strings to loaded FolderItem
 * nodes, tracks the displayed and last-checked folders, and drives bulk checking.
 * SetCheckedItemsForImport starts a BackgroundWorker that walks a folder subtree, collects its
 * ImportRecords into a shared list and reports each folder it scans. On completion it hands that
 * list to SourceModel and sets the folder's check state. Reload must run before lookups, because
 * Root stays null until then. The worker's inputs live in fields, so each new scan replaces those
 * of the previous one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell
{
    public abstract class TreeShellProvider : ITreeShellProvider
    {
        #region Fields

        /// <summary>
        /// Filled on the worker thread by FullCheckedList, cleared at the start of every DoWork,
        /// and read by the completion handler.
        /// </summary>
        private List<ImportRecord> _listCheckedFiles = new List<ImportRecord>();
        /// <summary>
        /// After Reload this holds only the root; GetFolderList hands out this same list instance.
        /// </summary>
        private List<FolderItem> _folders = new List<FolderItem>();

        private FolderItem _displayedFolder;
        private FolderItem _lastCheckedFolder;
        private FolderItem _root;

        private bool _checkBoxVisible = true;
        /// <summary>
        /// FullCheckedList checks this before each folder; setting it true makes the walk return
        /// false, so the run completes as Cancelled.
        /// </summary>
        private bool _stopCreateCheckedList;

        // backgroundWorker
        private BackgroundWorker _worker;
        // for working in worker.
        private FolderItem _folder;
        /// <summary>
        /// Captured by SetCheckedItemsForImport so the completion handler can either apply the new
        /// value or restore the previous one.
        /// </summary>
        private bool? _newValue;
        private bool? _oldValue;

        #endregion

        #region Events

        public event EventHandlerT<string> CheckFoldersScanStarted;
        public event EventHandlerT<string> CheckFolderScaned;
        public event EventHandlerT<string> CheckFoldersScanFinished;
        public event EventHandlerT<FolderItem> SelectedFolderChanged;
        public event EventHandlerT<FolderItem> LastCheckedFolderChanged;
        public event EventHandlerT<FolderItem> FolderRenamed;
        public event EventHandler AccessDeniedOccurred;
        
        // The event that is triggered while the items of a folder are loading.
        public event EventHandlerT<string> FolderItemsLoading;

        #endregion

        #region Constructors

        /// <summary>
        /// The root is not built here, so Root stays null until Reload is called.
        /// </summary>
        public TreeShellProvider(string id, ImportSourceModel model, bool checkBoxVisible)
        {
            Id = id;
            SourceModel = model;
            _checkBoxVisible = checkBoxVisible;
            IsEditAllowed = false;
            IsEnabledSetSpecialCheckItem = true;
        }

        #endregion

        #region Protected Methods

        protected virtual void OnFolderRenamed(FolderItem e)
        {
            EventHandlerT<FolderItem> handler = FolderRenamed;
            if (handler != null)
            {
                handler(e);
            }
        }

        /// <summary>
        /// The method sends a message to the subscribed cells.
        /// </summary>
        /// <param name="message">A row containing the path to the catalog.</param>
        public void OnFolderItemsLoading(string message)
        {
            // If there were subscribers to the event.
            if (FolderItemsLoading != null)
            {
                ResDebug.wPrintf(998, 1, "Send message OnFolderItemsLoading " + message + "\n");
                FolderItemsLoading(message);
            }
        }

        #endregion
        
        #region ITreeShellProvider implementation
        /// <summary>
        /// This method must be implemented by descendants.
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public abstract IImportObject CreateImportObject(ImportRecord record);

        /// <summary>
        /// This method must be implemented by descendants.
        /// </summary>
        /// <param name="folderItem"></param>
        /// <param name="newName"></param>
        public abstract void RenameItem(FolderItem folderItem, string newName);

        /// <summary>
        /// This method must be implemented by descendants.
        /// </summary>
        protected abstract FolderItem InitRootFolderItem();
        
        public string Id
        {
            get; 
            private set;
        }

        public ImportSourceModel SourceModel
        {
            get; 
            protected set;
        }

        /// <summary>
        /// The setter raises SelectedFolderChanged on every assignment, including null or the same
        /// folder.
        /// </summary>
        public FolderItem DisplayedFolder
        {
            get { return _displayedFolder;} 
            set
            {
                _displayedFolder = value;
                if (SelectedFolderChanged != null)
                {
                    SelectedFolderChanged(_displayedFolder);
                }
            }
        }

        public string SavedFolder
        {
            get; 
            set;
        }

        public FolderItem LastCheckedFolder
        {
            get { return _lastCheckedFolder; }
            set
            {
                _lastCheckedFolder = value;
                if (LastCheckedFolderChanged != null)
                {
                    LastCheckedFolderChanged(_lastCheckedFolder);
                }
            }
        }

        public bool CheckBoxVisible
        {
            get
            {
                return _checkBoxVisible;
            }
            // This walks the tree from Root and reads its members, so it needs Reload to have run
            // first.
            set
            {
                _checkBoxVisible = value;
                if (_checkBoxVisible)
                    SetVisibleCheckBoxes(Root, Visibility.Visible);
                else
                    SetVisibleCheckBoxes(Root, Visibility.Collapsed);
            }
        }

        public FolderItem Root
        {
            get { return _root; }
        }

        public bool IsEditAllowed
        {
            get; 
            set;
        }

        public bool StopCreateCheckedList
        {
            get { return _stopCreateCheckedList; }
            set { _stopCreateCheckedList = value; }
        }

        public List<FolderItem> GetFolderList()
        {
            return _folders;
        }

        /// <summary>
        /// Clear resets the displayed and last-checked folders through their fields, so no change
        /// events fire before the new root is built.
        /// </summary>
        public void Reload()
        {
            _folders.Clear();

            Clear();
            _root = InitRootFolderItem();
            _folders.Add(_root);
        }
        
        /// <summary>
        /// SavedFolder is stored even when no folder matches. On a match, the ancestors are
        /// expanded, the node is selected and made the displayed folder, which raises
        /// SelectedFolderChanged.
        /// </summary>
        public bool SelectFolder(string selectedPath, string firstFolder)
        {
            SavedFolder = selectedPath;
            FolderItem fItem;
            
            if (string.IsNullOrEmpty(firstFolder))
            {
                fItem = GetFolder(selectedPath);
            }
            else
            {
                fItem = GetFolder(selectedPath, firstFolder);
            }
            if (fItem != null)
            {
                Expand(fItem);
                fItem.IsSelected = true;
                DisplayedFolder = fItem;
                return true;
            }
            else
            {
                return false;
            }

        }
        
        /// <summary>
        /// Each top-level child of the root is tried in turn, first against the whole identifier
        /// and then by rebuilding the path one component at a time. For example, "C:\Photos\2020"
        /// gives ["C:","Photos","2020"], and the lookups use "C:\Photos\" and then
        /// "C:\Photos\2020\". A step with no match keeps the same parent and goes on. An empty
        /// component, as from a doubled or trailing separator, ends the whole search with null
        /// unless a match was already returned.
        /// </summary>
        public FolderItem GetFolder(string identifier)
        {
            string[] parts = identifier.Split(System.IO.Path.DirectorySeparatorChar);

            if (parts.Length == 0)
                return null;
            if (_root == null)
                return null;

            foreach (FolderItem folder in _root.Children)
            {
                if (folder == null)
                {
                    continue;
                }
                if (FileNameUtils.CompareDir(folder.Identifier, identifier))
                {
                    return folder;
                }
                string path = parts[0] + Path.DirectorySeparatorChar;
                FolderItem parentFolder = folder;
                for (int i = 1 /*skip disk name*/; i < parts.Length; ++i)
                {
                    if (string.IsNullOrEmpty(parts[i]))
                    {
                        return null;
                    }
                    path += parts[i] + Path.DirectorySeparatorChar;
                    FolderItem item = parentFolder.GetFolderItem(path);
                    if (item != null)
                    {
                        if (FileNameUtils.CompareDir(item.Identifier, identifier))
                        {
                            return item;
                        }
                        if (item != null)
                        {
                            parentFolder = item;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Only the top-level node matching firstFolder is searched, and the rest of the identifier
        /// is walked below it. For example, firstFolder "D:\Media\" and identifier
        /// "D:\Media\Clips\A" trim to "D:\Media", find the top-level node "D:\Media\", then look up
        /// "D:\Media\Clips\" and "D:\Media\Clips\A\". Unlike the single-argument overload, a
        /// missing step returns null at once.
        /// </summary>
        public FolderItem GetFolder(string identifier, string firstFolder)
        {
            string[] parts = identifier.Split(System.IO.Path.DirectorySeparatorChar);

            if (parts.Length == 0)
                return null;

            firstFolder = firstFolder.TrimEnd('\\');
            FolderItem folder = GetRootFolderItem(firstFolder + System.IO.Path.DirectorySeparatorChar);
            if (folder != null)
            {
                if (FileNameUtils.CompareDir(folder.Identifier, identifier))
                    return folder;

                string path = folder.Identifier.TrimEnd('\\') + System.IO.Path.DirectorySeparatorChar;

                FolderItem parentFolder = folder;
                // The identifier must be at least one character longer than the trimmed
                // firstFolder, or Substring throws, unless the top-level node already matched
                // above.
                string[] subParts = identifier.Substring(firstFolder.Length + 1).Split(System.IO.Path.DirectorySeparatorChar);
                for (int i = 0; i < subParts.Length; ++i)
                {
                    if (string.IsNullOrEmpty(subParts[i]))
                    {
                        return null;
                    }
                    path += subParts[i] + Path.DirectorySeparatorChar;
                    FolderItem item = parentFolder.GetFolderItem(path);
                    if (item == null)
                        return null;

                    if (FileNameUtils.CompareDir(item.Identifier, identifier))
                        return item;

                    if (item != null)
                        parentFolder = item;
                }
            }
            return null;
        }

        /// <summary>
        /// This only requests cancellation. DoWork notices it at the start of the next folder, and
        /// the completion handler then restores the old check value.
        /// </summary>
        public void ForceCancelCreateCheckedList()
        {
            if (_worker != null && _worker.IsBusy)
                _worker.CancelAsync();
        }
        
        /// <summary>
        /// Only newValue == true checks the collected items; false and null both uncheck them in
        /// the model. A null folder, a folder with an empty identifier, or a missing SourceModel
        /// returns before any state changes.
        /// </summary>
        public void SetCheckedItemsForImport(FolderItem startFolder, bool? newValue)
        {
            if (startFolder == null || string.IsNullOrEmpty(startFolder.Identifier) || SourceModel == null)
            {
                return;
            }
            bool setCheck = (newValue == true);

            StopCreateCheckedList = false;

            // Stays false while a scan runs; the completion handler sets it back to true whatever
            // the outcome.
            IsEnabledSetSpecialCheckItem = false;

            _folder = startFolder;
            _newValue = newValue;
            _oldValue = startFolder.IsChecked;

            // A new worker is created on each call, so ForceCancelCreateCheckedList reaches only
            // the latest one.
            _worker = new BackgroundWorker();
            _worker.WorkerReportsProgress = true;
            // possible to cancel
            _worker.WorkerSupportsCancellation = true;

            _worker.DoWork += delegate(object s, DoWorkEventArgs bwArgs)
                                  {
                                      // Clearing here, on the worker thread, keeps the list from
                                      // being emptied while the completion handler of a finished
                                      // run may still need it.
                                      _listCheckedFiles.Clear();
                                      var wBroker = s as BackgroundWorker;
                                      var res = FullCheckedList(_folder, wBroker);
                                      bwArgs.Cancel = !res;
                                  };

            _worker.ProgressChanged += delegate(object s, ProgressChangedEventArgs bwArgs)
                                           {
                                               var mess = bwArgs.UserState as string;
                                               if (mess != null && CheckFolderScaned != null)
                                               {
                                                   CheckFolderScaned(mess);
                                               }
                                           };

            // Both a CancelAsync and StopCreateCheckedList end up here as Cancelled. On success
            // the model gets the whole collected list and the folder takes the new value with
            // propagation. On cancel or error the folder only goes back to its old value, without
            // propagation.
            _worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs bwArgs)
                                              {
                                                  if (!bwArgs.Cancelled && bwArgs.Error == null)
                                                  {
                                                      SourceModel.SetCheckItems(_listCheckedFiles, setCheck, true);
                                                      _folder.SetIsChecked(_newValue, true, true);
                                                  }
                                                  else
                                                  {
                                                      _folder.SetIsChecked(_oldValue, false, false);
                                                  }
                                                  IsEnabledSetSpecialCheckItem = true;
                                                  if (CheckFoldersScanFinished != null)
                                                  {
                                                      CheckFoldersScanFinished(string.Empty);
                                                  }
                                              };
            if (CheckFoldersScanStarted != null)
            {
                CheckFoldersScanStarted("Processing selected items...");
            }
            // ProgressChanged and RunWorkerCompleted are raised through the synchronization
            // context of the thread that calls RunWorkerAsync, so handlers that touch the tree
            // expect that to be the UI thread.
            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// Set to false for the length of a bulk-check scan and true again when it completes.
        /// </summary>
        public bool IsEnabledSetSpecialCheckItem { get; set; }

        /// <summary>
        /// The tri-state comes from the folder's own MediaItems only, never its subfolders.
        /// check_empty stays true while every record is in CheckedItems, and uncheck_empty stays
        /// true while none is. For example, records 1, 2, 3 with {1,2} checked: record 1 clears
        /// uncheck_empty, record 3 clears check_empty, so the result is null. If all are checked
        /// the result is true, if none are it is false. Without a SourceModel the result is false
        /// and empty.
        /// </summary>
        public void GetDirCheckedStatus(FolderItem folder, out bool? checkedStatus, out bool directoryEmpty)
        {
            if (SourceModel == null)
            {
                checkedStatus = false;
                directoryEmpty = true;
                return;
            }

            checkedStatus = true;
            directoryEmpty = true;

            // A folder with no media reports checked status true together with directoryEmpty
            // true.
            if (folder.MediaItems.Count == 0)
            {
                return;
            }

            //If folder not empty
            directoryEmpty = false;
            bool check_empty = true;
            bool uncheck_empty = true;

            foreach (ImportRecord rec in folder.MediaItems)
            {
                // item checked
                if (check_empty && !SourceModel.CheckedItems.Contains(rec.Id))
                {
                    check_empty = false;
                }
                // item unchecked
                if (uncheck_empty && SourceModel.CheckedItems.Contains(rec.Id))
                {
                    uncheck_empty = false;
                }
                // checkbox has an indeterminate status 
                if (!check_empty && !uncheck_empty)
                {
                    break;
                }
            }

            if (!check_empty && !uncheck_empty)
            {
                checkedStatus = null;
            }

            if (check_empty && !uncheck_empty)
            {
                checkedStatus = true;
            }

            if (uncheck_empty && !check_empty)
            {
                checkedStatus = false;
            }
        }

        /// <summary>
        /// The method sets the folder...
        /// </summary>
        /// <param name="folderItem">... which should be renamed</param>
        public void SetItemInEditMode(FolderItem folderItem)
        {
            // Only real folders (FolderType.folder) enter edit mode, and only while IsEditAllowed
            // is true.
            if (folderItem != null && IsEditAllowed && folderItem.FolderType == FolderType.folder)
            {
                folderItem.IsInEditMode = true;
            }
        }

        /// <summary>
        /// The method set the folder for rename after the milliseconds parameter
        /// </summary>
        /// <param name="folderItem">folder for rename</param>
        /// <param name="milliseconds">time in millisecond before set rename</param>
        public void SetItemInEditMode(FolderItem folderItem, int milliseconds)
        {
            if (folderItem != null && IsEditAllowed && folderItem.FolderType == FolderType.folder) {
                // The delegate's BeginInvoke runs the wait on a thread-pool thread; that call is
                // supported only on .NET Framework. After the delay, edit mode is entered only if
                // the folder is still the displayed one, and IsEnabledSetSpecialCheckItem is not
                // involved. IsInEditMode is set from that pool thread.
                ThreadStart start = () =>
                {
                    System.Threading.Thread.Sleep(milliseconds);
                    if (folderItem.Equals(DisplayedFolder))
                    {
                        folderItem.IsInEditMode = true;
                    }
                };
                start.BeginInvoke(null,null);
            }            
        }

        public void CreateNewFolder(FolderItem parentFolderItem)
        {
            if (parentFolderItem != null && IsEditAllowed)
            {
                // The parent is expanded first, so the new child is shown when it is selected and
                // put into edit mode.
                if (!parentFolderItem.IsExpanded)
                {
                    parentFolderItem.IsExpanded = true;
                }
                FolderItem newFolder = null;
                try
                {
                    newFolder = parentFolderItem.CreateSubfolderItem();
                }
                catch (Exception ex)
                {
                    // IO and access errors raise AccessDeniedOccurred. Any other exception is
                    // caught and leaves newFolder null, so nothing else happens.
                    if (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        FireAccessDeniedEvent();
                    }
                }

                if (newFolder != null)
                {
                    newFolder.IsSelected = true;
                    newFolder.IsInEditMode = true;
                }
            }
        }

        public void FireAccessDeniedEvent()
        {
            if (AccessDeniedOccurred != null)
            {
                AccessDeniedOccurred(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Folders of FolderType.user keep their current checkbox visibility. Recursion goes only
        /// into folders whose subfolders are already loaded, so unloaded branches keep the
        /// visibility they had.
        /// </summary>
        private void SetVisibleCheckBoxes(FolderItem item, Visibility visibleCheck)
        {
            if (item.FolderType != FolderType.user)
            {
                item.CheckBoxVisible = visibleCheck;
            }

            if (item.IsSubfoldersLoaded)
                foreach (FolderItem fChild in item.Children)
                {
                    SetVisibleCheckBoxes(fChild, visibleCheck);
                }
        }

        /// <summary>
        /// The walk is depth-first and handles each folder before its children. Before every folder
        /// it checks for cancellation and StopCreateCheckedList, reports the folder identifier as
        /// progress at 0 percent, and appends that folder's MediaItems. A false result from any
        /// level returns false all the way up.
        /// </summary>
        private bool FullCheckedList(FolderItem folder, BackgroundWorker bw)
        {
            if (bw.CancellationPending)
                return false;
            if (StopCreateCheckedList)
                return false;

            if (bw != null)
                bw.ReportProgress(0, folder.Identifier);

            foreach (ImportRecord m in folder.MediaItems)
            {
                _listCheckedFiles.Add(m);
            }

            if (!folder.HasChildren)
                return true;

            // This runs on the UI thread and blocks the worker until it finishes, so Children is
            // filled before the loop below reads it.
            Application.Current.Dispatcher.Invoke((Action)folder.LoadFoldersForDummy);

            foreach (FolderItem i in folder.Children)
            {
                if (!FullCheckedList(i, bw))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Assigns the fields directly, so SelectedFolderChanged and LastCheckedFolderChanged are
        /// not raised.
        /// </summary>
        private void Clear()
        {
            _displayedFolder = null;
            _lastCheckedFolder = null;
        }

        /// <summary>
        /// Only the direct children of the root are compared; deeper folders are never matched
        /// here.
        /// </summary>
        private FolderItem GetRootFolderItem(string identifier)
        {
            if (_root != null)
            {
                foreach (FolderItem folderItem in _root.Children)
                {
                    if (FileNameUtils.CompareDir(identifier, folderItem.Identifier))
                    {
                        return folderItem;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Every ancestor up to the root is expanded, but the item itself is left as it was.
        /// </summary>
        private void Expand(FolderItem item)
        {
            if (item.Parent == null)
            {
                return;
            }

            item.Parent.IsExpanded = true;
            Expand(item.Parent);
        }
        #endregion
    }
}
