/*
 * Model behind the MultiCam Capture import source: it browses the local file system and turns
 * checked files into an import task. It owns an ImportSourceModel that holds the checked items. On
 * Activate it builds a file-system tree provider, subscribes to device change events and reloads
 * the tree on a background thread. That thread then opens the last remembered folder and sends
 * status updates back to the UI dispatcher. Whether the import action is enabled is recomputed
 * from checked items, low-disk-space flags and link mode, and is raised again whenever any of
 * those changes. GetImportTask turns checked records into file items sorted by creation time with
 * the user's import settings applied, and Deactivate stops the reload thread, unhooks the device
 * and clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.VolumeManagement;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.FileSystem;
using System.IO;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
using System.Threading;
using System.Windows.Threading;
using Braveren.NGStudio.Api;
using UEIPCS;
using System.Windows.Input;
using Braveren.LocalizationTools;

namespace Braveren.NGStudio.EditorComponents.Import.Device.MCLiveCapture
{
    class MCLiveCaptureModel : DeviceModel, IMCLiveCaptureModel
    {
        #region fields
        private ImportSourceModel _sourceModel;
        private FileSystemDevice _device;
        private DateCorrectionSettings _dateCorrectionSettings;
        private ILowDiskSpaceObserver _lowDiskSpaceObserver;
        /// <summary>
        /// Background thread that reloads the tree and restores the folder; Deactivate aborts and
        /// joins it.
        /// </summary>
        private Thread _threadTSPReload;
        private ModelCommand _cmdFullScreenView;
        #endregion

        #region constructors
        public MCLiveCaptureModel()
        {
            _lowDiskSpaceObserver = PublicInterface.Get<ILowDiskSpaceObserver>();

            // All three disk-space events go to one handler, since ModelActionEnabled reads all
            // three flags.
            _lowDiskSpaceObserver.AudioLowDiskSpaceChanged += OnLowDiskSpaceStateChanged;
            _lowDiskSpaceObserver.PhotoLowDiskSpaceChanged += OnLowDiskSpaceStateChanged;
            _lowDiskSpaceObserver.VideoLowDiskSpaceChanged += OnLowDiskSpaceStateChanged;

            // Set through the property so SourceModelPropertyChanged is hooked and the full-screen
            // command follows its inner command.
            SourceModel = new ImportSourceModel(GetImportFileObjectCallBack);
            this.AddNestedModel(_sourceModel);

            _dateCorrectionSettings = new DateCorrectionSettings();

            _cmdCancelCheckScan = new ModelCommand(ExecuteCancelCheckScan, CanExecuteCancelCheckScan);
            _cmdFullScreenView = new ModelCommand(ExecuteFullScreenView, CanExecuteFullScreenView);
        }
        #endregion

        #region properties
        public ICommand CmdFullScreenView
        {
            get
            {
                return _cmdFullScreenView;
            }
        }

        /// <summary>
        /// Forwards to the source model's own command; the parameter is ignored.
        /// </summary>
        private void ExecuteFullScreenView(object param)
        {
            _sourceModel.CmdFullScreenView.Execute(null);
        }

        private bool CanExecuteFullScreenView(object param)
        {
            return _sourceModel.CmdFullScreenView.CanExecute(null);
        }
        #endregion

        #region delegate addition
        public event EventHandler Refreshed;

        public event EventHandler TreeShellProviderLoaded;
        #endregion

        #region properties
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

        /// <summary>
        /// Enabled only when at least one item is checked. Outside link mode it is disabled when a
        /// media type with low disk space has checked bytes. For example, checked videos of 500 MB
        /// with video space low disable it even though audio and photo space are fine. In link
        /// mode, or when there is no observer, disk space is not considered.
        /// </summary>
        public override bool ModelActionEnabled
        {
            get
            {
                bool enabled = false;
                if (SourceModel != null
                    && SourceModel.CheckedItems.Count > 0)
                {
                    enabled = true;
                    if (_lowDiskSpaceObserver != null
                        && !IsLinkMode)
                    {
                        if ((_lowDiskSpaceObserver.VideoLowDiskSpace
                            && SourceModel.CheckedItems.VideoSize > 0)
                            || (_lowDiskSpaceObserver.AudioLowDiskSpace
                            && SourceModel.CheckedItems.AudioSize > 0)
                            || (_lowDiskSpaceObserver.PhotoLowDiskSpace
                            && SourceModel.CheckedItems.PictureSize > 0))
                        {
                            enabled = false;
                        }
                    }
                    else if (IsLinkMode)
                    {
                        enabled = true;
                    }
                }

                return enabled;
            }
        }
        public ImportSourceModel SourceModel
        {
            get
            {
                return _sourceModel;
            }
            private set
            {
                // Unhooks the old instance before hooking the new one, so a replaced source model
                // no longer drives this model's command.
                if (_sourceModel != value)
                {
                    if (_sourceModel != null)
                    {
                        _sourceModel.PropertyChanged -= SourceModelPropertyChanged;
                    }
                    _sourceModel = value;
                    OnPropertyChanged("SourceModel");
                    if (_sourceModel != null)
                    {
                        _sourceModel.PropertyChanged += SourceModelPropertyChanged;
                    }
                }
            }
        }

        void SourceModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the inner full-screen command's change is forwarded; other property names are
            // ignored.
            if (e.PropertyName.Equals("CmdFullScreenView"))
            {
                _cmdFullScreenView.OnCanExecuteChanged();
            }
        }
        #endregion
        #region property overrides
        public override string Description
        {
            get { return "VolumeModel"; }
        }
        #endregion

        #region method overrides
        /// <summary>
        /// Hooks checked-count, source-model and control-panel changes so ModelActionEnabled is
        /// raised again; Shutdown removes the same three handlers, so the two must stay paired.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

            SourceModel.CheckedItems.PropertyChanged += OnCheckedItemsCountChanged;
            SourceModel.PropertyChanged += OnSourceModelPropertyChanged;

            ImportControlPanelAdapter.Instance.PropertyChanged += OnControlPanelModelPropertyChanged;
        }

        void OnControlPanelModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ItemAction"))
            {
                OnPropertyChanged("ModelActionEnabled");
            }
        }

        void OnCheckedItemsCountChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Count")
            {
                OnPropertyChanged("ModelActionEnabled");
            }
        }

        /// <summary>
        /// Raises both the bound property change and the framework's action-state event, so both
        /// kinds of listener see the new state.
        /// </summary>
        private void OnLowDiskSpaceStateChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("ModelActionEnabled");

            FireModelActionStateChangedEvent();
        }

        private void OnSourceModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // On a checked-item change, refreshes the import size and action state, then may
            // switch the item action to copy for removable drives.
            if (e.PropertyName.Equals("CheckedItem"))
            {
                FireImportSizeChangedEvent();

                FireModelActionStateChangedEvent();

                SetImportModeItemAction();
            }
        }

        /// <summary>
        /// Factory passed to the source model that wraps a path in an import file object typed by
        /// its extension. Any exception while building it is swallowed and null is returned.
        /// </summary>
        public IImportObject GetImportFileObjectCallBack(string id)
        {
            IImportObject importObject = null;

            try
            {
                ImportFileRecord importFileRecord = new ImportFileRecord(id, FileExtHelper.Instance.GetFileAssetType(id));
                importObject = new ImportFileObject(importFileRecord);
            }
            catch
            {
                
            }

            return importObject;
        }

        public override bool Shutdown()
        {
            SourceModel.CheckedItems.PropertyChanged -= OnCheckedItemsCountChanged;
            SourceModel.PropertyChanged -= OnSourceModelPropertyChanged;

            ImportControlPanelAdapter.Instance.PropertyChanged -= OnControlPanelModelPropertyChanged;

            base.Shutdown();

            return true;
        }

        public bool GetMemorizePath(out string memorizePath, out string memorizeFirstLevelPath, out string defaultPath)
        {
            memorizePath = string.Empty;
            memorizeFirstLevelPath = string.Empty;
            defaultPath = @"C:\users\" + System.Environment.UserName;

            var setting = PublicInterface.Get<ISettings>();
            if (setting != null)
            {
                //To get current path.
                memorizePath = setting.ReadSettingString("ImportBrowser", "LastDisplayedFolder", string.Empty);
                memorizeFirstLevelPath = setting.ReadSettingString("ImportBrowser", "LastFirstLevelDisplayedFolder", string.Empty);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Forces the item action to Copy when the displayed folder is on a removable drive and
        /// link mode is on. A fixed drive that is a USB drive counts as removable, so a USB disk
        /// reported as Fixed under link mode also switches to Copy. Returns early while no folder
        /// is displayed.
        /// </summary>
        private void SetImportModeItemAction()
        {
            if (TreeShellProvider == null
                || TreeShellProvider.DisplayedFolder == null
                || TreeShellProvider.DisplayedFolder.FirstLevel == null)
            {
                return;
            }

            string identifier = TreeShellProvider.DisplayedFolder.FirstLevel.Identifier;

            DriveType driveType = GetDriveType(identifier);
            if (driveType == DriveType.Fixed && CheckDriveTools.IsUSBDrive(identifier))
            {
                driveType = DriveType.Removable;
            }

            if (driveType == DriveType.Removable && this.IsLinkMode)
            {
                ImportControlPanelAdapter.Instance.ItemAction = ItemActions.Copy;
            }
        }
        #endregion

        #region import model methods
        public override TaskMode TaskMode
        {
            get { return TaskMode.Import; }
        }

        /// <summary>
        /// Sizes come from the checked items; any other asset type counts as zero.
        /// </summary>
        public override long GetImportSize(Api.AssetImportFileType itemType)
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
        /// Sets the load state to Working before scanning; the background thread sets Finished once
        /// the tree is reloaded and the remembered folder opened. The source model is cleared and
        /// device events hooked before the tree provider is built.
        /// </summary>
        public override void Activate(MediaDevice device)
        {
            TAUManager.RegisterObject("ImportSourceModel", _sourceModel);
            LoadState = AsyncLoadState.Working;
            string message = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportSourceBrowser.ScanningForMedia");
            LoadMessage = message;

            if (SourceModel != null)
            {
                SourceModel.ClearAll();
            }

            _device = device as FileSystemDevice;
            if (_device != null)
            {
                _device.DeviceChanged += OnDeviceRefreshed;
                _device.Refreshed += OnDeviceRefreshed;
            }

            InitTreeShellProvider();

            base.Activate(device);

            // Captured on the calling thread so the worker can post UI updates back to it; this
            // assumes Activate runs on the UI thread.
            var uiThreadDispatcher = Dispatcher.CurrentDispatcher;
            ThreadStart start = new ThreadStart(() =>
            {
                // Reloads the tree off the UI thread; the load message is then reset because
                // folder loading may have overwritten it through FolderItemsLoading.
                TreeShellProvider.Reload();

                uiThreadDispatcher.Invoke(new ThreadStart(() => { LoadMessage = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportSourceBrowser.ScanningForMedia"); }));

                // Opening the remembered folder also runs here, since it walks the disk.
                InitMemorizePath();

                // The Finished state and the loaded event are raised on the UI thread, after
                // navigation completes.
                uiThreadDispatcher.Invoke(DispatcherPriority.Render, new ThreadStart(() =>
                {
                    LoadState = AsyncLoadState.Finished;
                    if (TreeShellProviderLoaded != null)
                    {
                        TreeShellProviderLoaded(this, EventArgs.Empty);
                    }
                }));
            });

            // Marked background so it does not keep the process alive at exit.
            _threadTSPReload = new Thread(start);
            _threadTSPReload.IsBackground = true;
            _threadTSPReload.Start();
        }

        /// <summary>
        /// Unless Johansson UI mode is on, the drive filter hides the system drive; a null filter
        /// shows all drives. The handler is removed before being added so it is attached at most
        /// once.
        /// </summary>
        private void InitTreeShellProvider()
        {
            var uiThreadDispatcher = Dispatcher.CurrentDispatcher;
            string systemFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
            DirectoryInfo systemDriveRootFolder = new DirectoryInfo(Path.GetPathRoot(systemFolderPath));
            TreeShellProvider = new FSTreeShellProvider("MultiCam Capture", SourceModel, false, null, null,
                ImportEnvironment.JohanssonUIMode ? (Func<DriveInfo, bool>)null : (driveInfo) => driveInfo.RootDirectory.FullName != systemDriveRootFolder.FullName,
                FileSystemUtil.GetRootSpecialFolders(), uiThreadDispatcher);
            TreeShellProvider.FolderItemsLoading -= TreeShellProvider_FolderItemsLoading;
            TreeShellProvider.FolderItemsLoading += TreeShellProvider_FolderItemsLoading;
        }

        private void TreeShellProvider_FolderItemsLoading(string message)
        {
            LoadMessage = message;
        }

        /// <summary>
        /// Device change and refresh both raise the same Refreshed event.
        /// </summary>
        private void OnDeviceRefreshed(object sender, EventArgs e)
        {
            if (Refreshed != null)
            {
                Refreshed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns null when nothing is checked or the root model is not an ImportModel, and an
        /// empty task when every checked item is skipped as a duplicate.
        /// </summary>
        public override ImportTask GetImportTask()
        {
            ImportTask importTask = null;
            ImportModel rootModel = FindRootModel() as ImportModel;
            if (_sourceModel.CheckedItems.Count > 0
                && rootModel != null)
            {
                importTask = new ImportTask();

                ImportSettings importSettings = ImportControlPanelAdapter.Instance.CollectFileSystemSettings();//get user's import setting such as delete original,recognize duplication,etc.
                // Outside Johansson UI mode duplicate verification is always turned on.
                if (!rootModel.JohanssonUIMode)
                {
                    importSettings.IgnoreDuplicationVerification = false;
                }
                importSettings.DateCorrectionSettings = _dateCorrectionSettings;

                //If device space is not enough to copy files, we force delete option to split import.
                if (importSettings.ItemAction == ItemActions.Copy
                    && importSettings.DeleteOriginal == DeleteOriginalType.No
                    && CheckDeleteOriginalItemState())
                {
                    importSettings.DeleteOriginal = DeleteOriginalType.Yes;
                }

                List<ImportItem> files = new List<ImportItem>();
                foreach (ImportRecord item in _sourceModel.CheckedItems)
                {
                    // Only items explicitly flagged as duplicates are skipped; a null flag means
                    // unknown and the item is imported.
                    if (importSettings.IgnoreDuplication == IgnoreDuplicationMode.IgnoreDuplication && item.IsDuplicated.HasValue && item.IsDuplicated.Value == true)
                        continue;
                    string path = item.Id;
                    // The path may be rewritten before the file item is built.
                    ImportCommands.GetCompatibleProjectPath(ref path);
                    FileItem file = new FileItem(path, _device, importSettings);
                    file.DuplicationContainerCheck = false;
                    files.Add(file);
                }
                if (files.Count == 0)
                    return importTask;
                // Sorting comes before animation grouping, which receives the ordered list.
                files.Sort(CompareImportObjectByCreateTime);
                if (ImportControlPanelAdapter.Instance.ImportAsAnimation == ImportAsAnimationMode.Yes)
                {
                    files = ImportTask.GetItemsAsAnimationImport(files);
                }

                foreach (ImportItem file in files)
                {
                    importTask.Enqueue(file);
                }
            }

            return importTask;
        }

        //Sort by create time ,ascending
        internal static int CompareImportObjectByCreateTime(ImportItem x, ImportItem y)
        {
            DateTime xCreateTime = x.CreationTime;
            DateTime yCreateTime = y.CreationTime;
            // Ties on creation time fall back to file name, compared when x has a name or y has
            // none. For example, two files both created at 10:00:00 named "a.jpg" and "b.jpg" give
            // -1.
            int result = xCreateTime.CompareTo(yCreateTime);
            if (result == 0 && (!String.IsNullOrEmpty(x.FileName) || String.IsNullOrEmpty(y.FileName)))
            {
                return x.FileName.CompareTo(y.FileName);
            }
            return result;
        }

        /// <summary>
        /// Stops the reload thread first; Join waits for it to end before the checked-list creation
        /// is cancelled and base.Deactivate runs.
        /// </summary>
        public override void Deactivate()
        {
            TAUManager.UnregisterObject("ImportSourceModel");
            // Setting Working, clearing the message and setting Finished resets the loading
            // display.
            LoadState = AsyncLoadState.Working;
            LoadMessage = String.Empty;
            LoadState = AsyncLoadState.Finished;

            if (_threadTSPReload != null)
            {
                if (_threadTSPReload.IsAlive)
                {
                    _threadTSPReload.Abort();
                }
                _threadTSPReload.Join();
            }
            TreeShellProvider.ForceCancelCreateCheckedList();

            base.Deactivate();

            LoadMessage = string.Empty;
            if (_device != null)
            {
                _device.DeviceChanged -= OnDeviceRefreshed;
                _device.Refreshed -= OnDeviceRefreshed;
            }
            TreeShellProvider.ForceCancelCreateCheckedList();
            SourceModel.ClearAll();
        }

        public override void Report(DeviceReportInformation deviceInfo)
        {
            // Traces the page as "My Computer - " followed by the import mode.
            string pageName = "My Computer - " + deviceInfo._ImportMode;
            UEIPAdapter.Trace(pageName, "Import");
        }

        /// <summary>
        /// Tries the remembered folder first and falls back to the default folder when that folder
        /// is missing or settings are unavailable.
        /// </summary>
        private void InitMemorizePath()
        {
            string memorizePath;
            string memorizeFirstLevelPath;
            string defaultPath;
            if (GetMemorizePath(out memorizePath, out memorizeFirstLevelPath, out defaultPath))
            {
                if (!GetFolder(memorizePath))
                {
                    GetFolder(defaultPath);
                }
            }
            else
            {
                GetFolder(defaultPath);
            }
        }
        #endregion

        #region folder navigation

        /// <summary>
        /// Walks from the drive root down one folder at a time, touching each level through
        /// FileSystemWakeExecutor, and returns true once the built path matches identifier. For
        /// "D:\Media\Clips" it touches "D:\Media\" and then "D:\Media\Clips\", which matches.
        /// Returns false for a missing folder or an empty segment before a match.
        /// </summary>
        public bool GetFolder(string identifier)
        {
            if (!Directory.Exists(identifier))
                return false;
            string[] parts = identifier.Split(Path.DirectorySeparatorChar);
            if (parts.Length != 0)
            {
                string rootFolder = parts[0] + Path.DirectorySeparatorChar;
                // A path that begins with a separator has an empty first part, so rootFolder is
                // just the separator and the path is rejected.
                if (rootFolder != Path.DirectorySeparatorChar.ToString())
                {
                    if (FileNameUtils.CompareDir(rootFolder, identifier))
                    {
                        FileSystemWakeExecutor(identifier);
                        return true;
                    }
                    string calculatedPath = rootFolder;
                    for (int i = 1; i < parts.Length; i++)
                    {
                        if (string.IsNullOrEmpty(parts[i]))
                            return false;
                        calculatedPath += parts[i] + Path.DirectorySeparatorChar;
                        FileSystemWakeExecutor(calculatedPath);
                        if (FileNameUtils.CompareDir(calculatedPath, identifier))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Lists the top-level subfolders of path and discards the result, so only the disk access
        /// matters. Drives that are not ready are skipped, and any exception is swallowed.
        /// </summary>
        private static void FileSystemWakeExecutor(string path)
        {
            string subitems = string.Empty;
            string perfixStr = path.Substring(0, 2).ToUpper();
            if (perfixStr == "A:\\" || perfixStr == "B:\\")
                return;
            // The drive is taken from the first character of the path.
            DriveInfo drive = new DriveInfo(perfixStr.Substring(0, 1));
            if (drive.IsReady)
            {
                try
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(path);
                    if (directoryInfo.Exists)
                    {
                        try
                        {
                            DirectoryInfo[] subDirs = directoryInfo.GetDirectories("*.*", SearchOption.TopDirectoryOnly);
                            foreach (var subdir in subDirs)
                            {
                                subitems += subdir.Name;
                            }
                        }
                        catch { }
                    }
                }
                catch { }
            }
            int subitemsLength = subitems.Length;
        }
        #endregion
    }
}
