/*
 * Hosts the folder tree of the import browser and fills the attached ImportSourceModel with the
 * media of the folder being shown. A background watch thread, started on load and stopped on
 * unload, polls the tree provider and each device's provider every 500 ms. When the shown folder
 * changes, or the duplicate setting changes, it stops any running fill thread and starts a new
 * one. That fill thread builds import objects from the folder's records, can run duplicate checks,
 * and reports progress and results through the model's UI dispatcher. Both threads share fields
 * and the lock obj, which guards thread joins and every UI call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.FileSystem;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.Wpd;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.Device.Wpd;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    public partial class ShellControl : System.Windows.Controls.UserControl, IModelChangeTrackerTarget<ShellControl>
    {
        #region Variables

        /// <summary>
        /// Index into the device list of the device whose folder is being filled, or -1 when the
        /// main provider's folder is shown.
        /// </summary>
        public int _currentWpdNumber = -1;

        /// <summary>
        /// Last folder seen for each device, kept by index alongside the device list, so the watch
        /// loop can tell which device changed.
        /// </summary>
        private List<FolderItem> _wpdFolderItemList = new List<FolderItem>();

        /// <summary>
        /// Set when the duplicate setting changes; it makes the watch loop fill the same folder
        /// once more.
        /// </summary>
        private bool _ignoreDuplicatesChanged = false;
        /// <summary>
        /// Taken by the stop methods while they join a thread and by each dispatcher call from the
        /// worker threads.
        /// </summary>
        private object obj = new object();
        /// <summary>
        /// Stop flags polled by the watch and fill loops; the stop methods set them before joining
        /// so the threads leave their loops.
        /// </summary>
        private bool _stopWatchThread = false;
        private bool _stopFullThread = false;
        private ModelChangeTracker<ShellControl> _tracker;
        /// <summary>
        /// Identifier of the folder last handed to a fill thread; it is emptied on each watch
        /// start, so the first pass always fills.
        /// </summary>
        private string _displayedFolder;
        private ITreeShellProvider _treeShellProvider;
        private readonly string _noItemsTextMessage = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportSourceBrowser.NoItemsText");
        private readonly string _creatingMediaFilesListMessage = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportSourceBrowser.CreatingMediaFilesList");

        private FolderItem _folderItem;
        private FolderItem _oldFolderItem;
        private Thread _threadWatch;
        private Thread _threadFull;
        /// <summary>
        /// Ids to leave unchecked after a fill: seeded from the model when the same folder is
        /// filled again, then extended with duplicates found.
        /// </summary>
        private HashSet<string> _uncheckedItems;

        #endregion

        #region Properties

        public Visibility MoreButtonVisibility
        {
            get { return treeShellControl.MoreButtonVisibility; }
            set { treeShellControl.MoreButtonVisibility = value; }
        }

        public bool DeviceDuplicationCheck { get; set; }

        public bool DBDuplicationCheck { get; set; }

        /// <summary>
        /// Exposes _currentWpdNumber one-based: -1 (the main provider's folder) reads as 0 and
        /// device index 2 reads as 3; the setter stores value - 1.
        /// </summary>
        public int currentWpdDeviceNumber
        {
            get { return _currentWpdNumber + 1; }
            set
            {
                if (_currentWpdNumber != value)
                {
                    _currentWpdNumber = value - 1;
                }
            }
        }

        #endregion

        #region Events

        public event EventHandlerT<string> SelectedFolderChanged;

        protected void OnSelectedFolderChanged(string e)
        {
            // The delegate is copied first, so a handler removed on another thread between the
            // check and the call cannot leave it null.
            var temp = SelectedFolderChanged;
            if (temp != null)
            {
                temp.Invoke(e);
            }
        }

        #endregion Events

        #region Constructor

        static ShellControl()
        {
            ModelChangeTracker<ShellControl>.Init();
        }

        public ShellControl()
        {
            InitializeComponent();
            _tracker = new ModelChangeTracker<ShellControl>(this, OnModelPropertyChanged);
            _tracker.ModelHandlerInstalled += OnModelHandlerInstalled;
            _tracker.ModelHandlerReleased += OnModelHandlerReleased;
            // Both duplicate checks start off; they only take effect when the control panel's mode
            // is IgnoreDuplication.
            DBDuplicationCheck = false;
            DeviceDuplicationCheck = false;
        }

        #endregion Constructor

        #region Public variables
        public TreeShellControl TreeShellControl
        {
            get { return treeShellControl; }
        }

        #endregion Public variables

        #region Private Properties

        private ImportSourceModel SourceModel
        {
            get { return DataContext as ImportSourceModel; }
        }

        #endregion Private Properties

        #region Public Properties

        public ITreeShellProvider TreeShellProvider
        {
            get { return _treeShellProvider; }
            set
            {
                _treeShellProvider = value;
                if (_treeShellProvider != null)
                {
                    // A new provider rebinds the tree to its folder list and shows its checkbox
                    // visibility on the more button: pressed when checkboxes are visible, normal
                    // otherwise.
                    treeShellControl.DataContext = _treeShellProvider.GetFolderList();
                    treeShellControl.TreeItemsRefresh();
                    if (_treeShellProvider.CheckBoxVisible)
                        treeShellControl.moreButton.State = TriState.Press;
                    else
                        treeShellControl.moreButton.State = TriState.Normal;
                }

                treeShellControl.moreButton.Click += MoreButton_Click;
            }
        }

        private void MoreButton_Click(object sender, RoutedEventArgs e)
        {
            if (TreeShellProvider != null) //更多按钮
                TreeShellProvider.CheckBoxVisible = (treeShellControl.moreButton.State == TriState.Normal);
        }

        private void OnControlPanelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the duplication setting matters here; the flag makes the watch loop fill the
            // shown folder again even though its identifier has not changed.
            if (e.PropertyName.Equals("ignore_duplication"))
            {
                _ignoreDuplicatesChanged = true;
            }
        }
        #endregion Public Properties

        #region Event Handlers

        private void OnModelHandlerInstalled(object sender, EventArgs e)
        {
            // The control-panel subscription is added when the tracker installs a model and
            // removed when the tracker releases it.
            ImportControlPanelAdapter.Instance.PropertyChanged += OnControlPanelPropertyChanged;
        }

        private void OnModelHandlerReleased(object sender, EventArgs e)
        {
            ImportControlPanelAdapter.Instance.PropertyChanged -= OnControlPanelPropertyChanged;
        }

        public void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, "CheckedItem"))
            {
                if (TreeShellProvider != null)
                {
                    FolderItem folderItem = TreeShellProvider.DisplayedFolder;
                }
            }
        }

        #endregion Event Handlers

        #region Internal
        /// <summary>
        /// 开始监视选中的文件夹
        /// </summary>
        public void StartWatchSelectedFolder()
        {
            if (TreeShellProvider != null)
            {
                // Emptying the identifier makes the first poll see a change and start a fill, even
                // for the folder shown before.
                _displayedFolder = string.Empty;
                StopWatchSelectedFolder();
                // The flag is cleared for the new thread; any older watch thread still running
                // leaves through the identity check in its loop.
                _stopWatchThread = false;
                string message = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportSourceBrowser.ScanningForMedia");
                this.OnSelectedFolderChanged(message);
                ParameterizedThreadStart threadStart = new ParameterizedThreadStart(WatchSelectedFolder);
                _threadWatch = new Thread(threadStart);
                _threadWatch.IsBackground = true;
                // The source model is read here on the calling thread and passed in as the
                // thread's argument; as a background thread it does not keep the process alive.
                _threadWatch.Start(SourceModel);
            }
        }

        private void StopFullThread()
        {
            // The flag is raised before the lock is taken, so the fill loop leaves at its next
            // check even if the lock is not obtained within two seconds; in that case the thread
            // is not joined.
            _stopFullThread = true;
            bool lockAcquired = Monitor.TryEnter(obj, 2000);
            try
            {
                if (lockAcquired && _threadFull != null)
                {
                    ResDebug.wPrintf(997u, 0, string.Format("Stop full thread. Thread state:{0}{1}", _threadFull.ThreadState, Environment.NewLine));
                    if (_threadFull.IsAlive)
                    {
                        ResDebug.wPrintf(997u, 0, string.Format("Join full thread.{0}", Environment.NewLine));
                        // While this join holds obj, each dispatcher call of the fill thread waits
                        // up to one second for the lock and is then skipped, so the thread can
                        // reach its next stop check.
                        _threadFull.Join();
                    }
                }
            }
            finally
            {
                if (lockAcquired)
                {
                    Monitor.Exit(obj);
                }
            }
        }

        /// <summary>
        /// 停止监视选中的文件夹
        /// </summary>
        public void StopWatchSelectedFolder()
        {
            // Works like StopFullThread for the watch thread: set the flag, try the lock for two
            // seconds, and join only if the lock was obtained.
            _stopWatchThread = true;
            bool lockAcquired = Monitor.TryEnter(obj, 2000);
            try
            {
                if (lockAcquired && _threadWatch != null)
                {
                    ResDebug.wPrintf(997u, 0, string.Format("Stop watch selected folder. Thread state:{0}{1}", _threadWatch.ThreadState, Environment.NewLine));
                    if (_threadWatch.IsAlive)
                    {
                        ResDebug.wPrintf(997u, 0, string.Format("Join thread watch.{0}", Environment.NewLine));
                        _threadWatch.Join();
                    }
                }
            }
            finally
            {
                if (lockAcquired)
                {
                    Monitor.Exit(obj);
                }
            }
        }

        /// <summary>
        /// Sets a folder's three-state check mark from how many of its records' ids are in
        /// CheckedItems, then repeats for each parent. Example: 3 of 3 checked gives true, 0 of 3
        /// gives false, 1 of 3 gives null (mixed).
        /// </summary>
        private void SetCheckedShell(FolderItem folderItem, bool? prevStatis)
        {
            if (folderItem == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(folderItem.Identifier))
            {
                return;
            }
            // A folder without media records takes the state passed in, which on the way up is its
            // child's state; its parent is then updated with that same state.
            if (folderItem.MediaItems.Count == 0)
            {
                folderItem.SetSpecialCheckItem(prevStatis);
                if (folderItem.Parent != null)
                {
                    SetCheckedShell(folderItem.Parent, prevStatis);
                }
                return;
            }
            bool allSelectd = true;
            bool noneSelected = true;
            foreach (ImportRecord record in folderItem.MediaItems)
            {
                if (allSelectd && !SourceModel.CheckedItems.Contains(record.Id))
                {
                    allSelectd = false;
                }
                if (noneSelected && SourceModel.CheckedItems.Contains(record.Id))
                {
                    noneSelected = false;
                }
                // Scanning stops once both flags are false, since the state is already mixed.
                if (!allSelectd && !noneSelected)
                {
                    break;
                }
            }

            bool? nodeState = null;
            if (allSelectd && !noneSelected) nodeState = true;
            if (noneSelected && !allSelectd) nodeState = false;

            folderItem.SetSpecialCheckItem(nodeState);

            if (folderItem.Parent != null)
            {
                SetCheckedShell(folderItem.Parent, nodeState);
            }
        }



        private void WatchSelectedFolder(object param)
        {
            // Only an ImportSourceModel argument runs the loop; any other argument ends the thread
            // at once.
            ImportSourceModel sourceModel = param as ImportSourceModel;
            if (sourceModel != null)
            {
                if (TreeShellProvider is FSTreeShellProvider)
                {
                    foreach (var wpdModel in (TreeShellProvider as FSTreeShellProvider).wpdModelList)
                    {
                        // Fill the per-device list once, so the loop can compare by index; devices
                        // added later to wpdModelList get their slot in the loop.
                        _wpdFolderItemList.Add(wpdModel.TreeShellProvider.DisplayedFolder);
                    }
                }
                while (true)
                {
                    // The loop ends when it is stopped or when a newer watch thread has replaced
                    // this one in _threadWatch.
                    if (_stopWatchThread || _threadWatch != Thread.CurrentThread)
                    {
                        break;
                    }

                    if (TreeShellProvider != null)
                    {
                        bool shouldStart = false;
                        bool ignoreDuplication = false;

                        FolderItem item = TreeShellProvider.DisplayedFolder;
                        // A new folder in the main provider takes over and resets the device index
                        // to -1.
                        if (item != _oldFolderItem)
                        {
                            _oldFolderItem = item;
                            _folderItem = item;
                            _currentWpdNumber = -1;
                        }

                        if (TreeShellProvider is FSTreeShellProvider)
                        {
                            List<WpdModel> wpdModelList = (TreeShellProvider as FSTreeShellProvider).wpdModelList;
                            for (int i = 0; i < wpdModelList.Count; i++)
                            {
                                WpdModel item2 = wpdModelList[i];
                                if (i >= _wpdFolderItemList.Count)
                                {
                                    _wpdFolderItemList.Add(item2 != null && item2.TreeShellProvider != null ? item2.TreeShellProvider.DisplayedFolder : null);
                                }
                                // Only the first device whose folder changed since the last pass
                                // is used in this pass; it overrides the main provider's folder.
                                // Example: device 0 unchanged and device 1 changed sets
                                // _folderItem to device 1's folder and the index to 1.
                                if (item2 != null && item2.TreeShellProvider != null && item2.TreeShellProvider.DisplayedFolder != null)
                                {
                                    FolderItem currentItem = item2.TreeShellProvider.DisplayedFolder;
                                    if (currentItem != _wpdFolderItemList[i])
                                    {
                                        _wpdFolderItemList[i] = currentItem;
                                        _folderItem = currentItem;
                                        _currentWpdNumber = i;
                                        break;
                                    }
                                }
                            }
                        }

                        if (_folderItem != null)
                        {
                            // A fill starts for a new identifier, or for the same identifier after
                            // the duplicate setting changed; the flag is cleared here.
                            if (!string.Equals(_folderItem.Identifier, _displayedFolder) ||
                                (string.Equals(_folderItem.Identifier, _displayedFolder) && _ignoreDuplicatesChanged))
                            {
                                if (_ignoreDuplicatesChanged)
                                {
                                    _ignoreDuplicatesChanged = false;
                                }

                                // True only when the same folder is filled again, which keeps the
                                // model's current unchecked ids.
                                ignoreDuplication = String.Equals(_displayedFolder, _folderItem.Identifier);
                                _displayedFolder = _folderItem.Identifier;
                                shouldStart = true;
                            }
                        }

                        if (shouldStart)
                        {
                            // The running fill is stopped before the shared fields it reads are
                            // replaced; the unchecked set is then seeded or cleared for the new
                            // fill.
                            StopFullThread();
                            _uncheckedItems = ignoreDuplication ? new HashSet<string>(sourceModel.GetUncheckedItemsIds()) : null;
                            _stopFullThread = false;
                            // The scanning message is posted on the UI thread before the fill
                            // thread starts.
                            SourceModelUIInvoke(sourceModel, new ThreadStart(() =>
                            {
                                string messageString = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportSourceBrowser.ScanningForMedia");
                                OnSelectedFolderChanged(messageString);
                            }));
                            ParameterizedThreadStart threadStart = new ParameterizedThreadStart(FullSelectedFolder);
                            _threadFull = new Thread(threadStart);
                            _threadFull.IsBackground = true;
                            _threadFull.Start(sourceModel);
                        }
                        // Checked again before sleeping, so a stop during this pass ends the loop
                        // without the 500 ms wait.
                        if (_stopWatchThread || _threadWatch != Thread.CurrentThread)
                        {
                            break;
                        }
                        Thread.Sleep(500);
                    }
                }
            }
        }

        private void FullSelectedFolder(object param)
        {
            // Folder and device index are copied on entry, because the watch thread may change
            // these fields while this fill runs.
            FolderItem folderItem = _folderItem;
            int wpdNumber = _currentWpdNumber;
            if (_stopFullThread || folderItem == null || param == null)
            {
                return;
            }
            ImportSourceModel sourceModel = param as ImportSourceModel;
            if (sourceModel != null)
            {
                // The model's items and checks are cleared on the UI thread before the listing
                // starts, and Invoke waits for that to finish.
                SourceModelUIInvoke(sourceModel, new ThreadStart(() =>
                {
                    sourceModel.ClearAssetItems();
                    sourceModel.CheckedItems.Clear();
                    }));
                if (_stopFullThread)
                {
                    return;
                }
                List<IImportObject> addList = new List<IImportObject>();
                if (!string.IsNullOrEmpty(folderItem.Identifier))
                {
                    int index = 0;
                    folderItem.IsMediaItemsLoaded = false;
                    // The folder's media is marked as not loaded, and the loop runs over a copy of
                    // MediaItems, so later changes to the folder's list do not affect this loop.
                    List<ImportRecord> list = new List<ImportRecord>(folderItem.MediaItems);
                    int count = list.Count;
                    foreach (ImportRecord record in list)
                    {
                        if (_stopFullThread)
                        {
                            break;
                        }
                        IImportObject awrapperImportObject = null;
                        if (TreeShellProvider is FSTreeShellProvider && folderItem is WpdFolderItem)
                        {
                            // Device folders must be turned into objects by their own device
                            // provider, chosen by the device index taken when the listing began.
                            awrapperImportObject = (TreeShellProvider as FSTreeShellProvider).wpdModelList[wpdNumber].TreeShellProvider.CreateImportObject(record);
                        }
                        else
                        {
                            awrapperImportObject = TreeShellProvider.CreateImportObject(record);
                        }

                        // Records for which the provider returns no object are left out of the
                        // list but still counted in the progress.
                        if (awrapperImportObject != null)
                        {
                            addList.Add(awrapperImportObject);
                        }
                        index++;
                        string fileName = record.DisplayName;
                        if (_stopFullThread)
                        {
                            break;
                        }
                        // Invoke waits for the UI thread, so each progress text shows this pass's
                        // index and file name. Example: the third of ten records shows "(3/10) "
                        // and its name after the localized text.
                        SourceModelUIInvoke(sourceModel, new ThreadStart(() =>
                        {
                            OnSelectedFolderChanged(_creatingMediaFilesListMessage + string.Format("({0}/{1}) {2}", index, count, fileName));
                        }));
                    }
                }

                // A stop during the listing ends the fill here, before the duplicate checks and
                // before anything is added to the model.
                if (_stopFullThread)
                {
                    return;
                }
                // Duplicate checks run only when duplicates are to be ignored; duplicates found are
                // added to the unchecked set.
                if (ImportControlPanelAdapter.Instance.IgnoreDuplication == IgnoreDuplicationMode.IgnoreDuplication)
                {
                    int index = 0;
                    // The progress total is the folder's record count, which can be larger than
                    // addList when some records produced no object.
                    int count = folderItem.MediaItems.Count;
                    foreach (IImportObject braverenWrapperImportObject in addList)
                    {
                        if (_stopFullThread)
                        {
                            return;
                        }
                        // Checks run only on records not checked before; each check that is turned
                        // on may set IsDuplicated.
                        if (!braverenWrapperImportObject.Record.IsDuplicated.HasValue)
                        {
                            if (DeviceDuplicationCheck)
                            {
                                braverenWrapperImportObject.Record.DeviceDuplicationCheck();
                            }
                            if (DBDuplicationCheck)
                            {
                                braverenWrapperImportObject.Record.DBDuplicationCheck();
                            }
                        }
                        // Each record flagged as a duplicate is left unchecked after the add; the
                        // set is created here when this fill did not seed it.
                        if (braverenWrapperImportObject.Record.IsDuplicated == true)
                        {
                            if (_uncheckedItems == null)
                            {
                                _uncheckedItems = new HashSet<string>();
                            }
                            _uncheckedItems.Add(braverenWrapperImportObject.Record.Id);
                        }
                        index++;
                        SourceModelUIInvoke(sourceModel, new ThreadStart(() =>
                        {
                            string messageString = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ShellControl.FullSelectedFolder.ItemsDuplicationCheck");
                            OnSelectedFolderChanged(string.Format(messageString, index, count));
                        }));
                    }
                }

                if (_stopFullThread)
                {
                    return;
                }
                // The final update runs on the UI thread: all added items are checked, then the
                // ids in _uncheckedItems are unchecked; an empty listing clears the model.
                SourceModelUIInvoke(sourceModel, new ThreadStart(() =>
                {
                    OnSelectedFolderChanged(_noItemsTextMessage);
                    if (addList.Count > 0)
                    {
                        sourceModel.AddItems(addList);
                        sourceModel.SetCheckedAssetItemView(true, null);
                        if (_uncheckedItems != null)
                        {
                            sourceModel.SetCheckedAssetItemView(false, _uncheckedItems);
                        }
                    }
                    else
                    {
                        sourceModel.ClearAll();
                    }
                }));
            }
        }

        private void SourceModelUIInvoke(ImportSourceModel sourceModel, Delegate method)
        {
            // Each UI call waits up to one second for obj; if a stop method holds the lock longer,
            // the delegate is not run at all.
            bool lockAcquired = Monitor.TryEnter(obj, 1000);
            try
            {
                if (lockAcquired)
                {
                    // Invoke is synchronous at Render priority, so the worker waits for the UI
                    // thread while holding obj.
                    sourceModel.UiDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, method);
                }
            }
            finally
            {
                if (lockAcquired)
                {
                    Monitor.Exit(obj);
                }
            }
        }

        #endregion Private Member Functions
        #region UC Event

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The watch thread runs only while the control is loaded; unloading stops it.
            StartWatchSelectedFolder();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            StopWatchSelectedFolder();
        }
        public ModelChangeTracker<ShellControl> ChangeTracker
        {
            get { return _tracker; }
        }
        #endregion UC Event
    }
}
