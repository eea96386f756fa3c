/*
 * Models importing from a hard drive. Activate builds a file-system tree provider rooted at the
 * device's drive letter over a shared ImportSourceModel, which tracks the checked items.
 * ModelActionEnabled turns on once items are checked, and off when a media type low on disk space
 * has bytes selected. Low-disk-space, checked-item and device-refresh events re-raise state
 * notifications, and GetImportTask turns the checked records into an ordered queue of FileItem
 * objects using the current import and date-correction settings.
 */
namespace Braveren.NGStudio.EditorComponents.Import.Device.HDDDevice
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    using Braveren.NGStudio.EditorComponents.Import.Browser;
    using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.FileSystem;
    using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
    using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
    using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
    using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.Api.Import.DeviceManagement;
    using Braveren.NGStudio.Api.Import.ImportManagement;
    using Braveren.AppFramework.WPF;
    using Braveren.AppFramework;

    using UEIPCS;

    internal class HDDDeviceModel : DeviceModel, IHDDDeviceModel
    {
        private ImportSourceModel _sourceModel;
        private HDDDevice _device;
        private List<string> _filePathList = new List<string>();
        private string _defaultSelectedFolderPath;
        private DateCorrectionSettings _dateCorrectionSettings;
        /// <summary>
        /// Fetched from PublicInterface in the constructor; its three low-space events all trigger
        /// the same re-evaluation of ModelActionEnabled.
        /// </summary>
        private ILowDiskSpaceObserver _lowDiskSpaceObserver;

        public HDDDeviceModel()
        {
            _lowDiskSpaceObserver = PublicInterface.Get<ILowDiskSpaceObserver>();
            _lowDiskSpaceObserver.AudioLowDiskSpaceChanged += this.OnLowDiskSpaceStateChanged;
            _lowDiskSpaceObserver.PhotoLowDiskSpaceChanged += this.OnLowDiskSpaceStateChanged;
            _lowDiskSpaceObserver.VideoLowDiskSpaceChanged += this.OnLowDiskSpaceStateChanged;

            _sourceModel = new ImportSourceModel(null);
            // Registered as a nested model and also used as the data source for the tree provider
            // built in Activate.
            AddNestedModel(_sourceModel);

            _dateCorrectionSettings = new DateCorrectionSettings();

            _cmdCancelCheckScan = new ModelCommand(this.ExecuteCancelCheckScan, this.CanExecuteCancelCheckScan);
        }

        /// <summary>
        /// Any change in audio, photo or video free-space state can flip whether import is allowed,
        /// so both the property and the action state are re-announced.
        /// </summary>
        private void OnLowDiskSpaceStateChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged("ModelActionEnabled");
            this.FireModelActionStateChangedEvent();
        }

        /// <summary>
        /// Import is allowed when at least one item is checked, unless a low-space type also has
        /// bytes checked. Example: 3 items checked, video low on space, VideoSize 0 gives true;
        /// VideoSize 500 gives false. With no observer, only the checked count decides.
        /// </summary>
        public override bool ModelActionEnabled
        {
            get
            {
                bool commandEnabled = false;
                if ((SourceModel != null) && (SourceModel.CheckedItems.Count > 0))
                {
                    commandEnabled = true;

                    if(_lowDiskSpaceObserver != null)
                    {
                        bool enabled = _lowDiskSpaceObserver.VideoLowDiskSpace
                                       || _lowDiskSpaceObserver.AudioLowDiskSpace
                                       || _lowDiskSpaceObserver.PhotoLowDiskSpace;
                        if(enabled)
                        {
                            if((_lowDiskSpaceObserver.VideoLowDiskSpace && SourceModel.CheckedItems.VideoSize > 0)
                               || (_lowDiskSpaceObserver.AudioLowDiskSpace && SourceModel.CheckedItems.AudioSize > 0)
                               || (_lowDiskSpaceObserver.PhotoLowDiskSpace && SourceModel.CheckedItems.PictureSize > 0))
                            {
                                commandEnabled = false;
                            }
                        }
                    }
                }
                return commandEnabled;
            }
        }

        public DateCorrectionSettings DateCorrectionSettings
        {
            get
            {
                return _dateCorrectionSettings;
            }
            set
            {
                _dateCorrectionSettings = value;
            }
        }

        public string DefaultSelectedFolderPath
        {
            get { return _defaultSelectedFolderPath; }
        }

        public ImportSourceModel SourceModel
        {
            get { return _sourceModel; }
        }

        public HDDDevice Device
        {
            get { return _device; }
        }

        public override string Description
        {
            get
            {
                return "HDDDeviceModel";
            }
        }

        public override void Initialize(Braveren.AppFramework.WPF.MVCInfo info)
        {
            base.Initialize(info);

            // These handlers stay attached until Shutdown removes them.
            SourceModel.PropertyChanged += this.OnSourceModelPropertyChanged;
            SourceModel.CheckedItems.PropertyChanged += this.OnCheckedItemsCountChanged;
        }

        /// <summary>
        /// A change to CheckedItem can change both the import size and whether import is allowed,
        /// so both events fire.
        /// </summary>
        private void OnSourceModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("CheckedItem"))
            {
                this.FireImportSizeChangedEvent();
                this.FireModelActionStateChangedEvent();
            }
        }

        /// <summary>
        /// Only Count changes re-announce ModelActionEnabled; other CheckedItems changes are
        /// ignored here.
        /// </summary>
        private void OnCheckedItemsCountChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Count")
            {
                OnPropertyChanged("ModelActionEnabled");
            }
        }

        public override bool Shutdown()
        {
            SourceModel.PropertyChanged -= this.OnSourceModelPropertyChanged;
            SourceModel.CheckedItems.PropertyChanged -= this.OnCheckedItemsCountChanged;

            base.Shutdown();
            return true;
        }

        /// <summary>
        /// Reloads the tree from disk first, then refreshes the model for the same device.
        /// </summary>
        private void OnDeviceRefresh(object sender, EventArgs e)
        {
            TreeShellProvider.Reload();
            this.Refresh(Device);
        }

        public override TaskMode TaskMode
        {
            get { return TaskMode.Import; }
        }

        /// <summary>
        /// Returns the checked byte total for audio, still pictures or video; any other type
        /// returns 0.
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
        /// Drops the previous selection, keeps the device and its default folder, then builds the
        /// tree provider. The include list holds only the drive letter, so the tree is rooted at
        /// that drive.
        /// </summary>
        public override void Activate(MediaDevice device)
        {
            if (SourceModel != null)
            {
                SourceModel.ClearAll();
            }

            _device = device as HDDDevice;
            _defaultSelectedFolderPath = _device.GetDefaultSelectedFolder();
            List<string> include = new List<string>();
            include.Add(_device.DriveLetter);
            // CurrentDispatcher is the dispatcher of the thread calling Activate, and it is passed
            // to the provider.
            System.Windows.Threading.Dispatcher curDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            this.TreeShellProvider = new FSTreeShellProvider("HDD", SourceModel, false, include, null, null, null, curDispatcher);
            TreeShellProvider.Reload();

            base.Activate(device);
            if (Device != null)
            {
                // Subscribed after base activation and removed in Deactivate.
                Device.Refreshed += this.OnDeviceRefresh;
            }
        }

        /// <summary>
        /// Returns null when nothing is checked or the root model is not an ImportModel. Returns an
        /// empty task when every checked record was skipped as a duplicate.
        /// </summary>
        public override ImportTask GetImportTask()
        {
            ImportTask importTask = null;
            ImportModel importModel = FindRootModel() as ImportModel;
            if ((_sourceModel.CheckedItems.Count > 0) && (importModel != null))
            {
                importTask = new ImportTask();

                ImportSettings importSettings = ImportControlPanelAdapter.Instance.CollectImportSettings();
                // Outside JohanssonUIMode, duplication verification is always switched back on,
                // whatever the collected settings say.
                if (!importModel.JohanssonUIMode)
                {
                    importSettings.IgnoreDuplicationVerification = false;
                }

                // A move that would keep the originals is raised to Confirm when
                // CheckDeleteOriginalItemState returns true.
                if (importSettings.ItemAction == ItemActions.Move
                    && importSettings.DeleteOriginal == DeleteOriginalType.No
                    && this.CheckDeleteOriginalItemState())
                {
                    importSettings.DeleteOriginal = DeleteOriginalType.Confirm;
                }

                importSettings.DateCorrectionSettings = _dateCorrectionSettings;

                List<ImportItem> itemList = new List<ImportItem>();
                foreach (ImportRecord importRecord in _sourceModel.CheckedItems)
                {
                    // Only records flagged IsDuplicated == true are skipped; false and null are
                    // imported. Example: flags true, null and false with IgnoreDuplication give
                    // two items.
                    if (importSettings.IgnoreDuplication == IgnoreDuplicationMode.IgnoreDuplication)
                    {
                        if (importRecord.IsDuplicated.HasValue)
                        {
                            if (importRecord.IsDuplicated.Value)
                            {
                                continue;
                            }
                        }
                    }

                    FileItem importItem =
                        new FileItem(importRecord.Id, _device, importSettings);

                    // Set false on every created item.
                    importItem.DuplicationDBCheck = false;
                    itemList.Add(importItem);
                }

                if (itemList.Count == 0)
                {
                    return importTask;
                }

                // Sorting by create time happens before the animation grouping, so the queue
                // follows creation order.
                itemList.Sort(FileSystem.FileSystemModel.CompareImportObjectByCreateTime);

                if (ImportControlPanelAdapter.Instance.ImportAsAnimation == ImportAsAnimationMode.Yes)
                {
                    itemList = ImportTask.GetItemsAsAnimationImport(itemList);
                }
                foreach (ImportItem item in itemList)
                {
                    importTask.Enqueue(item);
                }
            }
            return importTask;
        }

        public override void Deactivate()
        {
            if (Device != null)
            {
                Device.Refreshed -= this.OnDeviceRefresh;
            }

            base.Deactivate();
            SourceModel.ClearAll();
        }

        /// <summary>
        /// Traces only the device name under the "Import" category.
        /// </summary>
        public override void Report(DeviceReportInformation deviceInfo)
        {
            UEIPAdapter.Trace("Device - " + deviceInfo._Name, "Import");
        }
    }
}
