/*
 * Lets the user pick folders and portable (WPD) devices to scan, and choose which file extensions
 * count as media, then turns the checked items into an import task. Activate builds one WpdModel
 * per WPD device and a file-system tree provider that shares that list. It also seeds four
 * extension collections (video, photo, audio, project) from the control panel adapter's saved
 * selection, and Deactivate writes that selection back. Each item's IsValid flag, the four
 * tri-state IsAll… properties and the device's ValidExtensions list are kept in step, with two
 * guard flags stopping these updates from feeding back into each other. When a scan finishes, the
 * checked files and devices decide whether the import action is enabled, and GetImportTask reads
 * the same lists; Activate must run first, since it is the only place _device is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.FileSystem;
using Braveren.NGStudio.EditorComponents.Import.Controls;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.Device.Wpd;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems;

namespace Braveren.NGStudio.EditorComponents.Import.Device.ScanForMedia
{
    /// <summary>
    /// The model for scan for media device.
    /// </summary>
    internal class ScanForMediaModel : 
        DeviceModel,
        IScanForMediaModel
    {
        #region Fields
        /// <summary>
        /// If action button is enable or not.
        /// </summary>
        private bool _modelActionEnabled;

        /// <summary>
        /// Import folders.
        /// </summary>
        private List<String> _importFolders;
        private Dispatcher _dispatcher;
        /// <summary>
        /// Set in Activate from its argument, and null if that argument is not a
        /// ScanForMediaDevice. The extension methods and the scan-finished handler dereference it,
        /// so they need a ScanForMediaDevice to have been passed.
        /// </summary>
        private ScanForMediaDevice _device;

        /// <summary>
        /// Store the source model.
        /// </summary>
        private ImportSourceModel _sourceModel;

        /// <summary>
        /// Store the video media types.
        /// </summary>
        private ObservableCollectionEx<MediaTypeItem> _videoTypes = 
                new ObservableCollectionEx<MediaTypeItem>(AssetImportFileType.Video.ToString());

        /// <summary>
        /// Store the photo media types.
        /// </summary>
        private ObservableCollectionEx<MediaTypeItem> _photoTypes =
                new ObservableCollectionEx<MediaTypeItem>(AssetImportFileType.PictureStill.ToString());

        /// <summary>
        /// Store the audio media types.
        /// </summary>
        private ObservableCollectionEx<MediaTypeItem> _audioTypes =
                new ObservableCollectionEx<MediaTypeItem>(AssetImportFileType.Audio.ToString());

        /// <summary>
        /// Store the project media types.
        /// </summary>
        private ObservableCollectionEx<MediaTypeItem> _projectTypes =
                new ObservableCollectionEx<MediaTypeItem>(AssetImportFileType.NonMedia.ToString());

        /// <summary>
        /// Identifies if all media types are valid.
        /// </summary>
        private Boolean? _isAllVideoTypesValid = false;
        private Boolean? _isAllPhotoTypesValid = false;
        private Boolean? _isAllAudioTypesValid = false;
        private Boolean? _isAllProjectTypesValid = false;

        /// <summary>
        /// While true, the IsAll… setters only store and announce the value and skip
        /// ValidateAllTypes. It is raised around internal updates so that a computed summary flag
        /// is not pushed back onto every item.
        /// </summary>
        private bool _isMediaTypesAlreadyChanged = false; 
        /// <summary>
        /// Identifies if process the types collection changed event.
        /// When ValidateAllTypes and SaveValidMediaExtensions will raise types collection changed event
        /// We should not proccess it.
        /// </summary>
        private bool _isProcessTypesCollectionChanged = true;

        /// <summary>
        /// Ids of the file-system items checked at the last finished scan; GetImportTask makes one
        /// ScanForMediaItem from each id.
        /// </summary>
        private List<string> _allMediaItemsList = new List<string>();

        /// <summary>
        /// Indexes into _wpdModelList of the WPD models that had checked items at the last finished
        /// scan, so they only stay meaningful while that list is unchanged.
        /// </summary>
        private List<int> _currentSelectDeviceList = new List<int>();

        /// <summary>
        /// Rebuilt on every Activate that has a DeviceManage, and handed by reference to the tree
        /// provider there.
        /// </summary>
        private List<WpdModel> _wpdModelList = new List<WpdModel>();
        #endregion Fields

        #region Initialize
        /// <summary>
        /// Initializes a new instance of the <see cref="ScanForMediaModel" /> class.
        /// </summary>
        public ScanForMediaModel()
        {
            _dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
            
            // Holds the file-system items checked in the tree; the scan-finished handler reads its
            // CheckedItems, and Deactivate clears it.
            _sourceModel = new ImportSourceModel(null);
            AddNestedModel(_sourceModel);

            _cmdCancelCheckScan = new ModelCommand(ExecuteCancelCheckScan, CanExecuteCancelCheckScan);
        }
        #endregion Initialize

        #region Events
        public event EventHandler ImportTaskRequestOccured;
        /// <summary>
        /// Re-raised by OnDeviceRefreshed for both the device's Refreshed and DeviceChanged events.
        /// </summary>
        public event EventHandler Refreshed;
        #endregion Events

        #region Properties

        #region IModel
        /// <summary>
        /// Description about this model.
        /// </summary>
        public override string Description
        {
            get { return "ScanForMedia model"; }
        }

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
        }
        #endregion IModel

        /// <summary>
        /// Gets the source model.
        /// </summary>
        /// <value>
        /// The source model.
        /// </value>
        public ImportSourceModel SourceModel
        {
            get { return _sourceModel; }
        }

        /// <summary>
        /// Gets or sets the video media types.
        /// </summary>
        /// <value>
        /// The video media types.
        /// </value>
        public ObservableCollectionEx<MediaTypeItem> VideoTypes
        {
            get { return _videoTypes; }
            set { _videoTypes = value; }
        }

        /// <summary>
        /// Gets or sets the photo media types.
        /// </summary>
        /// <value>
        /// The photo media types.
        /// </value>
        public ObservableCollectionEx<MediaTypeItem> PhotoTypes
        {
            get { return _photoTypes; }
            set { _photoTypes = value; }
        }

        /// <summary>
        /// Gets or sets the audio media types.
        /// </summary>
        /// <value>
        /// The audio media types.
        /// </value>
        public ObservableCollectionEx<MediaTypeItem> AudioTypes
        {
            get { return _audioTypes; }
            set { _audioTypes = value; }
        }

        /// <summary>
        /// Gets or sets the project media types.
        /// </summary>
        /// <value>
        /// The project media types.
        /// </value>
        public ObservableCollectionEx<MediaTypeItem> ProjectTypes
        {
            get { return _projectTypes; }
            set { _projectTypes = value; }
        }
        /// <summary>
        /// Changed only through ChangeModelActionState, so the property change and the model action
        /// event are always raised together.
        /// </summary>
        public override bool ModelActionEnabled
        {
            get { return _modelActionEnabled; }
        }

        public override TaskMode TaskMode
        {
            get { return TaskMode.Import; }
        }

        /// <summary>
        /// Gets or sets wpd models list.
        /// </summary>
        public List<WpdModel> wpdModelList 
        {
            get { return _wpdModelList; }
            // The tree provider received the list reference in Activate, so a new list set here is
            // not seen by it until the next Activate.
            set 
            {
                if (_wpdModelList != value)
                {
                    _wpdModelList = value;
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [is all video types valid].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is all video types valid]; otherwise, <c>false</c>.
        /// </value>
        public Boolean? IsAllVideoTypesValid 
        {
            // Setting true or false applies that value to every video item and rebuilds the
            // device's extension list through ValidateAllTypes; null only stores and announces the
            // value. Nothing happens when the value is unchanged.
            set
            {
                if (_isAllVideoTypesValid != value)
                {
                    _isAllVideoTypesValid = value;

                    // Skipped while _isMediaTypesAlreadyChanged is set, i.e. when the value was
                    // computed from the items rather than chosen by the user.
                    if (value.HasValue && !_isMediaTypesAlreadyChanged)
                    {
                        ValidateAllTypes(_videoTypes, value.Value);                               
                    }              
                    OnPropertyChanged("IsAllVideoTypesValid");
                }
            }
            get
            {
                return _isAllVideoTypesValid;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is all photo types valid].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is all photo types valid]; otherwise, <c>false</c>.
        /// </value>
        public Boolean? IsAllPhotoTypesValid 
        {
            // Same pattern as IsAllVideoTypesValid, applied to the photo items.
            set
            {
                if (_isAllPhotoTypesValid != value)
                {
                    _isAllPhotoTypesValid = value;

                    if (value.HasValue && !_isMediaTypesAlreadyChanged)
                    {
                        ValidateAllTypes(_photoTypes, value.Value);
                    }                  
                    OnPropertyChanged("IsAllPhotoTypesValid");
                }
            }
            get
            {
                return _isAllPhotoTypesValid;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is all audio types valid].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is all audio types valid]; otherwise, <c>false</c>.
        /// </value>
        public Boolean? IsAllAudioTypesValid 
        {
            // Same pattern as IsAllVideoTypesValid, applied to the audio items.
            set
            {
                if (_isAllAudioTypesValid != value)
                {
                    _isAllAudioTypesValid = value;

                    if (value.HasValue && !_isMediaTypesAlreadyChanged)
                    {
                        ValidateAllTypes(_audioTypes, value.Value);
                    }                  
                    OnPropertyChanged("IsAllAudioTypesValid");
                }
            }
            get
            {
                return _isAllAudioTypesValid;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is all project types valid].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is all project types valid]; otherwise, <c>false</c>.
        /// </value>
        public Boolean? IsAllProjectTypesValid 
        {
            // Same pattern as IsAllVideoTypesValid, applied to the project items.
            set
            {
                if (_isAllProjectTypesValid != value)
                {
                    _isAllProjectTypesValid = value;


                    if (value.HasValue && !_isMediaTypesAlreadyChanged)
                    {
                        ValidateAllTypes(_projectTypes, value.Value);
                    }
                    OnPropertyChanged("IsAllProjectTypesValid");
                }
            }
            get
            {
                return _isAllProjectTypesValid;
            }
        }


        /// <summary>
        /// Write-only here; Deactivate empties the assigned list in place, so a caller holding the
        /// same reference sees it cleared.
        /// </summary>
        public List<string> ImportFolders
        {
            set { _importFolders = value; }
        }

        /// <summary>
        /// Recomputes which files and WPD devices are selected, and whether the import action is
        /// enabled, each time the tree or a WPD model finishes a check scan. With nothing checked
        /// anywhere the lists are cleared and the action is disabled. Example: checked files
        /// "a.MOV" and "b.txt" with ".mov" in ValidExtensions: "a.MOV" gives ".mov", which matches,
        /// so the action is enabled.
        /// </summary>
        void OnTreeShellHelper_CheckFoldersScanFinished(string message)
        {
            _currentSelectDeviceList.Clear();
            var items = _sourceModel.CheckedItems;
            bool hasChecked = false;
            // Collects the positions of every WPD model that has at least one checked item;
            // GetImportTask later indexes _wpdModelList with them.
            for (int i = 0; i < _wpdModelList.Count; i++)
            {
                if (_wpdModelList[i].SourceModel.CheckedItems.Count != 0)
                {
                    _currentSelectDeviceList.Add(i);
                    hasChecked = true;
                }
            }
            if (items.Count == 0 && !hasChecked)
            {
                _allMediaItemsList.Clear();
                ChangeModelActionState(false);
                return;
            }

            // Keeps every checked id, including those whose extension does not match;
            // GetImportTask enqueues them all.
            _allMediaItemsList = items.GetIds();
            foreach (string fileName in _allMediaItemsList)
            {
                // Lowercased because UpdateValidExtensions stores lowercase extensions.
                string fileExt = Path.GetExtension(fileName).ToLower();
                if (_device.ValidExtensions.Contains(fileExt))
                {
                    ChangeModelActionState(true);
                    return;
                }
            }
            // Reached only when no checked file has a valid extension, so the action depends
            // solely on whether some WPD model has checked items.
            ChangeModelActionState(hasChecked);

        }
        #endregion Properties

        #region Methods

        #region IModel
        public override void Activate(MediaDevice device)
        {
            if (this.DeviceManage != null)
            {
                // Only rebuilt when DeviceManage is set; otherwise the previous WPD models are
                // kept.
                _wpdModelList.Clear();
                foreach (MediaDevice mediaDevice in this.DeviceManage.Devices)
                {
                    if (mediaDevice is WpdDevice)
                    {
                        WpdModel tempModel = new WpdModel();
                        _wpdModelList.Add(tempModel);
                        _wpdModelList[_wpdModelList.Count - 1].Activate(mediaDevice);
                        // Pauses 200 ms on the calling thread after each WPD model is activated,
                        // so activation takes 200 ms longer per WPD device.
                        Thread.Sleep(200);
                    }
                }
            }
            _device = device as ScanForMediaDevice;
            // Runs before the CollectionChanged handlers are attached, so the items added while
            // seeding do not trigger TypesCollectionChanged.
            SetInitialMediaExtensions();

            _videoTypes.CollectionChanged += new NotifyCollectionChangedEventHandler(TypesCollectionChanged);
            _photoTypes.CollectionChanged += new NotifyCollectionChangedEventHandler(TypesCollectionChanged);
            _audioTypes.CollectionChanged += new NotifyCollectionChangedEventHandler(TypesCollectionChanged);
            _projectTypes.CollectionChanged += new NotifyCollectionChangedEventHandler(TypesCollectionChanged);

            // With a null device no refresh events are forwarded, but the later extension code
            // still needs _device.
            if (_device != null)
            {
                _device.Refreshed += new EventHandler(OnDeviceRefreshed);
                _device.DeviceChanged += new EventHandler(OnDeviceRefreshed);
            }

            // The dispatcher of the thread calling Activate, which the tree provider receives.
            var currentDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            // The provider is given the root special folders and the WPD model list before Reload,
            // so both are part of the tree it loads.
            TreeShellProvider = new FSTreeShellProvider("ScanForMedia", 
                SourceModel, true, null,null, null,  
                FileSystemUtil.GetRootSpecialFolders(),
                currentDispatcher);
            (TreeShellProvider as FSTreeShellProvider).wpdModelList = _wpdModelList;
            TreeShellProvider.Reload();            

            TreeShellProvider.CheckFoldersScanFinished += OnTreeShellHelper_CheckFoldersScanFinished;
            foreach (WpdModel model in ((FSTreeShellProvider)TreeShellProvider).wpdModelList)
            {
                // Each WPD model reports its own scan completion to the same handler, so the
                // selection is recomputed whichever source finishes.
                model.SetFinishEventHandler(OnTreeShellHelper_CheckFoldersScanFinished);
            }

            // The base activation runs last, after the tree and WPD models exist.
            base.Activate(device);
        }

        void OnDeviceRefreshed(object sender, EventArgs e)
        {
            if (Refreshed != null)
            {
                Refreshed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Undoes Activate: detaches the handlers, persists the extension choice, clears the
        /// selection and disables the action.
        /// </summary>
        public override void Deactivate()
        {
            if (_importFolders != null)
            {
                _importFolders.Clear();
            }

            if (_videoTypes != null)
            {
                _videoTypes.CollectionChanged -= TypesCollectionChanged;
            }

            if (_photoTypes != null)
            {
                _photoTypes.CollectionChanged -= TypesCollectionChanged;
            }

            if (_audioTypes != null)
            {
                _audioTypes.CollectionChanged -= TypesCollectionChanged;
            }
            
            if (_projectTypes != null)
            {
                _projectTypes.CollectionChanged -= TypesCollectionChanged;
            }

            if (TreeShellProvider != null)
            {
                TreeShellProvider.CheckFoldersScanFinished -= OnTreeShellHelper_CheckFoldersScanFinished;
            }

            // Saved before the source model is cleared; the next Activate reads this list back
            // through SelectedMediaTypesList.
            SaveValidMediaExtensions();
            
            if (_device != null)
            {
                _device.Refreshed -= OnDeviceRefreshed;
                _device.DeviceChanged -= OnDeviceRefreshed;
            }

            if (SourceModel != null)
            {
                SourceModel.ClearAll();
            }

            ChangeModelActionState(false);

            base.Deactivate();
        }

        /// <summary>
        /// Builds one ScanForMediaItem per checked file and one WpdItem per checked WPD record, all
        /// in a single ImportTask.
        /// </summary>
        public override ImportTask GetImportTask()
        {
            var task = new ImportTask();

            ImportSettings importSettings = ImportControlPanelAdapter.Instance.CollectImportSettings();
            // A second settings object is collected for the WPD items; only it has ItemAction set
            // to Import.
            ImportSettings nwpdSettings = ImportControlPanelAdapter.Instance.CollectImportSettings();
            foreach (string eachFileName in _allMediaItemsList)
            {
                var item = new ScanForMediaItem(_device, eachFileName, importSettings);
                task.Enqueue(item);
            }

            foreach (int i in _currentSelectDeviceList)
            {
                foreach (ImportRecord item in _wpdModelList[i].SourceModel.CheckedItems)
                {
                    nwpdSettings.ItemAction = ItemActions.Import;
                    var wpdImportRecord = item as Braveren.NGStudio.EditorComponents.Import.Device.Wpd.WpdImportRecord;
                    // Checked records that are not WpdImportRecord are skipped.
                    if (wpdImportRecord != null)
                    {
                        WpdFileDeviceItem deviceItem = wpdImportRecord.FileDeviceItem;
                        ImportItem importItem = new WpdItem(wpdModelList[i].Device, deviceItem, nwpdSettings);
                        task.Enqueue(importItem);
                    }
                }
            }
            // Sets the provider's StopCreateCheckedList flag once the task has been filled.
            TreeShellProvider.StopCreateCheckedList = true;
            return task;
        }

        public override void Report(DeviceReportInformation deviceInfo)
        {
            // Ignores deviceInfo and only writes a trace entry.
            UEIPCS.UEIPAdapter.Trace("Scan For Assets", "Import");
        }
        #endregion IModel        

        #region Methods

        /// <summary>
        /// Sets the media extensions.
        /// </summary>
        private void SetInitialMediaExtensions()
        {
            // Restores the user's extension choice. A non-empty saved list replaces the device's
            // ValidExtensions before seeding, so the items are marked from it; an empty list is
            // treated as no saved choice.
            List<string> selectedMediaTypesLst = ImportControlPanelAdapter.Instance.SelectedMediaTypesList;

            if (selectedMediaTypesLst.Count > 0)
            {
                _device.ValidExtensions = selectedMediaTypesLst;
            }

            // Keeps the IsAll… setters from calling ValidateAllTypes while the seeding computes
            // them.
            _isMediaTypesAlreadyChanged = true;

            // Only empty collections are seeded, so on later activations the existing items keep
            // their flags.
            if (_videoTypes.Count == 0)
            {
                SetInitialMediaExtensions(_videoTypes, AssetImportFileType.Video);
            }

            if (_photoTypes.Count == 0)
            {
                SetInitialMediaExtensions(_photoTypes, AssetImportFileType.PictureStill);
            }

            if (_audioTypes.Count == 0)
            {
                SetInitialMediaExtensions(_audioTypes, AssetImportFileType.Audio);
            }

            if (_projectTypes.Count == 0)
            {
                SetInitialMediaExtensions(_projectTypes, AssetImportFileType.NonMedia);
            }

            if (selectedMediaTypesLst.Count == 0)
            {
                // With no saved choice the device accepts every asset extension from
                // FileExtHelper, set after the items were seeded.
                SetInitialDeviceMediaExtensions();
            }

            _isMediaTypesAlreadyChanged = false;
        }

        private void SetInitialDeviceMediaExtensions()
        {
            _device.ValidExtensions = FileExtHelper.Instance.AssetExtensions;
        }
        
        /// <summary>
        /// Sets the media extensions.
        /// </summary>
        /// <param name="mediaTypeItems">The media type items.</param>
        /// <param name="mediaType">The media type.</param>
        private void SetInitialMediaExtensions(ObservableCollectionEx<MediaTypeItem> mediaTypeItems, AssetImportFileType mediaType)
        {
            // Adds one item per extension of the type, marked valid when the device list is empty
            // or contains it, then sets the matching IsAll… flag. Example: 6 video extensions, 4
            // of them in ValidExtensions, gives validCount 4 < 6, so IsAllVideoTypesValid becomes
            // false.
            List<string> mediaExts = FileExtHelper.Instance.GetMediaExtensions(mediaType);
            int validCount = 0;
            foreach (string ext in mediaExts)
            {
                bool isValid = false;
                if (_device.ValidExtensions.Count == 0 || _device.ValidExtensions.Contains(ext))
                {
                    isValid = true;
                    validCount++;
                }
                mediaTypeItems.Add(new MediaTypeItem(ext, isValid));
            }
            // Only called on an empty collection, so Count here equals the number of extensions
            // just added.
            if (validCount < mediaTypeItems.Count)
            {
                SetIsAllMediaTypesValid(mediaType, false);
            }
            else
            {
                SetIsAllMediaTypesValid(mediaType, true);
            }
        }

        /// <summary>
        /// Maps a media type to its IsAll… property; any other type is ignored.
        /// </summary>
        private void SetIsAllMediaTypesValid(AssetImportFileType mediaType, Boolean? value)
        {
            switch (mediaType)
            {
                case AssetImportFileType.Video:
                    IsAllVideoTypesValid = value;
                    break;
                case AssetImportFileType.PictureStill:
                    IsAllPhotoTypesValid = value;
                    break;
                case AssetImportFileType.Audio:
                    IsAllAudioTypesValid = value;
                    break;
                case AssetImportFileType.NonMedia:
                    IsAllProjectTypesValid = value;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Saves the valid media extensions.
        /// </summary>
        private void SaveValidMediaExtensions()
        {
            // Gathers the Type of every valid item in video, photo, audio, project order, without
            // lowercasing, and stores it in the adapter. If no item is valid the stored list is
            // empty, which SetInitialMediaExtensions treats as no saved choice.
            var validMediaExts = new List<string>();
            foreach (MediaTypeItem videoExt in _videoTypes)
            {
                if (videoExt.IsValid)
                {
                    validMediaExts.Add(videoExt.Type);
                }
            }

            foreach (MediaTypeItem photoExt in _photoTypes)
            {
                if (photoExt.IsValid)
                {
                    validMediaExts.Add(photoExt.Type);
                }
            }

            foreach (MediaTypeItem audioExt in _audioTypes)
            {
                if (audioExt.IsValid)
                {
                    validMediaExts.Add(audioExt.Type);
                }
            }
            
            foreach (MediaTypeItem projectType in _projectTypes)
            {
                if (projectType.IsValid)
                {
                    validMediaExts.Add(projectType.Type);
                }
            }

            ImportControlPanelAdapter.Instance.SelectedMediaTypesList = validMediaExts;
        }

        private void ValidateAllTypes(ObservableCollectionEx<MediaTypeItem> mediaTypes, bool isValid)
        {
            // Suppresses TypesCollectionChanged while every item is changed, so the device list is
            // rebuilt once afterwards rather than once per item.
            _isProcessTypesCollectionChanged = false;
            foreach (MediaTypeItem videoTypeItem in mediaTypes)
            {
                videoTypeItem.IsValid = isValid;
            }
            _isProcessTypesCollectionChanged = true;

            UpdateDeviceValidExtensions();
        }

        /// <summary>
        /// Any change in any of the four collections rebuilds the whole device extension list,
        /// unless ValidateAllTypes is running.
        /// </summary>
        private void TypesCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_isProcessTypesCollectionChanged)
            {
                UpdateDeviceValidExtensions();
            }
        }

        /// <summary>
        /// Rebuilds the device's ValidExtensions from scratch in video, photo, audio, project order
        /// and replaces the previous list.
        /// </summary>
        private void UpdateDeviceValidExtensions()
        {
            List<string> validExts = new List<string>();

            UpdateValidExtensions(_videoTypes, AssetImportFileType.Video, validExts);
            UpdateValidExtensions(_photoTypes, AssetImportFileType.PictureStill, validExts);
            UpdateValidExtensions(_audioTypes, AssetImportFileType.Audio, validExts);
            UpdateValidExtensions(_projectTypes, AssetImportFileType.NonMedia, validExts);

            _device.ValidExtensions = validExts;
        }

        /// <summary>
        /// Adds each valid item's lowercased Type to validExtensions and recomputes the type's
        /// IsAll… flag. Example: video items ".MP4" valid and ".avi" invalid add ".mp4"; 1 &lt; 2
        /// sets IsAllVideoTypesValid to false. An empty collection gives 0 &lt; 0 false, so it
        /// counts as all valid.
        /// </summary>
        private void UpdateValidExtensions(ObservableCollectionEx<MediaTypeItem> mediaTypeItems, AssetImportFileType mediaType, List<String> validExtensions)
        {
            int validIndex = 0;
            foreach (MediaTypeItem item in mediaTypeItems)
            {
                if (item.IsValid)
                {
                    validIndex++;
                    // Scan for Assets should use lowercase file extensions
                    validExtensions.Add(item.Type.ToLower());
                }
            }

            // Stops the IsAll… setter from calling ValidateAllTypes, which would otherwise set
            // every item to the computed flag.
            _isMediaTypesAlreadyChanged = true;
            if (validIndex < mediaTypeItems.Count)
            {
                SetIsAllMediaTypesValid(mediaType, false);
            }
            else
            {
                SetIsAllMediaTypesValid(mediaType, true);
            }
            _isMediaTypesAlreadyChanged = false;
        }

        /// <summary>
        /// Stores the new state, announces ModelActionEnabled and fires the model action state
        /// event.
        /// </summary>
        private void ChangeModelActionState(bool isEnabled)
        {
            _modelActionEnabled = isEnabled;
            OnPropertyChanged("ModelActionEnabled");
            FireModelActionStateChangedEvent();
        }

        #endregion Methods

        #endregion Methods
    }
}
