/*
 * Lists the titles of an optical disc device as checkable import items and turns the checked ones
 * into an import task. Activate binds the device, builds a file-system tree shell provider, and
 * starts a background thread that reads each title's path, size, duration and recording time from
 * the device. The thread posts its results to the dispatcher captured in the constructor, which
 * loads them into the nested ImportSourceModel. Checked record ids are later mapped back to
 * zero-based title indexes to build DVDItem objects for size estimates and the import task.
 * Reactivate runs Deactivate then Activate, and reading begin/end events bracket activation and
 * each background load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.FileSystem;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.Device.FileSystem;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
using UEIPCS;
using System.IO;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import.ImportManagement;

namespace Braveren.NGStudio.EditorComponents.Import.Device.DVDBD
{
    /// <summary>
    /// The loading thread only reads from the device; changes to _sourceModel's items happen in
    /// callbacks run through _dispatcher.
    /// </summary>
    internal class DVDBDModel : DeviceModel, IDVDBDModel
    {

        public event EventHandler ActivateEvent;
        public event EventHandler DVDBDReadingEvent;
        public event EventHandler Refreshed;

        /// <summary>
        /// Starts each title's display name, such as "Title_3 - 00:12:05", and forms the middle
        /// part of output file names built in GetDVDItem.
        /// </summary>
        private readonly string _titlesNamePrefix = "Title_";
        /// <summary>
        /// Returned unchanged by GetDataRate; nothing in this class modifies it.
        /// </summary>
        private long _videoDataRate = 418148L;

        private ImportSourceModel _sourceModel;
        private ICurrentDeviceChanger _currentDeviceChanger;
        private DVDBDDevice _device;
        /// <summary>
        /// Dispatcher of the thread that constructed the model; reading events and background
        /// results are marshalled to it.
        /// </summary>
        private Dispatcher _dispatcher;
        /// <summary>
        /// Null when no load is running. A queued result callback compares this field with its own
        /// thread and drops its results if they differ.
        /// </summary>
        private Thread _titlesLoadingThread;
        private TreeShellProvider _treeShellHelper;
        private ILowDiskSpaceObserver _lowDiskSpaceObserver;

        public override string Description { get { return "DVDImport model"; } }

        public override TaskMode TaskMode { get { return TaskMode.Import; } }

        /// <summary>
        /// True only when at least one item is checked and, if the observer reports low video disk
        /// space, the checked items hold no video bytes. For example, two checked titles with a
        /// VideoSize of 500 MB give false under low space and true otherwise.
        /// </summary>
        public override bool ModelActionEnabled
        {
            get
            {
                ResDebug.wPrintf(918u, 0u, "DVDBDModel.ModelActionEnabled.get START\n");
                bool retVal = false;
                if (SourceModel != null && SourceModel.CheckedItems.Count > 0)
                {
                    retVal = true;
                    if (_lowDiskSpaceObserver != null &&
                        _lowDiskSpaceObserver.VideoLowDiskSpace &&
                        SourceModel.CheckedItems.VideoSize > 0)
                    {
                        retVal = false;
                    }
                }
                ResDebug.wPrintf(918u, 0u, "DVDBDModel.ModelActionEnabled.get END\n");
                return retVal;
            }
        }        

        public DVDBDModel()
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.Ctor START\n");
            _lowDiskSpaceObserver = PublicInterface.Get<ILowDiskSpaceObserver>();
            // Low-space changes re-raise the model-action state event, so ModelActionEnabled is
            // evaluated again.
            _lowDiskSpaceObserver.VideoLowDiskSpaceChanged += new EventHandler(OnLowDiskSpaceStateChanged);
            _sourceModel = new ImportSourceModel(null);
            _sourceModel.IsReversedSortBrowser = null;
            AddNestedModel(_sourceModel);
            _currentDeviceChanger = PublicInterface.Get<ICurrentDeviceChanger>();
            // Captured here so that Invoke and BeginInvoke calls made from the loading thread run
            // on the constructing thread.
            _dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.Ctor END\n");
        }

        /// <summary>
        /// Only video counts; any other asset type reports 0. Each checked id is rebuilt through
        /// GetDVDItem and its Size is added. Ids whose item can't be built, because the device is
        /// inactive or the item is invalid, add nothing. For example, checked titles of 1.2 GB and
        /// 0.8 GB give 2.0 GB.
        /// </summary>
        public override long GetImportSize(AssetImportFileType itemType)
        {
            if (itemType != AssetImportFileType.Video)
            {
                return 0;
            }

            List<string> ids = _sourceModel.CheckedItems.GetIds();
            if (ids == null || ids.Count == 0) { return 0; }

            long size = 0;
            foreach (string selectedRecord in ids)
            {
                ImportItem importItem = GetDVDItem(selectedRecord);
                if (importItem != null)
                {
                    size += importItem.Size;
                }
            }
            return size;
        }

        public override long GetDataRate()
        {
            return _videoDataRate;
        }

        /// <summary>
        /// The order matters. A device with no selection is pointed at the last selected item
        /// before it is activated. The tree shell is reloaded, and titles load only if the device
        /// reports itself activated. Listeners then get the device's read result, the file-name
        /// prefix is taken from the disc label, and the device handlers are attached.
        /// </summary>
        public override void Activate(MediaDevice device)
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.Activate START\n");
            FireDataRateChangedEvent();

            FireReadingBeginEvent();
            // Callers must pass a DVDBDDevice; the following members are used without a null
            // check.
            _device = device as DVDBDDevice;
            if (_device.SelectedItem == null)
            {
                _device.SelectActualDevice(GetLastSelectedItem(_device));
            }
            _device.Activate();

            // The tree shell provider gets the calling thread's dispatcher, not the one captured
            // in the constructor.
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            _treeShellHelper= new FSTreeShellProvider("DVDBD", SourceModel, false, null,
                                                      null, null, FileSystemUtil.GetRootSpecialFolders(), dispatcher);
            _treeShellHelper.Reload();

            // This handler and the two attached below are removed in Deactivate, so an Activate
            // that follows Deactivate doesn't add a second copy.
            _device.Refreshed += new EventHandler(Device_Refreshed);
            if (_device.IsActivated)
            {
                FindItems();
            }

            if (ActivateEvent != null)
            {
                DVDBDReadingEventArgs eventArgs = new DVDBDReadingEventArgs(_device.ReadResult);
                ActivateEvent(this, eventArgs);
            }
            // Runs after the device is active so the label comes from the current selection.
            // GetDVDItem later uses the stored label as its output-name prefix.
            SetImportFilesPrefix();        
            _device.ReactivationRequired += new EventHandler(OnReactivationRequired);
            _device.SelectedItemChanged += new EventHandler(OnDeviceSelectedItemChanged);
            FireReadingEndEvent();
            base.Activate(device);
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.Activate END\n");
        }

        /// <summary>
        /// Returns null when nothing is checked. Each checked id becomes a DVDItem, and items whose
        /// PrepareForImport fails are dropped. The rest are sorted by creation time, converted for
        /// animation import if the control panel says Yes, and enqueued in that order. For example,
        /// with three checked titles of which one fails, one message is shown and the task holds
        /// two items; if all fail, the task is empty.
        /// </summary>
        public override ImportTask GetImportTask()
        {
            bool dvdProtection = false;
            List<string> ids = _sourceModel.CheckedItems.GetIds();
            if (ids == null || ids.Count == 0) { return null; }

            ImportTask task = new ImportTask();
            List<ImportItem> dvdItems = new List<ImportItem>();
            foreach (string selectedRecord in ids)
            {
                DVDItem importItem = GetDVDItem(selectedRecord);
                if (importItem != null)
                {
                    if (!importItem.PrepareForImport())
                    {
                        //must have found dvd protection
                        //show warning message
                        dvdProtection = true;
                    }
                    else
                    {
                        dvdItems.Add(importItem);
                    }
                }
            }
            // Shown once, however many titles failed.
            if (dvdProtection)
                DvdProtectionMessage();

            dvdItems.Sort(FileSystemModel.CompareImportObjectByCreateTime);
            if (ImportControlPanelAdapter.Instance.ImportAsAnimation == ImportAsAnimationMode.Yes)
                dvdItems = ImportTask.GetItemsAsAnimationImport(dvdItems);
            foreach (ImportItem im in dvdItems)
            {
                task.Enqueue(im);
            }

            return task;
        }

        /// <summary>
        /// Throws InvalidOperationException if no IErrorHandler is registered, and the exception
        /// propagates out of GetImportTask.
        /// </summary>
        private void DvdProtectionMessage()
        {
            string caption = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Copyrighted.CaptionText");
            string message = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Copyrighted.MessageText");
            IErrorHandler handler = PublicInterface.Get<IErrorHandler>();
            if (handler == null)
            {
                throw new InvalidOperationException("IErrorHandler implementation is not found");
            }
            handler.ReportModalError(null, "Importer", message, caption);
        }

        /// <summary>
        /// Stopping the loader first sets _titlesLoadingThread to null. Any result callback already
        /// queued then returns without refilling the _sourceModel that is cleared below.
        /// </summary>
        public override void Deactivate()
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.Deactivate START\n");
            StopTitlesLoadingThread();
            if (_device != null)
            {
                _device.Deactivate();
            }
            _sourceModel.ClearAll();
            if (_device != null)
            {
                // Removal with a new delegate works because delegates compare equal by target and
                // method.
                _device.ReactivationRequired -= new EventHandler(OnReactivationRequired);
                _device.SelectedItemChanged -= new EventHandler(OnDeviceSelectedItemChanged);
                _device.Refreshed -= new EventHandler(Device_Refreshed);
            }
            base.Deactivate();
            // With the label cleared, GetDVDItem falls back to the "Capture" prefix until the next
            // Activate.
            ImportControlPanelAdapter.Instance.DvdBdFileName = String.Empty;
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.Deactivate END\n");
        }

        public override void Report(DeviceReportInformation deviceInfo)
        {
            UEIPAdapter.Trace("DVDBD - " + deviceInfo._ImportMode, "Import - " + deviceInfo._Name);
        }
        

        /// <summary>
        /// Paired with Shutdown, which removes the same handler.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.Initialize START\n");
            base.Initialize(info);
            _sourceModel.PropertyChanged += new PropertyChangedEventHandler(OnSourceModelPropertyChanged);
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.Initialize END\n");
        }

        public override bool Shutdown()
        {
            _sourceModel.PropertyChanged -= new PropertyChangedEventHandler(OnSourceModelPropertyChanged);
            return base.Shutdown();
        }

        #region IDeviceModel Members

        public ImportSourceModel SourceModel
        {
            get { return _sourceModel; }
        }

        #endregion

        #region IDVDBDModel Members

        /// <summary>
        /// This and the device-backed members below use _device directly, so they need a prior
        /// Activate; IsActualDevice is the exception.
        /// </summary>
        public string CurrentDevicePath
        {
            get { return _device.DevicePath; }
        }

        /// <summary>
        /// Returns an empty string when the device's selected item isn't a MediaDevice.
        /// </summary>
        public string CurrentDeviceName
        {
            get
            {
                MediaDevice dev = _device.SelectedItem as MediaDevice;
                if(dev==null)
                    return string.Empty;

                return dev.Name;
            }
        }

        public int ActualDevicesCount
        {
            get { return _device.Items.Count; }
        }

        public DVDBDReadResult ReadResult
        {
            get { return _device.ReadResult; }
        }

        public TreeShellProvider TreeShellHelper
        {
            get { return _treeShellHelper; }
        }

        #endregion

        #region IControlPanelInformation Members

        public DVDBDDevice Device
        {
            get { return _device; }
        }

        #endregion

        #region DVDItem creation

        /// <summary>
        /// Stops any running loader before starting a new one, so at most one loader runs. The
        /// begin event is raised here, and the matching end event is posted by the loader's finally
        /// block.
        /// </summary>
        public void FindItems()
        {
            StopTitlesLoadingThread();
            FireReadingBeginEvent();
            StartTitlesLoadingThread();
        }

        /// <summary>
        /// Clears the listing and stops loading before validating the path. It returns the device's
        /// verdict and doesn't restart loading.
        /// </summary>
        public bool CheckForDevice(string path)
        {
            StopTitlesLoadingThread();
            _sourceModel.ClearAll();
            return _device.CheckForValidDevice(path);
        }

        /// <summary>
        /// Returns false before any Activate.
        /// </summary>
        public bool IsActualDevice(string devicePath)
        {
            if (_device == null)
            {
                return false;
            }
            return _device.IsActualDevice(devicePath);
        }

        private void Device_Refreshed(object sender, EventArgs e)
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.Device_Refreshed START\n");
            if (Refreshed != null)
            {
                Refreshed(this, EventArgs.Empty);
            }
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.Device_Refreshed END\n");
        }

        /// <summary>
        /// A null selection is ignored. Reactivation is queued at Background priority instead of
        /// running inside this handler, so it happens after the dispatcher's current work finishes.
        /// </summary>
        private void OnDeviceSelectedItemChanged(object sender, EventArgs e)
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.OnDeviceSelectedItemChanged START\n");
            if (_device.SelectedItem == null)
            {
                return;
            }

            _dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        Reactivate();
                    }
            ));

            ResDebug.wPrintf(918u, 0u, "DVDBDModel.OnDeviceSelectedItemChanged END\n");
        }

        /// <summary>
        /// Unlike a selection change, this reactivates inline on whatever thread raises the event.
        /// </summary>
        private void OnReactivationRequired(object sender, EventArgs e)
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.OnReactivationRequired START\n");
            Reactivate();
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.OnReactivationRequired END\n");
        }

        /// <summary>
        /// Deactivate detaches the device handlers first, so Activate attaches them again without
        /// duplicates.
        /// </summary>
        private void Reactivate()
        {
            Deactivate();
            Activate(_device);
        }

        /// <summary>
        /// Does nothing when there are no subscribers; otherwise handlers receive
        /// DVDBDReadResult.Reading.
        /// </summary>
        private void FireReadingBeginEvent()
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.FireReadingBeginEvent START\n");
            if (DVDBDReadingEvent != null)
            {
                // Invoke with Send priority runs the handlers synchronously on the captured
                // thread.
                _dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart( 
                      ()=>
                        {
                            DVDBDReadingEventArgs eventArgs = new DVDBDReadingEventArgs(DVDBDReadResult.Reading);
                            DVDBDReadingEvent(this, eventArgs);
                        }
                    ));
            }
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.FireReadingBeginEvent END\n");
        }

        /// <summary>
        /// Counterpart of FireReadingBeginEvent; handlers receive DVDBDReadResult.EndReading
        /// through the same synchronous Send invoke.
        /// </summary>
        private void FireReadingEndEvent()
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.FireReadingEndEvent START\n");
            if (DVDBDReadingEvent != null)
            {
                _dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(
                      () =>
                      {
                          DVDBDReadingEventArgs eventArgs = new DVDBDReadingEventArgs(DVDBDReadResult.EndReading);
                          DVDBDReadingEvent(this, eventArgs);
                      }
                    ));
            }
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.FireReadingEndEvent END\n");
        }

        private void OnLowDiskSpaceStateChanged(object sender, EventArgs e)
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.OnLowDiskSpaceStateChanged START\n");
            FireModelActionStateChangedEvent();
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.OnLowDiskSpaceStateChanged END\n");
        }

        /// <summary>
        /// Only the "CheckedItem" property refreshes the import size and the action state; other
        /// property names are ignored.
        /// </summary>
        private void OnSourceModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("CheckedItem"))
            {
                FireImportSizeChangedEvent();
                FireModelActionStateChangedEvent();
            }
        }

        /// <summary>
        /// Takes the label from the selected device's name. It falls back to the localized default
        /// when nothing is selected or the label comes out empty.
        /// </summary>
        public string GetCurrentDvdBdLabel()
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.GetCurrentDvdBdLabel START\n");
            string fileName = null;
            MediaDevice selectedDevice = _device.SelectedItem as MediaDevice;
            if (selectedDevice != null)
            {
                fileName = GetDVDBDLabel(selectedDevice.Name);
            }

            if (string.IsNullOrEmpty(fileName))
            {
                fileName = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.ControlPanelAdpter.ImportFileNameDVD");
            }
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.GetCurrentDvdBdLabel END\n");
            return fileName;
        }

        private void SetImportFilesPrefix()
        {
            string fileName = GetCurrentDvdBdLabel();
            ImportControlPanelAdapter.Instance.DvdBdFileName = fileName;
        }

        /// <summary>
        /// Keeps the text after the last ")", trimmed and with leading dots removed. For example,
        /// "MYDISC (D:) Holiday" gives "Holiday". A name ending in ")" gives an empty string, which
        /// GetCurrentDvdBdLabel replaces with the default. With no ")" or one at index 0, the
        /// default is returned directly.
        /// </summary>
        private string GetDVDBDLabel(string dVDBDName)
        { //DVDNAME (D:) Title
            int label = dVDBDName.LastIndexOf(")");
            if (label > 0)
                return dVDBDName.Substring(label + 1).Trim().TrimStart(new char[] { '.' });

            return LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.ControlPanelAdpter.ImportFileNameDVD");
        }
        /// <summary>
        /// True only when the file name's extension maps to the video asset type.
        /// </summary>
        private bool CheckFileNameExtension(DVDItem dVDItem)
        {
            FileExtHelper helper = FileExtHelper.Instance;
            if (helper.GetFileAssetType(dVDItem.FileName) == ImportItemAssetType.Video)
                return true;

            return false;
        }

        /// <summary>
        /// Builds the import item for a checked record. With the label "Holiday" and a record whose
        /// trailing number is 3, the index is 2 and the name is "Holiday_Title_3" plus the listed
        /// title's extension. Returns null when the device isn't activated or the item is invalid.
        /// </summary>
        private DVDItem GetDVDItem(string selectedRecord)
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.GetDVDItem START\n");
            int titleIndex = GetTitleIndex(selectedRecord);
            string prefix = ImportControlPanelAdapter.Instance.DvdBdFileName != string.Empty ? ImportControlPanelAdapter.Instance.DvdBdFileName : "Capture";
            string defaultName = GetDefaultItemName(selectedRecord);
            string outputFileName = string.Format("{0}_{1}{2}{3}", prefix, _titlesNamePrefix, (titleIndex + 1).ToString(), Path.GetExtension(defaultName));
            DVDItem dItem = null;
            if (_device != null && _device.IsActivated)
            {
                ImportSettings importSettings = ImportControlPanelAdapter.Instance.CollectDVDBDSettings();
                dItem = new DVDItem(_device, outputFileName, titleIndex, importSettings);
                // If the derived name doesn't carry a video extension, the device's own extension
                // for that title is used instead.
                if (!CheckFileNameExtension(dItem))
                    dItem.SetFileNameExtension(GetTitleExtension(titleIndex));
                if (!dItem.IsValid)
                {
                    return null;
                }
            }
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.GetDVDItem END\n");
            return dItem;
        }

        private string GetTitleExtension(int titleIndex)
        {
            return _device.GetTitleExtension(titleIndex);
        }

        /// <summary>
        /// Searches the listed items linearly for the record id and returns that item's title name,
        /// or an empty string if none matches.
        /// </summary>
        private string GetDefaultItemName(string recordID)
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.GetDefaultItemName START\n");
            string defaultName = string.Empty;
            foreach (IImportObject obj in _sourceModel.AssetItemView)
            {
                DVDBDItemImportObject item = obj as DVDBDItemImportObject;
                if (item != null && item.Record.Id.Equals(recordID))
                {
                    defaultName = item.TitleName;
                    break;
                }
            }
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.GetDefaultItemName END\n");
            return defaultName;
        }
        /// <summary>
        /// Uses the number at the end of the record id, as parsed by FileNameUtils, minus one. A
        /// result of -1 means no number and maps to index 0; for example, a trailing 4 gives 3.
        /// </summary>
        private int GetTitleIndex(string record)
        {
            int num = FileNameUtils.GetNumberFromStringEnd(record);
            if (num == -1)
            {
                return 0;
            }
            return num - 1;
        }

        /// <summary>
        /// Item numbers here are one-based while device titles are zero-based, so each of these
        /// helpers subtracts one. They return zero or empty values when there is no device.
        /// </summary>
        private long GetItemSize(int itemNumber)
        {
            return _device != null ? _device.GetTitleSize(itemNumber - 1) : 0L;
        }

        private double GetItemDuration(int itemNumber)
        {
            return _device != null ? _device.TitleDuration(itemNumber - 1) : 0.0;
        }

        private DateTime GetItemRecordingTime(int itemNumber)
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.GetItemRecordingTime START\n");
            if (_device != null)
            {
                return _device.GetTitleRecordingTime(itemNumber - 1);
            }
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.GetItemRecordingTime END\n");
            return new DateTime();
        }

        public int GetItemsCount()
        {
            return _device != null ? _device.GetTitlesCount() : 0;
        }

        public string GetItemPath(int itemNumber)
        {
            return _device != null ? _device.GetTitleVirtualFilename(itemNumber - 1) : string.Empty;
        }
        #endregion

        #region Thread creation

        /// <summary>
        /// Sets the break flag so an AddItems call in progress can stop. It then waits up to 2000
        /// ms and aborts the thread if it is still alive. Clearing the field also makes queued
        /// result callbacks from that thread discard their results.
        /// </summary>
        private void StopTitlesLoadingThread()
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.StopTitlesLoadingThread START\n");
            _sourceModel.ForceBreakAddItems = true;
            if (_titlesLoadingThread != null)
            {
                _titlesLoadingThread.Join(2000);
                if (_titlesLoadingThread.IsAlive)
                {
                    _titlesLoadingThread.Abort();
                }
            }
            _titlesLoadingThread = null;
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.StopTitlesLoadingThread END\n");
        }

        /// <summary>
        /// The break flag left set by StopTitlesLoadingThread is reset before the new load starts.
        /// </summary>
        private void StartTitlesLoadingThread()
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.StartTitlesLoadingThread START\n");
            _sourceModel.ForceBreakAddItems = false;
            _titlesLoadingThread = new Thread(TitlesLoadingThreadProcessing);
            _titlesLoadingThread.Priority = ThreadPriority.BelowNormal;
            _titlesLoadingThread.Start();
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.StartTitlesLoadingThread END\n");
        }

        /// <summary>
        /// Walks titles 1 through the device's title count and skips any title whose path is empty.
        /// All found titles are posted together; exceptions from aborts and native errors are
        /// swallowed.
        /// </summary>
        private void TitlesLoadingThreadProcessing()
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.TitlesLoadingThreadProcessing START\n");
            Thread loadingThread = Thread.CurrentThread;
            try
            {
                List<IImportObject> itemsToAdd = new List<IImportObject>();
                int itemsCount = GetItemsCount();
                for (int i = 1; i <= itemsCount; i++)
                {
                    long size = GetItemSize(i);
                    string baseItemPath = GetItemPath(i);
                    if (!baseItemPath.Equals(string.Empty))
                    {
                        // Appends "_" and the title number, so each title gets its own path even
                        // when titles share a base path.
                        string path = string.Concat(new object[] { baseItemPath, "_", i });
                        double duration = GetItemDuration(i);
                        // The cast truncates to whole seconds: a duration of 725.9 becomes 725
                        // seconds, shown as 00:12:05.
                        TimeSpan span = new TimeSpan(0, 0, (int)duration);
                        string itemName = string.Format("{0}{1} - {2}", new object[] { _titlesNamePrefix, i, span });
                        DateTime creationTime = GetItemRecordingTime(i);
                        IImportObject importObject = new DVDBDItemImportObject(path, itemName, baseItemPath, size, creationTime);
                        itemsToAdd.Add(importObject);
                    }
                }
                if (itemsToAdd.Count == 0) { return; }
                // Loaded priority lets the UI finish its pending layout and render work before the
                // list is replaced.
                _dispatcher.BeginInvoke(DispatcherPriority.Loaded, new ThreadStart(
                                            delegate
                                            {
                                                // The field differs from the captured thread once
                                                // this load has been stopped or replaced, so stale
                                                // titles never reach the list.
                                                if (_titlesLoadingThread != loadingThread) { return; }
                                                _sourceModel.ClearAll();
                                                _sourceModel.AddItems(itemsToAdd);
                                                // Every newly loaded title starts checked.
                                                _sourceModel.SetCheckedAssetItemView(true, null);
                                            }));
            }
            catch (ThreadAbortException)
            {
                //do nothing
            }
            catch (SEHException)
            {
                //do nothing in this case
            }
            finally
            {
                // The finally block also runs on the early return when no titles are found. Each
                // begin event raised by FindItems therefore always gets a matching end event.
                _dispatcher.BeginInvoke(DispatcherPriority.Loaded, new ThreadStart(
                                            delegate
                                            {
                                                FireReadingEndEvent();
                                            }));
            }
            ResDebug.wPrintf(918u, 0u, "DVDBDModel.TitlesLoadingThreadProcessing END\n");
        }

        #endregion
    }
}
