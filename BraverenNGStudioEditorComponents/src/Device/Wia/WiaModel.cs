/*
 * Drives import from one WIA device. Activate takes the device, clears the source model and starts
 * a background thread that connects and builds the tree shell provider, reporting progress through
 * DeviceState and DeviceStateChanged. The checked items of the ImportSourceModel feed
 * ModelActionEnabled, GetImportSize and GetImportTask, which turns each checked WiaImportRecord
 * into a WiaItem and queues them sorted by creation time. Low-disk, checked-item and
 * device-refresh events raise model notifications again so listeners read these values anew.
 * Initialize and Shutdown add and remove the source-model handlers, and Deactivate undoes Activate
 * by aborting initialization, unhooking the refresh handler and clearing the items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.Wia;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell;
using Braveren.NGStudio.EditorComponents.Import.ThumbnailGenerator.Wia;
using Braveren.NGStudio.EditorComponents.Import.Browser.PathRequest;
using Braveren.NGStudio.EditorComponents.Import.Device.FileSystem;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
using CyriRel;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Wia
{
    public class WiaModel : DeviceModel, IWiaModel
    {
        #region Data Member

        /// <summary>
        /// Within this class only Initialization takes this lock, so two initialization threads
        /// from back-to-back activations cannot connect the device or build a tree shell provider
        /// at the same time.
        /// </summary>
        private object _lockObj = new object();

        private ImportSourceModel _sourceModel;
        private WiaDevice _imageDevice;

        private Thread _initializationThread;

        /// <summary>
        /// Holds the progress text set by Initialization. It is empty before the first activation
        /// and again once initialization ends, whether or not the device connected.
        /// </summary>
        private string _deviceState = string.Empty;

        private DateCorrectionSettings _dateCorrectionSettings;
        private ILowDiskSpaceObserver _lowDiskSpaceObserver;

        private WiaTreeShellProvider _treeShellProvider;

        #endregion

        #region Properties

        /// <summary>
        /// Enabled only when at least one item is checked and no low-disk flag meets a nonzero size
        /// of its own media kind. For example, with photos low on space but PictureSize 0 and
        /// VideoSize 5 while video space is fine, the action stays enabled. With PictureSize 3
        /// instead, it is disabled.
        /// </summary>
        public override bool ModelActionEnabled
        {
            get
            {
                bool actionState = false;
                if (SourceModel != null && SourceModel.CheckedItems.Count > 0)
                {
                    actionState = true;
                    if (_lowDiskSpaceObserver != null)
                    {
                        if ((_lowDiskSpaceObserver.VideoLowDiskSpace && SourceModel.CheckedItems.VideoSize > 0) ||
                            (_lowDiskSpaceObserver.AudioLowDiskSpace && SourceModel.CheckedItems.AudioSize > 0) ||
                            (_lowDiskSpaceObserver.PhotoLowDiskSpace && SourceModel.CheckedItems.PictureSize > 0))
                        {
                            actionState = false;
                        }
                    }
                }
                return actionState;
            }
        }

        public WiaDevice Device
        {
            get
            {
                return _imageDevice;
            }
        }

        public string DeviceState
        {
            get
            {
                return _deviceState;
            }
        }

        public ITreeShellProvider TreeShellProvider
        {
            get
            {
                return _treeShellProvider;
            }
        }

        public ImportSourceModel SourceModel
        {
            get
            {
                return _sourceModel;
            }
        }

        public DateCorrectionSettings DateCorrectionSettings
        {
            get { return _dateCorrectionSettings; }
            set { _dateCorrectionSettings = value; }
        }

        #endregion

        #region Method

        public WiaModel()
        {
            _lowDiskSpaceObserver = PublicInterface.Get<ILowDiskSpaceObserver>();
            _lowDiskSpaceObserver.AudioLowDiskSpaceChanged += OnLowDiskSpaceStateChanged;
            _lowDiskSpaceObserver.PhotoLowDiskSpaceChanged += OnLowDiskSpaceStateChanged;
            _lowDiskSpaceObserver.VideoLowDiskSpaceChanged += OnLowDiskSpaceStateChanged;

            // The source model is registered as a nested model, and its checked items are what
            // every size and task query below reads.
            _sourceModel = new ImportSourceModel(null);
            _sourceModel.IsReversedSortBrowser = false;

            AddNestedModel(_sourceModel);

            ICache cache = Caches.ThumbnailCache;
            // This registration runs on each construction, so thumbnails of WiaThumbnailSource
            // items are produced by a WiaThumbnailGenerator.
            cache.RegisterGenerator<WiaThumbnailSource>(new WiaThumbnailGenerator());

            _dateCorrectionSettings = new DateCorrectionSettings();
        }

        #region General Method

        /// <summary>
        /// Stores the text before raising the event, so a handler reading DeviceState sees the new
        /// value. When called from Initialization, handlers run on the initialization thread, not
        /// the caller of Activate.
        /// </summary>
        private void SetDeviceState(string state)
        {
            _deviceState = state;
            EventHandler<DeviceStateEventArgs> handler = DeviceStateChanged;
            if (handler != null)
            {
                handler(this, new DeviceStateEventArgs(state));
            }
        }

        public event EventHandler<DeviceStateEventArgs> DeviceStateChanged;

        #endregion

        #region Override

        public override string Description
        {
            get { return "WiaModel"; }
        }

        /// <summary>
        /// Adds the source-model handlers. Shutdown removes the same pair, so the two calls must be
        /// paired.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            InitHandlers();
        }

        public override bool Shutdown()
        {
            UnInitHandlers();

            return base.Shutdown();
        }

        #endregion

        /// <summary>
        /// Each size comes from the checked items only. Any file type other than audio, still
        /// picture or video counts as 0 bytes.
        /// </summary>
        public override long GetImportSize(AssetImportFileType itemType)
        {
            switch (itemType)
            {
                case AssetImportFileType.Audio:
                    return SourceModel.CheckedItems.AudioSize;
                case AssetImportFileType.PictureStill:
                    return SourceModel.CheckedItems.PictureSize;
                case AssetImportFileType.Video:
                    return SourceModel.CheckedItems.VideoSize;
                default:
                    return 0;
            }
        }

        public override TaskMode TaskMode
        {
            get { return TaskMode.Import; }
        }

        /// <summary>
        /// Returns an empty task when nothing is checked or the root model is not an ImportModel,
        /// and also when no checked record yields a WiaItem.
        /// </summary>
        public override ImportTask GetImportTask()
        {
            ImportTask task = new ImportTask();

            ImportModel importModel = this.FindRootModel() as ImportModel;

            if (_sourceModel.CheckedItems.Count > 0 && (importModel != null))
            {
                ImportSettings importSettings = ImportControlPanelAdapter.Instance.CollectImportSettings();

                // Outside JohanssonUIMode duplicate verification is always turned back on,
                // whatever the control panel collected.
                if (!importModel.JohanssonUIMode)
                {
                    importSettings.IgnoreDuplicationVerification = false;
                }

                // A move whose settings keep the originals is turned into one that deletes them
                // when CheckDeleteOriginalItemState returns true.
                if (importSettings.ItemAction == ItemActions.Move
                    && importSettings.DeleteOriginal == DeleteOriginalType.No
                    && CheckDeleteOriginalItemState())
                {
                    importSettings.DeleteOriginal = DeleteOriginalType.Yes;
                }

                importSettings.DateCorrectionSettings = _dateCorrectionSettings;

                List<ImportItem> thumbImportItemList = new List<ImportItem>();

                foreach (ImportRecord record in _sourceModel.CheckedItems)
                {
                    // Duplicates are skipped only in the IgnoreDuplication mode. Other modes pass them on to
                    // the item and its settings.
                    if (importSettings.IgnoreDuplication == IgnoreDuplicationMode.IgnoreDuplication)
                    {
                        if (record.IsDuplicated == true)
                        {
                            continue;
                        }
                    }

                    // Records that are not WiaImportRecord, or that lack a file item, are skipped,
                    // as is every record while no device has been activated.
                    WiaImportRecord WiaRecord = record as WiaImportRecord;
                    if (WiaRecord != null)
                    {
                        WiaFileDeviceItem fileItem = WiaRecord.FileDeviceItem;
                        if (fileItem != null && _imageDevice != null)
                        {
                            ImportItem item = new WiaItem(_imageDevice, fileItem, importSettings);
                            thumbImportItemList.Add(item);
                        }
                    }
                }

                if (thumbImportItemList.Count == 0)
                {
                    return task;
                }

                // Sorting by creation time comes before animation grouping, so
                // GetItemsAsAnimationImport receives the items in time order, and the queue keeps
                // whatever order it returns.
                thumbImportItemList.Sort(FileSystemModel.CompareImportObjectByCreateTime);

                if (ImportControlPanelAdapter.Instance.ImportAsAnimation == ImportAsAnimationMode.Yes)
                {
                    thumbImportItemList = ImportTask.GetItemsAsAnimationImport(thumbImportItemList);
                }

                foreach (ImportItem item in thumbImportItemList)
                {
                    task.Enqueue(item);
                }
            }

            return task;
        }

        public override void Activate(MediaDevice device)
        {
            // The cast throws InvalidCastException for a device that is not a WiaDevice, before
            // any state changes.
            _imageDevice = (WiaDevice)device;

            if (SourceModel != null)
            {
                // Items from a previous device are cleared before the new device is activated and
                // connected.
                SourceModel.ClearAll();
            }

            _imageDevice.Activate();

            // Connecting runs on a background thread so Activate returns at once.
            // TreeShellProvider stays null until the device connects.
            _initializationThread = new Thread(Initialization);
            _initializationThread.IsBackground = true;
            _initializationThread.Start();

            DebugLog.Trace(DebugLog.WiaUser, CyriRel.DebugLog.EventLevel, "Wia initialization thread started");

            base.Activate(device);

            DebugLog.Trace(DebugLog.WiaUser, CyriRel.DebugLog.EventLevel, "Wia model activated");

            if (Device != null)
            {
                // The refresh handler is attached only after base activation, and Deactivate
                // detaches it before base deactivation.
                Device.Refreshed += OnDeviceRefresh;
            }
        }
        /// <summary>
        /// Under the lock, reports each phase through SetDeviceState. The tree shell provider is
        /// built only when Connect leaves the device connected. The state text returns to empty
        /// either way.
        /// </summary>
        private void Initialization()
        {
            lock (_lockObj)
            {
                SetDeviceState("Connecting...");

                _imageDevice.Connect();

                if (_imageDevice.IsConnected)
                {
                    SetDeviceState("Initialize root items...");
                    _treeShellProvider = new WiaTreeShellProvider(_imageDevice, SourceModel, false);
                }

                SetDeviceState(string.Empty);
            }
        }

        public override void Deactivate()
        {
            if (_initializationThread != null)
            {
                // Only a thread that is still alive is aborted. Join waits for the abort to
                // finish before the device is deactivated.
                if (_initializationThread.IsAlive)
                {
                    // Join waits for the aborted thread to leave, so the lock is released and no
                    // half-finished connect continues while the device is deactivated.
                    _initializationThread.Abort();
                    _initializationThread.Join();
                    DebugLog.Trace(DebugLog.WiaUser, CyriRel.DebugLog.EventLevel, "Initialization thread aborted.");
                }
            }

            if (Device != null)
            {
                Device.Refreshed -= OnDeviceRefresh;
            }

            base.Deactivate();

            // The device is deactivated after base deactivation, then the items and the tree shell
            // provider are dropped, so a later Activate starts with no provider until its own
            // initialization completes.
            _imageDevice.Deactivate();

            _sourceModel.ClearAll();

            _treeShellProvider = null;
            DebugLog.Trace(DebugLog.WiaUser, CyriRel.DebugLog.EventLevel, "Wia model diactivated");
        }

        public override void Report(DeviceReportInformation deviceInfo)
        {
            UEIPCS.UEIPAdapter.Trace("Device - " + deviceInfo._Name, "Import");
        }

        #region Event Handle

        private void InitHandlers()
        {
            SourceModel.PropertyChanged += OnSourceModelPropertyChanged;
            SourceModel.CheckedItems.PropertyChanged += OnCheckedItemsCountChanged;
        }

        /// <summary>
        /// Removes handlers in the reverse order of InitHandlers. It must run before the source
        /// model or its checked items are replaced, or the handlers stay attached to the old
        /// objects.
        /// </summary>
        private void UnInitHandlers()
        {
            SourceModel.CheckedItems.PropertyChanged -= OnCheckedItemsCountChanged;
            SourceModel.PropertyChanged -= OnSourceModelPropertyChanged;
        }

        /// <summary>
        /// Only a Count change matters, because ModelActionEnabled depends on whether any item is
        /// checked. Here only the property change is raised, not the action-state event.
        /// </summary>
        private void OnCheckedItemsCountChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Count")
            {
                OnPropertyChanged("ModelActionEnabled");
            }
        }

        /// <summary>
        /// A change in any of the three low-disk flags can flip ModelActionEnabled, so both the
        /// property change and the action-state event are raised.
        /// </summary>
        private void OnLowDiskSpaceStateChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("ModelActionEnabled");
            FireModelActionStateChangedEvent();
        }

        private void OnSourceModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A CheckedItem change alters the import sizes and possibly the action state, so both
            // events are fired.
            if (e.PropertyName.Equals("CheckedItem"))
            {
                FireImportSizeChangedEvent();
                FireModelActionStateChangedEvent();
            }
        }

        private void OnDeviceRefresh(object sender, EventArgs e)
        {
            // Reload happens before Refresh. It is skipped while the tree shell provider is still
            // null, for example during initialization.
            ITreeShellProvider provider = TreeShellProvider;
            if (provider != null)
            {
                provider.Reload();
            }
            Refresh(Device);
        }
        #endregion

        #endregion
    }

}
