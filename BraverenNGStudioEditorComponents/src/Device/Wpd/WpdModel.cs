/*
 * Drives an import from one portable device. Activate stores the device, clears the source model
 * and builds a WpdTreeShellProvider over both. Check changes in the source model and
 * low-disk-space changes from the observer are re-raised as ModelActionEnabled and action-state
 * events. GetImportTask turns the checked WpdImportRecords into WpdItems, using settings collected
 * from the control panel. Initialize and Shutdown add and remove the source-model subscription as
 * a pair.
 */
using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.Wpd;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.Device.FileSystem;
using Braveren.NGStudio.EditorComponents.Import.Device.Wia;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Wpd
{
    /// <summary>
    /// Device model for a portable device: the source model holds the device's files as
    /// WpdImportRecords, and the checked ones become a file import task. The file system and
    /// scan-for-media models keep one per connected portable device.
    /// </summary>
    public class WpdModel : DeviceModel, IWpdModel
    {
        private ImportSourceModel _sourceModel;
        private WpdDevice _device;
        private DateCorrectionSettings _dateCorrectionSettings;
        private ILowDiskSpaceObserver _lowDiskSpaceObserver;

        public WpdModel()
        {
            _lowDiskSpaceObserver = PublicInterface.Get<ILowDiskSpaceObserver>();
            // All three low-disk-space events go to one handler, because any of them can change
            // ModelActionEnabled.
            _lowDiskSpaceObserver.AudioLowDiskSpaceChanged += OnLowDiskSpaceStateChanged;
            _lowDiskSpaceObserver.PhotoLowDiskSpaceChanged += OnLowDiskSpaceStateChanged;
            _lowDiskSpaceObserver.VideoLowDiskSpaceChanged += OnLowDiskSpaceStateChanged;

            _sourceModel = new ImportSourceModel(null);
            _sourceModel.IsReversedSortBrowser = false;
            AddNestedModel(_sourceModel);

            _dateCorrectionSettings = new DateCorrectionSettings();
            _cmdCancelCheckScan = new ModelCommand(ExecuteCancelCheckScan, CanExecuteCancelCheckScan);
        }

        public event EventHandler<DeviceStateEventArgs> DeviceStateChanged;

        public WpdDevice Device
        {
            get { return _device; }
        }

        public ImportSourceModel SourceModel
        {
            get { return _sourceModel; }
        }

        public DateCorrectionSettings DateCorrectionSettings
        {
            get { return _dateCorrectionSettings; }
            set { _dateCorrectionSettings = value; }
        }

        /// <summary>
        /// True when something is checked and no checked media type goes to a drive low on space.
        /// </summary>
        public override bool ModelActionEnabled
        {
            get
            {
                var items = SourceModel.CheckedItems;
                // For example, with 2 GB of video checked and VideoLowDiskSpace true, the result
                // is false. If only photos are checked, low video space does not block the action.
                return items.Count > 0
                    && !((_lowDiskSpaceObserver.VideoLowDiskSpace && items.VideoSize > 0)
                         || (_lowDiskSpaceObserver.AudioLowDiskSpace && items.AudioSize > 0)
                         || (_lowDiskSpaceObserver.PhotoLowDiskSpace && items.PictureSize > 0));
            }
        }

        public override TaskMode TaskMode
        {
            get { return TaskMode.Import; }
        }

        public override string Description
        {
            get { return "WpdModel"; }
        }

        /// <summary>
        /// Only Audio, PictureStill and Video have sizes; every other type counts as 0 bytes.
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

        /// <summary>
        /// The checked files, sorted by creation time, as one task; empty when nothing is checked,
        /// no device is active or there is no import model above.
        /// </summary>
        public override ImportTask GetImportTask()
        {
            ImportTask task = new ImportTask();
            ImportModel importModel = FindRootModel() as ImportModel;
            // Without a device or an ImportModel root, the caller still gets a task, just an empty
            // one.
            if (_device == null || importModel == null)
            {
                return task;
            }

            ImportSettings importSettings = ImportControlPanelAdapter.Instance.CollectImportSettings();
            // Outside JohanssonUIMode, duplication verification is always switched on, whatever
            // the panel collected.
            if (!importModel.JohanssonUIMode)
            {
                importSettings.IgnoreDuplicationVerification = false;
            }
            // A Move that would keep originals is turned into one that deletes them when
            // CheckDeleteOriginalItemState returns true.
            if (importSettings.ItemAction == ItemActions.Move
                && importSettings.DeleteOriginal == DeleteOriginalType.No
                && CheckDeleteOriginalItemState())
            {
                importSettings.DeleteOriginal = DeleteOriginalType.Yes;
            }
            // The model's own date correction replaces the one collected from the panel.
            importSettings.DateCorrectionSettings = _dateCorrectionSettings;

            List<ImportItem> items = new List<ImportItem>();
            foreach (ImportRecord record in _sourceModel.CheckedItems)
            {
                WpdImportRecord wpdRecord = record as WpdImportRecord;
                // Records of other types are skipped. Duplicated records are dropped only in
                // IgnoreDuplication mode, so 3 checked files with 1 duplicate give 2 items there
                // and 3 in any other mode.
                if (wpdRecord != null && !(importSettings.IgnoreDuplication == IgnoreDuplicationMode.IgnoreDuplication && record.IsDuplicated == true))
                {
                    items.Add(new WpdItem(_device, wpdRecord.FileDeviceItem, importSettings));
                }
            }

            // Sorting comes before the animation step, so GetItemsAsAnimationImport receives the
            // files in creation-time order. The queue keeps whichever order results.
            items.Sort(FileSystemModel.CompareImportObjectByCreateTime);
            if (ImportControlPanelAdapter.Instance.ImportAsAnimation == ImportAsAnimationMode.Yes)
            {
                items = ImportTask.GetItemsAsAnimationImport(items);
            }
            foreach (ImportItem item in items)
            {
                task.Enqueue(item);
            }
            return task;
        }

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            SourceModel.PropertyChanged += OnSourceModelPropertyChanged;
        }

        public override bool Shutdown()
        {
            SourceModel.PropertyChanged -= OnSourceModelPropertyChanged;
            return base.Shutdown();
        }

        public override void Activate(MediaDevice device)
        {
            // The cast throws if the device passed in is not a WpdDevice.
            _device = (WpdDevice)device;
            // Clears the previous device's records before the new tree is built.
            SourceModel.ClearAll();
            // Built before the empty state is announced: the view shows this tree on it, and the
            // file system and scan-for-media models use it right after this returns.
            TreeShellProvider = new WpdTreeShellProvider(_device, SourceModel, true);
            SetDeviceState(string.Empty);
            base.Activate(device);
        }

        public override void Deactivate()
        {
            // The base deactivation runs first, and the records are cleared afterwards.
            base.Deactivate();
            SourceModel.ClearAll();
        }

        /// <summary>
        /// Lets the owner of several portable-device models hear when a check scan in this
        /// device's tree has finished.
        /// </summary>
        public void SetFinishEventHandler(EventHandlerT<string> handler)
        {
            // The handler is attached only to the provider that exists now. Called before the
            // first Activate, it is dropped. Each later Activate builds a new provider that lacks
            // the handler, so the owner must attach it again.
            if (TreeShellProvider != null)
            {
                TreeShellProvider.CheckFoldersScanFinished += handler;
            }
        }

        public override void Report(DeviceReportInformation deviceInfo)
        {
            // Only the device name is traced; the other report fields are not used.
            UEIPCS.UEIPAdapter.Trace("Device - " + deviceInfo._Name, "Import");
        }

        private void SetDeviceState(string state)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave it null.
            EventHandler<DeviceStateEventArgs> handler = DeviceStateChanged;
            if (handler != null)
            {
                handler(this, new DeviceStateEventArgs(state));
            }
        }

        private void OnSourceModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only "CheckedItem" changes matter here. A change in the checked set alters both the
            // sizes and the enabled state.
            if (e.PropertyName == "CheckedItem")
            {
                OnPropertyChanged("ModelActionEnabled");
                FireImportSizeChangedEvent();
                FireModelActionStateChangedEvent();
            }
        }

        private void OnLowDiskSpaceStateChanged(object sender, EventArgs e)
        {
            // A change in disk space alters only whether the action is allowed, not the sizes, so
            // no import-size event is raised.
            OnPropertyChanged("ModelActionEnabled");
            FireModelActionStateChangedEvent();
        }
    }
}
