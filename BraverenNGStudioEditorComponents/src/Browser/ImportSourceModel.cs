/*
 * Holds the state of an import browser. That state is the list of shown items, the set of checked
 * records, the selection (kept as record ids in a nested SelectionModel), the played item and the
 * thumbnail size. Items arrive through AddItems, which sorts each batch by creation time and skips
 * any record Id already shown. Changes are reported through OnPropertyChanged with fixed names
 * such as "AssetCollectionChanged" and "CheckedItem". PlayedItemId is the exception: it is
 * reported through the UI dispatcher. The visible asset type is kept in the shared
 * ImportControlPanelAdapter instance, and it filters check-all, uncheck-all and the visible count.
 */
using Braveren.NGStudio.Api.Import.ImportManagement;
using System.Windows.Input;
using System.Linq;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework;
using System;
using System.Collections.Generic;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using System.Collections.ObjectModel;
using System.Windows.Threading;


namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    /// <summary>
    /// 监视模型，用来做公共导入使用
    /// </summary>
    public class ImportSourceModel : Model, IImportSourceModel
    {
        /// <summary>
        /// Shown items. AddItems keeps them unique by Record.Id, and GetItem looks them up by that
        /// Id.
        /// </summary>
        ObservableCollection<IImportObject> _assetItemView;
        /// <summary>
        /// Checked records. Add reports true only for a newly checked record, and Remove works by
        /// Id, so the notifications below fire only on a real change.
        /// </summary>
        CheckCollection _checkedItems;

        string _playedItemId;
        /// <summary>
        /// While this is null, PlayedItemId changes raise no notification at all.
        /// </summary>
        Dispatcher _uiDispatcher;
        private SelectionModel<string> _selectionModel;
        delegate void NotifyPropertyChangedDelegate(string arg);
        /// <summary>
        /// Callback used only by RecoverItem. It may be null.
        /// </summary>
        private GetImportObjectDelegate GetImportObject; 

        ModelCommand _cmdCheckAll;
        ModelCommand _cmdUnCheckAll;

        double _itemDisplaySize = 128;

        /// <summary>
        /// The full-screen command starts as a no-op that can never execute. It is put back to that
        /// state whenever the selection becomes empty.
        /// </summary>
        ModelCommand _cmdFullScreen = new ModelCommand(a => { }, a => false);

        public ImportSourceModel(GetImportObjectDelegate getImportObject)
        {
            GetImportObject = getImportObject;

            _selectionModel = new SelectionModel<string>();
            this.AddNestedModel(_selectionModel);
            _selectionModel.SelectedItems.CollectionChanged += OnSelectedItemsChanged;

            _assetItemView = new ObservableCollection<IImportObject>();
            _checkedItems = new CheckCollection();

            // False sorts each added batch oldest first, true sorts it newest first, and null
            // leaves the batch in the caller's order.
            IsReversedSortBrowser = false;

            _cmdCheckAll = new ModelCommand(ExecuteCheckAll, CanExecuteCheckAll);
            _cmdUnCheckAll = new ModelCommand(ExecuteUnCheckAll, CanExecuteUnCheckAll);
        }

        /// <summary>
        /// Checks every shown item of the visible asset type, through SetCheckedAssetItemView with
        /// no id filter.
        /// </summary>
        public ICommand CmdCheckAll { get { return _cmdCheckAll; } }
        void ExecuteCheckAll(object param)
        {
            SetCheckedAssetItemView(true, null);
        }
        bool CanExecuteCheckAll(object param)
        {
            return true;
        }

        public ICommand CmdUnCheckAll { get { return _cmdUnCheckAll; } }
        void ExecuteUnCheckAll(object param)
        {
            SetCheckedAssetItemView(false, null);
        }
        bool CanExecuteUnCheckAll(object param)
        {
            return true;
        }

        public event EventHandler<BrowserItemExecuteEventArgs> BrowserItemExecute;
        public event EventHandler<BrowserSelectionChangedEventArgs> BrowserSelectionChanged;

        /// <summary>
        /// Invoke runs the notification on the UI thread at Send priority and blocks the caller
        /// until it finishes.
        /// </summary>
        void SendNotifyPropertyChanged(string propName)
        {
            if (_uiDispatcher != null)
            {
                _uiDispatcher.Invoke(DispatcherPriority.Send, new NotifyPropertyChangedDelegate(NotifyPropertyChanged), propName);
            }
        }

        /// <summary>
        /// The event receives the item objects for the whole current selection, not just the ids
        /// that changed. Ids no longer in the view resolve to null through GetItem.
        /// </summary>
        public void OnSelectedItemsChanged(object sender, NotifyBraverenCollectionChangedEventArgs e)
        {
            if (SelectedItems.Count == 0)
            {
                // A new command instance is assigned, so the setter sees a different value and
                // raises "CmdFullScreenView".
                CmdFullScreenView = new ModelCommand(a => { }, a => false);
            }

            List<IImportObject> removes = new List<IImportObject>();
             
            foreach (var item in SelectedItems)
            {
                removes.Add(GetItem(item));
            }
            if (BrowserSelectionChanged != null)
            {
                BrowserSelectionChanged(this, new BrowserSelectionChangedEventArgs(removes));
            }
        }

        public void NotifyPropertyChanged(string info) { this.OnPropertyChanged(info); }

        /// <summary>
        /// Returns before any lookup when no handler is attached. The single item passed on is null
        /// if the id is not in the view.
        /// </summary>
        public void TriggerBrowserItemExecute(string recordId)
        {
            if (BrowserItemExecute == null)
            {
                return;
            }

            IImportObject obj = GetItem(recordId);

            var items = new List<IImportObject>(1);
            items.Add(obj);
            BrowserItemExecute(this, new BrowserItemExecuteEventArgs(items));
        }

        /// <summary>
        /// One-shot stop flag: AddItems resets it and returns at its next item.
        /// </summary>
        public bool ForceBreakAddItems
        {
            get;
            set;
        }

        public bool? IsReversedSortBrowser { get; set; }

        /// <summary>
        /// The caller's list is sorted in place, and the items are appended after the ones already
        /// shown, so only each batch is ordered, not the whole view. Repeated Ids inside one batch
        /// are also skipped, because each check sees the items added earlier in the loop.
        /// </summary>
        public void AddItems(List<IImportObject> items)
        {
            if (IsReversedSortBrowser == true)
            {
                items.Sort(ReversCompareImportObjectByCreateTime);
            }
            else if(IsReversedSortBrowser == false)
            {
                items.Sort(CompareImportObjectByCreateTime);
            }
            bool collectionChanged = false;

            foreach (var item in items)
            {
                if (ForceBreakAddItems)
                {
                    // Items added before the stop stay in the view, but "AssetCollectionChanged"
                    // is not raised for them.
                    ForceBreakAddItems = false;
                    return;
                }

                // Each check scans the whole view, so adding m items to n shown ones costs about n
                // times m comparisons.
                if (AssetItemView.Count(p => p.Record.Id.Equals(item.Record.Id)) == 0)
                {
                    AssetItemView.Add(item);
                    collectionChanged = true;
                }
            }

            if (collectionChanged)
            {
                this.OnPropertyChanged("AssetCollectionChanged");
            }
        }

        /// <summary>
        /// Oldest first, with ties broken by display name. For example, two items with the same
        /// time named "b" and "a" return a positive value, so "a" comes first. When x has no name
        /// but y does, the result stays 0.
        /// </summary>
        private static int CompareImportObjectByCreateTime(IImportObject x, IImportObject y)
        {
            var dateTimeX = x.Record.CreateTime;
            var dateTimeY = y.Record.CreateTime;

            var compareResult = dateTimeX.CompareTo(dateTimeY);
            if (compareResult == 0)
            {
                // When both names are null or empty, string.Compare orders them without throwing. A
                // null y name with a non-empty x name sorts x after.
                if (!string.IsNullOrEmpty(x.Record.DisplayName) || string.IsNullOrEmpty(y.Record.DisplayName))
                {
                    return string.Compare(x.Record.DisplayName, y.Record.DisplayName);
                }
            }

            return compareResult;
        }
        /// <summary>
        /// Newest first. On equal times the names are compared in reverse, but the test still looks
        /// at x's name, so an unnamed x paired with a named y stays at 0.
        /// </summary>
        private static int ReversCompareImportObjectByCreateTime(IImportObject x, IImportObject y)
        {
            var dateTimeX = x.Record.CreateTime;
            var dateTimeY = y.Record.CreateTime;

            var compareResult = dateTimeY.CompareTo(dateTimeX);
            if (compareResult == 0)
            {
                if (!string.IsNullOrEmpty(x.Record.DisplayName) || string.IsNullOrEmpty(y.Record.DisplayName))
                {
                    return string.Compare(y.Record.DisplayName, x.Record.DisplayName);
                }
            }

            return compareResult;
        }

        /// <summary>
        /// Synchronized locks on this instance for the whole call, so ClearAll and SetCheckItems
        /// never overlap each other. The other members take no such lock.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void ClearAll()
        {
            this.SelectedItems.Clear();
            PlayedItemId = "";

            this.AssetItemView.Clear();

            this.CheckedItems.Clear();

            this.OnPropertyChanged("AssetCollectionChanged");
            this.OnPropertyChanged("CheckedItem");
        }

        /// <summary>
        /// Unlike ClearAll, the checked records are kept, so checks survive a reload of the view.
        /// No "CheckedItem" notification is raised.
        /// </summary>
        public void ClearAssetItems()
        {
            PlayedItemId = "";

            this.SelectedItems.Clear();

            this.AssetItemView.Clear();

            this.OnPropertyChanged("AssetCollectionChanged");
        }

        /// <summary>
        /// These are set just before "CheckedOneItem" or "UnCheckedOneItem" is raised, so handlers
        /// can read which record changed.
        /// </summary>
        public string LastCheckedOneItem { get; private set; }
        
        public string LastUnCheckedOneItem { get; private set; }

        /// <summary>
        /// Checking a record that is already checked changes nothing and raises nothing.
        /// </summary>
        public void CheckItem(ImportRecord record)
        {
            if (this.CheckedItems.Add(record))
            {
                this.OnPropertyChanged("CheckedItem");

                LastCheckedOneItem = record.Id;
                this.OnPropertyChanged("CheckedOneItem");
            }
        }

        public void UnCheckItem(ImportRecord record)
        {
            if (this.CheckedItems.Remove(record.Id))
            {
                this.OnPropertyChanged("CheckedItem");

                LastUnCheckedOneItem = record.Id;
                this.OnPropertyChanged("UnCheckedOneItem");
            }
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void SetCheckItems(List<ImportRecord> records, bool setCheck, bool notifyEnabled)
        {
            bool changed = false;
            foreach (var record in records)
            {
                if (setCheck)
                {
                    if (this.CheckedItems.Add(record))
                    {
                        changed = true;
                    }
                }
                else
                {
                    if (this.CheckedItems.Remove(record.Id))
                    {
                        changed = true;
                    }
                }
            }

            if (changed && notifyEnabled)
            {
                this.OnPropertyChanged("CheckedItem");
            }
        }

        /// <summary>
        /// A null onlyIds means every item in the view. Items of another type than VisibleAsset are
        /// skipped unless VisibleAsset is All.
        /// </summary>
        public void SetCheckedAssetItemView(bool isChecked, IEnumerable<string> onlyIds)
        {
            // A single "CheckedItem" notification covers the whole pass. onlyIds.Contains is
            // evaluated once per shown item.
            bool changed = false;
            foreach (var item in this.AssetItemView)
            {
                if (onlyIds == null || onlyIds.Contains(item.Record.Id))
                {
                    if (this.VisibleAsset == global::Braveren.NGStudio.Api.Import.ImportManagement.ImportItemAssetType.All ||
                        item.Record.AssetType == this.VisibleAsset)
                    {
                        if (isChecked)
                        {
                            if (this.CheckedItems.Add(item.Record))
                            {
                                changed = true;
                            }
                        }
                        else
                        {
                            if (this.CheckedItems.Remove(item.Record.Id))
                            {
                                changed = true;
                            }
                        }
                    }
                }
            }

            if (changed)
            {
                this.OnPropertyChanged("CheckedItem");
            }
        }

        /// <summary>
        /// Ignores VisibleAsset and returns the ids in view order. For example, a view of A, B, C
        /// with only B checked gives A, C.
        /// </summary>
        public List<string> GetUncheckedItemsIds()
        {
            List<string> retval = new List<string>();

            foreach (var item in this.AssetItemView)
            {
                if (!this.CheckedItems.Contains(item.Record.Id))
                {
                    retval.Add(item.Record.Id);
                }
            }

            return retval;
        }

        /// <summary>
        /// These bounds are used by the ItemDisplaySize setter.
        /// </summary>
        public double ItemDisplayMinSize { get { return 80; } }
        public double ItemDisplayMaxSize { get { return 256; } }

        public double ItemDisplaySize
        {
            get
            {
                return _itemDisplaySize;
            }
            set
            {
                // Values are clamped: 300 becomes 256 and 50 becomes 80. The notification is
                // raised even when the stored value does not change.
                if (value < ItemDisplayMinSize) _itemDisplaySize = ItemDisplayMinSize;
                else if (value > ItemDisplayMaxSize) _itemDisplaySize = ItemDisplayMaxSize;
                else _itemDisplaySize = value;

                this.OnPropertyChanged("ItemDisplaySize");
            }
        }

        public Dispatcher UiDispatcher { get { return _uiDispatcher; } set { _uiDispatcher = value; } }
        /// <summary>
        /// Same collection as SelectedItems. Assigning clears it and then adds the new ids one at a
        /// time.
        /// </summary>
        public IList<string> SelectedRecords { get { return _selectionModel.SelectedItems; } set { _selectionModel.SelectedItems.Clear(); foreach (var item in value) { _selectionModel.SelectedItems.Add(item); } } }
        public string PlayedItemId
        {
            get
            {
                return _playedItemId;
            }
            // Notifies even when the value is unchanged, and only when UiDispatcher has been set.
            set
            {
                _playedItemId = value;
                SendNotifyPropertyChanged("PlayedItemId");
            }
        }


        /// <summary>
        /// With All this is the full count. Otherwise it counts only the items whose asset type
        /// matches.
        /// </summary>
        public int VisibleAssetCount
        {
            get
            {
                if (this.VisibleAsset == ImportItemAssetType.All)
                {
                    return this.AssetItemView.Count;
                }

                return this.AssetItemView.Count(p => p.Record.AssetType.Equals(this.VisibleAsset));
            }
        }

        /// <summary>
        /// First throws when no item matches, and that exception is turned into null. The lookup is
        /// a linear scan.
        /// </summary>
        public IImportObject GetItem(string id)
        {
            try
            {
                return this.AssetItemView.First(p => p.Record.Id == id);
            }
            catch
            {
                return null;
            }
        }

        public ObservableCollection<IImportObject> AssetItemView
        {
            get
            {
                return _assetItemView;
            }
        }

        public CheckCollection CheckedItems
        {
            get
            {
                return _checkedItems;
            }
        }

        public IList<string> SelectedItems
        {
            get
            {
                return _selectionModel.SelectedItems;
            }
            set
            {
                _selectionModel.SelectedItems.Clear();
                foreach (var item in value)
                {
                    _selectionModel.SelectedItems.Add(item);
                }
            }
        }

        /// <summary>
        /// The value lives in the shared adapter instance, so it is the same for every reader.
        /// "VisibleAssetChanged" is raised only when this setter changes it, not when the adapter
        /// is changed some other way.
        /// </summary>
        public ImportItemAssetType VisibleAsset
        {
            get
            {
                return ImportControlPanelAdapter.Instance.ItemAssetType;
            }
            set
            {
                if (value != this.VisibleAsset)
                {
                    ImportControlPanelAdapter.Instance.ItemAssetType = value;
                    this.OnPropertyChanged("VisibleAssetChanged");
                }
            }
        }

        /// <summary>
        /// Builds an object through the callback without looking in the view or adding to it. It
        /// returns null when no callback was given.
        /// </summary>
        public IImportObject RecoverItem(string id)
        {
            IImportObject importObject = null;
            
            if (GetImportObject != null)
            {
               importObject = GetImportObject(id);
            }

            return importObject;
        }

        #region 界面 command 集合
        public ModelCommand CmdFullScreenView
        {
            get { return _cmdFullScreen; }
            // Raises "CmdFullScreenView" only when a different command is assigned.
            set 
            {
                if (_cmdFullScreen != value)
                {
                    _cmdFullScreen = value;
                
                    this.OnPropertyChanged("CmdFullScreenView");
                }
            }
        }
        #endregion
    }
}
