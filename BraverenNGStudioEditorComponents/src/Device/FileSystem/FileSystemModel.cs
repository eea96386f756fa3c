/*
 * Exposes the local file system as an import source: it builds a folder tree provider, watches low
 * disk space and the checked items, and turns the checked records into an ordered import task.
 * Activate must run before GetImportTask. It rebuilds the list of portable-device models, creates
 * the tree provider, and starts a background thread that reloads the tree and restores the last
 * shown folder, then marshals completion back to the activating thread's dispatcher. Deactivate
 * stops that thread, cancels checked-list building and drops the device event handlers that
 * Activate attached. ModelActionEnabled is recomputed whenever checked items, disk space state or
 * the control panel's item action change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.FileSystem;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.Device.Wpd;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
using UEIPCS;
using Braveren.AppFramework.WPF;
using CyriRel;

namespace Braveren.NGStudio.EditorComponents.Import.Device.FileSystem
{
    /// <summary>
    /// The model class for File System.
    /// </summary>
    internal class FileSystemModel : DeviceModel, IFileSystemModel
    {
        /// <summary>
        /// The source model.
        /// </summary>
        private ImportSourceModel _sourceModel;
        /// <summary>
        /// The device.
        /// </summary>
        private FileSystemDevice _device;
        /// <summary>
        /// Date correction modify settings.
        /// </summary>
        private DateCorrectionSettings _dateCorrectionSettings;
        /// <summary>
        /// The state of disk space.
        /// </summary>
        private ILowDiskSpaceObserver _lowDiskSpaceObserver = null;
        /// <summary>
        /// FileSystemModel Initialize TreeShellProvider Reload Thread
        /// </summary>
        private Thread _threadTSPReload;
        /// <summary>
        /// _cmdFullScreenView
        /// </summary>
        private ModelCommand _cmdFullScreenView;
        #region Add Machine or Wpd

        /// <summary>
        /// wpdModelList
        /// </summary>
        private List<WpdModel> _wpdModelList = new List<WpdModel>();
        /// <summary>
        /// Selects the import path in GetImportTask: 0 builds plain file items, and any other value
        /// n builds portable-device items from wpdModelList[n - 1], so a nonzero value must stay
        /// within 1 to the list's count.
        /// </summary>
        public int _currentWpdSelectNumber = 0;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemModel"/> class.
        /// </summary>
        public FileSystemModel()
        {
            // Subscribing the same handler to all three media kinds means any of them flipping
            // state re-evaluates ModelActionEnabled.
            this._lowDiskSpaceObserver = PublicInterface.Get<ILowDiskSpaceObserver>();
            this._lowDiskSpaceObserver.AudioLowDiskSpaceChanged += this.OnLowDiskSpaceStateChanged;
            this._lowDiskSpaceObserver.PhotoLowDiskSpaceChanged += this.OnLowDiskSpaceStateChanged;
            this._lowDiskSpaceObserver.VideoLowDiskSpaceChanged += this.OnLowDiskSpaceStateChanged;

            // Assigned through the property setter, not the field, so the setter also hooks
            // SourceModelPropertyChanged; the nested-model registration on the next line then
            // reads the field the setter has already filled.
            this.SourceModel = new ImportSourceModel(this.GetImportFileObjectCallBack);
            this.AddNestedModel(this._sourceModel);

            this._dateCorrectionSettings = new DateCorrectionSettings();

            // Each command pairs an execute and a can-execute delegate; the full-screen command
            // only forwards to the source model's own command.
            this._cmdCancelCheckScan = new ModelCommand(this.ExecuteCancelCheckScan, this.CanExecuteCancelCheckScan);
            this._cmdFullScreenView = new ModelCommand(this.ExecuteFullScreenView, this.CanExecuteFullScreenView);
        }

        /// <summary>
        /// Its enabled state follows the source model's command, because SourceModelPropertyChanged
        /// re-raises CanExecuteChanged when the source model reports a change to CmdFullScreenView.
        /// </summary>
        public ICommand CmdFullScreenView
        {
            get { return this._cmdFullScreenView; }
        }

        /// <summary>
        /// Execute FullScreenView command.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        private void ExecuteFullScreenView(object param)
        {
            // Forwarded with a null parameter, whatever parameter this command received.
            this._sourceModel.CmdFullScreenView.Execute(null);
        }

        /// <summary>
        /// Determines whether this instance can execute FullScreenView.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        /// <returns>
        /// True if can.
        /// </returns>
        private bool CanExecuteFullScreenView(object param)
        {
            // Queried with a null parameter, to match how ExecuteFullScreenView invokes the same
            // inner command.
            return this._sourceModel.CmdFullScreenView.CanExecute(null);
        }

        /// <summary>
        /// Raised from OnDeviceRefreshed whenever the active FileSystemDevice reports DeviceChanged
        /// or Refreshed.
        /// </summary>
        public event EventHandler Refreshed;

        /// <summary>
        /// Raised when tree shell provider is loaded.
        /// </summary>
        public event EventHandler TreeShellProviderLoaded;

        #region Add Machine or Wpd

        /// <summary>
        /// wpdModelList list
        /// </summary>
        public List<WpdModel> wpdModelList
        {
            get
            {
                return _wpdModelList;
            }
            // Only a different list reference is stored; no change notification is raised.
            // Activate clears and refills the current list in place and passes the same reference
            // to the tree provider.
            set
            {
                if (_wpdModelList != value)
                {
                    _wpdModelList = value;
                }
            }
        }

        /// <summary>
        /// Represents the val.
        /// </summary>
        public int currentWpdSlectNumber
        {
            get
            {
                return _currentWpdSelectNumber;
            }
            // Writes the public field directly and raises no notification, so bound views do not
            // see changes to it.
            set
            {
                if (_currentWpdSelectNumber != value)
                {
                    _currentWpdSelectNumber = value;
                }
            }
        }
        #endregion
        /// <summary>
        /// Gets or sets the date correction modify settings.
        /// </summary>
        /// <value>
        /// The date correction modify settings.
        /// </value>
        public DateCorrectionSettings DateCorrectionSettings
        {
            get
            {
                return this._dateCorrectionSettings;
            }

            set
            {
                this._dateCorrectionSettings = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether Action is enabled or not.
        /// </summary>
        public override bool ModelActionEnabled
        {
            get
            {
                // Starts disabled, so with no source model or no checked items the result is
                // false.
                bool enabled = false;

                if (this.SourceModel != null && this.SourceModel.CheckedItems.Count > 0)
                {
                    enabled = true;
                    // Outside link mode, if any media kind the selection contains is low on disk
                    // space, the action is blocked. For example, 500 bytes of checked video while
                    // video space is low gives false, even if no audio or pictures are checked.
                    // With no observer it stays true.
                    if (this._lowDiskSpaceObserver != null && !this.IsLinkMode)
                    {
                        if (((this._lowDiskSpaceObserver.VideoLowDiskSpace && (this.SourceModel.CheckedItems.VideoSize > 0)) ||
                            (this._lowDiskSpaceObserver.AudioLowDiskSpace && (this.SourceModel.CheckedItems.AudioSize > 0)) ||
                            (this._lowDiskSpaceObserver.PhotoLowDiskSpace && (this.SourceModel.CheckedItems.PictureSize > 0))))
                        {
                            enabled = false;
                        }
                    }
                    else if (this.IsLinkMode)
                    {
                        enabled = true;
                    }
                }

                return enabled;
            }
        }

        /// <summary>
        /// Gets the source model.
        /// </summary>
        /// <value>
        /// The source model.
        /// </value>
        public ImportSourceModel SourceModel
        {
            get
            {
                return this._sourceModel;
            }

            private set
            {
                // Assigning the same instance does nothing. On a real change the old instance's
                // handler is detached before the new one is attached, so at most one source model
                // feeds SourceModelPropertyChanged.
                if (this._sourceModel != value)
                {
                    if (this._sourceModel != null)
                    {
                        this._sourceModel.PropertyChanged -= this.SourceModelPropertyChanged;
                    }

                    this._sourceModel = value;
                    this.OnPropertyChanged("SourceModel");

                    if (this._sourceModel != null)
                    {
                        this._sourceModel.PropertyChanged += this.SourceModelPropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Called when [source model property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void SourceModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Throws if PropertyName is null, since Equals is called on it directly.
            if (e.PropertyName.Equals("CmdFullScreenView"))
            {
                this._cmdFullScreenView.OnCanExecuteChanged();
            }
        }
        #region overidden methods

        /// <summary>
        /// Gets the model name.
        /// </summary>
        /// <value>
        /// The model name.
        /// </value>
        public override string Description
        {
            get
            {
                return "VolumeModel";
            }
        }

        /// <summary>
        /// Initializes the specified information.
        /// </summary>
        /// <param name="info">The information.</param>
        public override void Initialize(MVCInfo info)
        {
            // The base initialization runs first. The three subscriptions after it are undone in
            // the same set by Shutdown, so the two calls must stay paired.
            base.Initialize(info);

            this.SourceModel.CheckedItems.PropertyChanged += this.OnCheckedItemsCountChanged;
            // A second handler on the same event as SourceModelPropertyChanged; this one reacts to
            // CheckedItem, the other to CmdFullScreenView.
            this.SourceModel.PropertyChanged += this.OnSourceModelPropertyChanged;
            ImportControlPanelAdapter.Instance.PropertyChanged += this.OnControlPanelModelPropertyChanged;
        }

        /// <summary>
        /// Called when [control panel model property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnControlPanelModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change of item action can change what the UI binds to, so the bindings to
            // ModelActionEnabled are told to re-read it.
            if (e.PropertyName.Equals("ItemAction"))
            {
                this.OnPropertyChanged("ModelActionEnabled");
            }
        }
        #endregion
        /// <summary>
        /// Called when [checked items count changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnCheckedItemsCountChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change in the checked count matters here; size changes arrive through the
            // source model's CheckedItem notification instead.
            if (e.PropertyName == "Count")
            {
                this.OnPropertyChanged("ModelActionEnabled");
            }
        }

        /// <summary>
        /// Called when [low disk space state changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnLowDiskSpaceStateChanged(object sender, EventArgs e)
        {
            // Both the property change and the model-action event are raised, so bound views and
            // listeners on the event are both updated.
            this.OnPropertyChanged("ModelActionEnabled");
            this.FireModelActionStateChangedEvent();
        }

        #region subscribe events

        /// <summary>
        /// Called when [source model property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnSourceModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // SCORPIO - 7740, 21/03/2009 - Import Goes to Review importing bins
            // Import Control panel not updating correct size of the selected items
            if (e.PropertyName.Equals("CheckedItem"))
            {
                // Fire the event whenever CheckedItem Value updated.
                this.FireImportSizeChangedEvent();
                // The import size and action-state events are raised before the item action is
                // adjusted, so SetImportModeItemAction runs after listeners have been told of the
                // new selection.
                this.FireModelActionStateChangedEvent();

                // May switch the control panel to Move when the shown drive is removable and link
                // mode is on.
                this.SetImportModeItemAction();
            }
        }
        #endregion

        /// <summary>
        /// Gets the import file object call back.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>
        /// An <see cref="IImportObject"/>.
        /// </returns>
        public IImportObject GetImportFileObjectCallBack(string id)
        {
            // Any exception while building the record, for instance from resolving the asset type,
            // is swallowed, and null is returned for that id.
            IImportObject iImportObject = null;
            try
            {
                iImportObject = new ImportFileObject(new ImportFileRecord(id, FileExtHelper.Instance.GetFileAssetType(id)));
            }
            catch
            {
            }

            return iImportObject;
        }
        #region overidden methods

        /// <summary>
        /// Shutdown the model.
        /// </summary>
        /// <returns>
        /// True if shuts down.
        /// </returns>
        public override bool Shutdown()
        {
            // Detaches exactly the handlers Initialize attached. Handlers added by the SourceModel
            // setter and in Activate are not touched here.
            this.SourceModel.CheckedItems.PropertyChanged -= this.OnCheckedItemsCountChanged;
            this.SourceModel.PropertyChanged -= this.OnSourceModelPropertyChanged;
            ImportControlPanelAdapter.Instance.PropertyChanged -= this.OnControlPanelModelPropertyChanged;

            // The base result is ignored; this override always reports true.
            base.Shutdown();
            return true;
        }
        #endregion
        /// <summary>
        /// Get the MemorizePath from Setting by keyword.
        /// </summary>
        /// <param name="memorizePath">output memorize path.</param>
        /// <param name="memorizeFirstLevelPath">output memorize firstlevel path.</param>
        /// <param name="defaultPath">output default path.</param>
        /// <returns>
        /// Whether Get MemorizePath from setting.
        /// </returns>
        public bool GetMemorizePath(out string memorizePath, out string memorizeFirstLevelPath, out string defaultPath)
        {
            // Both memorized paths default to empty. Callers get true whenever the settings
            // service exists, even when nothing was stored, so an empty path can come back with
            // true.
            memorizePath = string.Empty;
            memorizeFirstLevelPath = string.Empty;
            defaultPath = @"C:\users\" + Environment.UserName;
            ISettings settings = Braveren.AppFramework.PublicInterface.Get<ISettings>();
            if (settings != null)
            {
                // Both values are read from the ImportBrowser section, with an empty string as the
                // default.
                memorizePath = settings.ReadSettingString("ImportBrowser", "LastDisplayedFolder", "");
                memorizeFirstLevelPath = settings.ReadSettingString("ImportBrowser", "LastFirstLevelDisplayedFolder", "");
                return true;
            }

            return false;
        }

        /// <summary>
        /// To Set ImportMode ItemAction.
        /// </summary>
        private void SetImportModeItemAction()
        {
            // Returns quietly until the tree provider has a shown folder with a first-level node,
            // for example before the background reload has finished.
            if (this.TreeShellProvider == null || this.TreeShellProvider.DisplayedFolder == null || this.TreeShellProvider.DisplayedFolder.FirstLevel == null)
            {
                return;
            }

            // The first-level identifier serves as the drive name for the drive type lookup.
            string driveName = this.TreeShellProvider.DisplayedFolder.FirstLevel.Identifier;

            DriveType driveType = this.GetDriveType(driveName);

            // A fixed drive that CheckDriveTools reports as USB is treated like a removable drive.
            if (driveType == DriveType.Fixed && CheckDriveTools.IsUSBDrive(driveName))
            {
                driveType = DriveType.Removable;
            }

            // Only a removable drive in link mode forces Move. In every other case the current
            // item action is left unchanged.
            if (driveType == DriveType.Removable && this.IsLinkMode)
            {
                ImportControlPanelAdapter.Instance.ItemAction = ItemActions.Move;
            }
        }

        /// <summary>
        /// Gets the task mode.
        /// </summary>
        /// <value>
        /// The task mode.
        /// </value>
        public override TaskMode TaskMode
        {
            get { return TaskMode.Import; }
        }

        /// <summary>
        /// Gets the import size.
        /// </summary>
        /// <param name="itemType">Type of the item.</param>
        /// <returns>
        /// The import size.
        /// </returns>
        public override long GetImportSize(AssetImportFileType itemType)
        {
            // Sizes come from the running totals on the checked items. Any other file type gives
            // 0.
            switch (itemType)
            {
                case AssetImportFileType.Audio:
                    return this.SourceModel.CheckedItems.AudioSize;
                case AssetImportFileType.PictureStill:
                    return this.SourceModel.CheckedItems.PictureSize;
                case AssetImportFileType.Video:
                    return this.SourceModel.CheckedItems.VideoSize;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Activates the specified directory.
        /// </summary>
        /// <param name="device">The device.</param>
        public override void Activate(MediaDevice device)
        {
            #region Add Machine or Wpd
            // The portable-device models are rebuilt from scratch on each activation: the list is
            // cleared and one WpdModel is activated per WpdDevice in DeviceManage.Devices, in that
            // order, so positions in the list follow the device enumeration order.
            if (DeviceManage != null)
            {
                _wpdModelList.Clear();
                foreach (MediaDevice device_ in DeviceManage.Devices)
                {
                    if (device_ is WpdDevice)
                    {
                        WpdModel wpdModel = new WpdModel();
                        _wpdModelList.Add(wpdModel);
                        _wpdModelList[_wpdModelList.Count - 1].Activate(device_);
                        // Blocks the calling thread 200 ms after each device activation, so
                        // activation time grows with the number of portable devices.
                        System.Threading.Thread.Sleep(200);
                    }
                }
            }
            #endregion
            ResDebug.wPrintf(0x3E6, DebugLog.TraceUser, "FileSystemModel.Activate");

            // Registered under a fixed key; Deactivate unregisters the same key.
            TAUManager.RegisterObject("ImportSourceModel", this._sourceModel);

            // The scanning state and message are set before any work, so the view shows progress
            // during the background reload.
            this.LoadState = AsyncLoadState.Working;
            string msg = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportSourceBrowser.ScanningForMedia");
            this.LoadMessage = msg;

            if (this.SourceModel != null)
            {
                this.SourceModel.ClearAll();
            }

            // A device of any other type leaves _device null; the tree provider is still built,
            // but no refresh events are wired and FileItem gets a null device.
            this._device = device as FileSystemDevice;
            if (this._device != null)
            {
                // These subscriptions are added on each call to Activate and only removed in
                // Deactivate, so each activation has to be followed by a deactivation before the
                // next one to avoid duplicate Refreshed events.
                this._device.DeviceChanged += this.OnDeviceRefreshed;
                this._device.Refreshed += this.OnDeviceRefreshed;
            }

            // The provider must exist before the WPD list is handed to it and before base.Activate
            // runs. The cast assumes InitTreeShellProvider built an FSTreeShellProvider, which it
            // does.
            this.InitTreeShellProvider();
            (this.TreeShellProvider as FSTreeShellProvider).wpdModelList = _wpdModelList;
            base.Activate(device);

            // Captured on the activating thread, so the background thread can post UI work back to
            // it.
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            ThreadStart waiter = () =>
            {
                // Runs the possibly slow tree reload off the activating thread.
                this.TreeShellProvider.Reload();

                dispatcher.Invoke(new ThreadStart(() =>
                {
                    this.LoadMessage = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportSourceBrowser.ScanningForMedia");
                }));

                // Runs on the background thread, so the directory probing in GetFolder does not
                // block the dispatcher.
                this.InitMemorizePath();

                // Render priority; LoadState is set to Finished and TreeShellProviderLoaded is
                // raised on the dispatcher thread, after the memorized folder has been probed.
                dispatcher.Invoke(DispatcherPriority.Render, new ThreadStart(() =>
                {
                    this.LoadState = AsyncLoadState.Finished;
                    if (this.TreeShellProviderLoaded != null)
                    {
                        this.TreeShellProviderLoaded.Invoke(this, EventArgs.Empty);
                    }
                }));
            };
            this._threadTSPReload = new Thread(waiter);
            // As a background thread it does not keep the process alive; Deactivate aborts and
            // joins it.
            this._threadTSPReload.IsBackground = true;
            this._threadTSPReload.Start();
        }

        /// <summary>
        /// Initializes the method for <see cref="ITreeShellProvider"/>.
        /// </summary>
        private void InitTreeShellProvider()
        {
            Dispatcher currentDispatcher = Dispatcher.CurrentDispatcher;

            // The system folder's path root gives the system drive, for example
            // C:\Windows\System32 gives C:\.
            System.IO.FileSystemInfo systemFolder = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.System));
            System.IO.FileSystemInfo systemDriveRootFolder = new DirectoryInfo(Path.GetPathRoot(systemFolder.FullName));

            this.TreeShellProvider = new FSTreeShellProvider(
                "FileSystem",
                this.SourceModel,
                false,
                null,
                null,
                ImportEnvironment.JohanssonUIMode ? null : new Func<DriveInfo, bool>(driveInfo =>
                {
                    return driveInfo.RootDirectory.FullName != systemDriveRootFolder.FullName;
                }),
                FileSystemUtil.GetRootSpecialFolders(),
                currentDispatcher);
            // Removing the handler before adding it keeps at most one copy attached to the
            // provider.
            this.TreeShellProvider.FolderItemsLoading -= this.TreeShellProvider_FolderItemsLoading;
            this.TreeShellProvider.FolderItemsLoading += this.TreeShellProvider_FolderItemsLoading;
        }

        /// <summary>
        /// Called when [folder items is loading].
        /// </summary>
        /// <param name="message">The message.</param>
        private void TreeShellProvider_FolderItemsLoading(string message)
        {
            // Lets the tree provider's progress text replace the scanning message while folder
            // items load.
            this.LoadMessage = message;
        }

        /// <summary>
        /// Called when [device refreshed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnDeviceRefreshed(object sender, EventArgs e)
        {
            // Re-raised with this model as the sender, not the device.
            if (this.Refreshed != null)
            {
                this.Refreshed.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the import task.
        /// </summary>
        /// <returns>
        /// The import task.
        /// </returns>
        public override ImportTask GetImportTask()
        {
            // Stays null when nothing is checked or no ImportModel is found at the root, so
            // callers must handle a null task as well as an empty one.
            ImportTask importTask = null;
            ImportModel importModel = this.FindRootModel() as ImportModel;
            if (this._sourceModel.CheckedItems.Count > 0 && importModel != null)
            {
                importTask = new ImportTask();

                ImportSettings fileSystemSetting = ImportControlPanelAdapter.Instance.CollectFileSystemSettings();
                ImportSettings commonSetting = ImportControlPanelAdapter.Instance.CollectImportSettings();

                // Outside the ImportEnvironment UI mode, duplication verification is always turned
                // on for file system imports.
                if (!importModel.JohanssonUIMode)
                {
                    fileSystemSetting.IgnoreDuplicationVerification = false;
                }

                fileSystemSetting.DateCorrectionSettings = this._dateCorrectionSettings;

                // For a Move with DeleteOriginal set to No, CheckDeleteOriginalItemState can
                // upgrade it to Yes. A Copy never changes DeleteOriginal here.
                if (fileSystemSetting.ItemAction == ItemActions.Move)
                {
                    if (fileSystemSetting.DeleteOriginal == DeleteOriginalType.No)
                    {
                        if (this.CheckDeleteOriginalItemState())
                        {
                            fileSystemSetting.DeleteOriginal = DeleteOriginalType.Yes;
                        }
                    }
                }

                List<ImportItem> imports = new List<ImportItem>();

                foreach (ImportRecord importRecord in this._sourceModel.CheckedItems)
                {
                    // In IgnoreDuplication mode, records flagged as duplicates are skipped.
                    // Records whose duplicate state is still unknown (null) are imported.
                    if (fileSystemSetting.IgnoreDuplication == IgnoreDuplicationMode.IgnoreDuplication)
                    {
                        // Only records known to be duplicates are skipped. Records where
                        // IsDuplicated is null or false are still imported. In other duplication
                        // modes nothing is skipped here.
                        if (importRecord.IsDuplicated != null)
                        {
                            if (importRecord.IsDuplicated.Value)
                            {
                                continue;
                            }
                        }
                    }

                    string oriFileName = importRecord.Id;

                    // The path may be rewritten in place before being used for a FileItem.
                    ImportCommands.GetCompatibleProjectPath(ref oriFileName);

                    // Records whose display group does not resolve to a folder are dropped from
                    // the task.
                    FolderItem folder = this.TreeShellProvider.GetFolder(importRecord.DisplayGroupName);

                    if (folder != null)
                    {
                        // Cleared before the folder's media items are walked below.
                        folder.IsMediaItemsLoaded = false;
                        bool folderHasFile = false;
                        foreach (ImportRecord item in folder.MediaItems)
                        {
                            // The record is kept only if its folder still lists an item with the
                            // same display name. The first match ends the scan.
                            if (item.DisplayName == importRecord.DisplayName)
                            {
                                folderHasFile = true;
                                break;
                            }
                        }

                        if (folderHasFile)
                        {
                            #region Add Machine or Wpd
                            // A nonzero selection picks portable-device item n-1. Checked records
                            // that are not WpdImportRecord are dropped in this branch, and these
                            // items get the common settings rather than the file system ones.
                            if (currentWpdSlectNumber != 0)
                            {
                                WpdImportRecord wpdImportRecord = importRecord as WpdImportRecord;
                                if (wpdImportRecord != null)
                                {
                                    WpdFileDeviceItem wpdFileDeviceItem = wpdImportRecord.FileDeviceItem;
                                    ImportItem fileItem = new WpdItem(this.wpdModelList[currentWpdSlectNumber - 1].Device, wpdFileDeviceItem, commonSetting);
                                    imports.Add(fileItem);
                                }
                            }
                            #endregion      
                            else
                            {
                                // File items carry the adjusted file system settings and the
                                // device captured in Activate.
                                FileItem fileItem = new FileItem(oriFileName, this._device, fileSystemSetting);

                                // Turned off on every file item this method creates.
                                fileItem.DuplicationContainerCheck = false;

                                imports.Add(fileItem);
                            }
                        }
                    }
                }

                // When every record was filtered out, an empty task is returned rather than null.
                if (imports.Count == 0)
                {
                    return importTask;
                }

                // Items are ordered oldest first by creation time, with file name as the
                // tie-breaker, before any animation grouping.
                imports.Sort(CompareImportObjectByCreateTime);

                if (ImportControlPanelAdapter.Instance.ImportAsAnimation == ImportAsAnimationMode.Yes)
                {
                    // When import as animation is on, the sorted list is replaced by the result of
                    // GetItemsAsAnimationImport before it is queued.
                    imports = ImportTask.GetItemsAsAnimationImport(imports);
                }

                foreach (ImportItem item in imports)
                {
                    // Items are queued in the final sorted or regrouped order.
                    importTask.Enqueue(item);
                }
            }

            return importTask;
        }

        /// <summary>
        /// Compares the import object by create time.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns>
        /// int.
        /// </returns>
        internal static int CompareImportObjectByCreateTime(ImportItem x, ImportItem y)
        {
            DateTime x1 = x.CreationTime;
             DateTime y1 = y.CreationTime;
            // Creation time decides first. For example, 10:00 comes before 10:05 whatever the file
            // names are.
            int result = x1.CompareTo(y1);
           
            // On equal times the file names decide with string.CompareTo, so "a.jpg" sorts before
            // "b.jpg". If either name is null or empty, the two items compare as equal.
            if (result == 0)
            {
                if (!(string.IsNullOrEmpty(x.FileName) || string.IsNullOrEmpty(y.FileName)))
                {
                    return x.FileName.CompareTo(y.FileName);
                }
                else
                    return result;
            }

            return result;
        }

        #region Overridden methods

        /// <summary>
        /// Deactivates this instance.
        /// </summary>
        public override void Deactivate()
        {
            TAUManager.UnregisterObject("ImportSourceModel");
            // LoadState moves from Working to Finished with an empty message, so any view showing
            // the scanning state is cleared.
            this.LoadState = AsyncLoadState.Working;
            this.LoadMessage = string.Empty;
            this.LoadState = AsyncLoadState.Finished;

            if (this._threadTSPReload != null)
            {
                // A live reload thread is aborted, and Join then blocks until it has ended, so
                // none of its dispatcher callbacks run after deactivation has passed this point.
                if (this._threadTSPReload.IsAlive)
                {
                    this._threadTSPReload.Abort();
                }

                this._threadTSPReload.Join();
            }

            if (this.TreeShellProvider != null)
            {
                // Checked-list building is cancelled both before and after base.Deactivate.
                this.TreeShellProvider.ForceCancelCreateCheckedList();
            }

            base.Deactivate();
            this.LoadMessage = string.Empty;

            if (this._device != null)
            {
                // Undoes the subscriptions made in Activate for the same device instance.
                this._device.DeviceChanged -= this.OnDeviceRefreshed;
                this._device.Refreshed -= this.OnDeviceRefreshed;
            }

            if (this.TreeShellProvider != null)
            {
                this.TreeShellProvider.ForceCancelCreateCheckedList();
            }

            // Leaves no checked items behind, so a later GetImportTask without a new activation
            // returns null.
            this.SourceModel.ClearAll();
        }
        #endregion

        /// <summary>
        /// virtual interface splunk usage report,derived class uses.
        /// </summary>
        /// <param name="deviceInfo">struct containing details of device immport</param>
        public override void Report(DeviceReportInformation deviceInfo)
        {
            // Only the import mode from the device information appears in the trace message; the
            // other fields are not used.
            UEIPAdapter.Trace("My Computer - " + deviceInfo._ImportMode, "Import");
        }

        /// <summary>
        /// Initializes the memorize path.
        /// </summary>
        private void InitMemorizePath()
        {
            string memorizePath = string.Empty;
            string memorizeFirstLevelPath = string.Empty;
            string defaultPath = string.Empty;

            // An empty memorized path fails Directory.Exists in GetFolder, so the default path is
            // tried. For example, with no stored setting GetMemorizePath still returns true,
            // GetFolder("") returns false, and the user folder is probed instead.
            if (this.GetMemorizePath(out memorizePath, out memorizeFirstLevelPath, out defaultPath))
            {
                if (!this.GetFolder(memorizePath))
                {
                    this.GetFolder(defaultPath);
                }
            }
            else
            {
                this.GetFolder(defaultPath);
            }
        }

        /// <summary>
        /// Get folder by identifier and select it.
        /// </summary>
        /// <param name="identifier">Identifier string, like path.</param>
        public bool GetFolder(string identifier)
        {
            // Only existing directories go on; anything else returns false without touching the
            // drive.
            if (!Directory.Exists(identifier))
            {
                return false;
            }

            // Splits on the platform separator. For example, D:\Photos\2020 gives "D:", "Photos"
            // and "2020".
            string[] identifierParts = identifier.Split(new char[] { Path.DirectorySeparatorChar });
            if (identifierParts.Length == 0)
            {
                return false;
            }

            string driveChar = identifierParts[0] + Path.DirectorySeparatorChar;
            // A path that starts with a separator, such as a UNC path, has an empty first part,
            // gives a drive of just the separator and is refused.
            if (driveChar == Path.DirectorySeparatorChar.ToString())
            {
                return false;
            }

            // If the identifier is the drive root itself, only the root is probed.
            if (FileNameUtils.CompareDir(driveChar, identifier))
            {
                FileSystemWakeExecutor(identifier);
                return true;
            }

            string dir = driveChar;
            // Builds the path one level at a time and probes each level. For D:\Photos\2020 it
            // probes D:\Photos\, then D:\Photos\2020\, and stops when FileNameUtils.CompareDir
            // reports a match with the identifier.
            for (int i = 1; i < identifierParts.Length; i++)
            {
                // An empty part, from a doubled separator or a trailing one not matched earlier,
                // ends the walk with false.
                if (String.IsNullOrEmpty(identifierParts[i]))
                {
                    return false;
                }

                dir = dir + identifierParts[i] + Path.DirectorySeparatorChar;
                FileSystemWakeExecutor(dir);

                if (FileNameUtils.CompareDir(dir, identifier))
                {
                    return true;
                }
            }

            // Reached only when no built prefix matched the identifier.
            return false;
        }

        /// <summary>
        /// Force exceptions to wake up broken FileSystem driver.
        /// </summary>
        /// <param name="path">Directory path.</param>
        private static void FileSystemWakeExecutor(string path)
        {
            string dirContent = "";
            // The first two characters are taken as the drive, for example "D:".
            string driveChar = path.Substring(0, 2).ToUpper();

            // A: and B: are skipped, so no enumeration is tried on them.
            if (driveChar == "A:" || driveChar == "B:")
            {
                return;
            }

            DriveInfo driveInfo = new DriveInfo(driveChar.Substring(0, 1));
            // Drives that are not ready are not enumerated.
            if (driveInfo.IsReady)
            {
                try
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(path);
                    if (dirInfo.Exists)
                    {
                        try
                        {
                            // Enumerating the top-level subdirectories touches the drive. Names
                            // are concatenated only so the listing is consumed, and exceptions at
                            // either level are swallowed so a failed probe never reaches the
                            // caller.
                            DirectoryInfo[] dirInfos = dirInfo.GetDirectories("*.*", SearchOption.TopDirectoryOnly);
                            foreach (DirectoryInfo info in dirInfos)
                            {
                                dirContent += info.Name;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
            }

            int dirContentLength = dirContent.Length;
        }
    }
}
