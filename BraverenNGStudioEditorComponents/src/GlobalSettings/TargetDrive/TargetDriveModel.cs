/*
 * Watches the drives behind the import target folders (video, audio, image, project and
 * stop-motion project) and exposes their used percentage, free and used gigabytes, the share that
 * pending imports would take, low-disk flags and an estimated recording time for the current
 * capture device. It also offers stop-motion commands to save and to open a project file.
 * Initialize wires the device changer, the control panel adapter and the timer. After
 * StartDriveWatch the timer calls CalculateProgress every two seconds, while device, import-size
 * and target-path events call CalculateImportSpace and CalculateVideoSpace. Every recalculation
 * ends in CalculateLowDiskSpace, whose flag setters raise events through the dispatcher captured
 * at construction.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Import;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.Device;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.Api.Import.ImportManagement;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{
    /// <summary>
    /// View model behind the target drive settings, and the object published as the low disk space
    /// observer for the rest of the import module.
    /// </summary>
    public class TargetDriveModel : Braveren.AppFramework.WPF.Model, IPublicInterface, ITargetDriveModel, ILowDiskSpaceObserver
    {
        #region Private Fields

        /// <summary>
        /// Bytes per gigabyte, 1073741824. For example, 5368709120 bytes divided by this gives 5.0.
        /// </summary>
        private const Double CONVERT_BYTE_TO_GIGABYTE_DIVISOR = 1024.0 * 1024.0 * 1024.0;

        /// <summary>
        /// Serializes CalculateProgress, which can run both on the timer's pool thread and from
        /// outside callers of the public method.
        /// </summary>
        private object _lock = new object();

        private ModelCommand _stopMotionSaveCommand;
        private ModelCommand _openCommand;

        /// <summary>
        /// Root import model found in Initialize; the device end-change handler reads the new
        /// current device model from it, so it must be set before any device change arrives.
        /// </summary>
        private ImportModel _rootModel;
        /// <summary>
        /// Device model whose ImportSizeChanged and DataRateChanged events this model is currently
        /// subscribed to; it is replaced only in OnCurrentDeviceEndChange.
        /// </summary>
        private IDeviceModel _currentDeviceModel;

        /// <summary>
        /// Backing field for EmptyDataRate, which is true when the current device reports a data
        /// rate of zero and no recording time can be computed.
        /// </summary>
        private bool _emptyDataRate;

        /// <summary>
        /// Directory of the last stop-motion project opened, loaded from and written back to the
        /// settings store so the open dialog starts there again.
        /// </summary>
        private string _strOpenFilePath = string.Empty;

        private ICurrentDeviceChanger _deviceChanger;
        /// <summary>
        /// Drive polling timer with a two-second interval; it does not run until StartDriveWatch is
        /// called.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// Dispatcher of the constructing thread, used to raise the low disk space events on that
        /// thread even when the flags change on the timer thread.
        /// </summary>
        private Dispatcher _dispatcher;

        private ISettings settings = PublicInterface.Get<ISettings>();

        private bool _isStopMotionEnable;

        private Int32 _videoProgressValue;
        private Int32 _audioProgressValue;
        private Int32 _photoProgressValue;
        private Int32 _projectProgressValue;
        private Int32 _stopMotionProjectProgressValue;
        private Int32 _videoImportProgressValue;
        private Int32 _audioImportProgressValue;
        private Int32 _photoImportProgressValue;
        private Int32 _projectImportProgressValue;
        private Int32 _stopMotionProjectImportProgressValue;

        /// <summary>
        /// Pending import sizes in gigabytes, kept only as inputs to CalculateLowDiskSpace and not
        /// exposed as properties.
        /// </summary>
        private Double _videoImportGbSize;
        private Double _audioImportGbSize;
        private Double _photoImportGbSize;
        private Double _projectImportGbSize;

        private Double _videoFreeSpaceGb;
        private Double _audioFreeSpaceGb;
        private Double _photoFreeSpaceGb;
        private Double _projectFreeSpaceGb;
        private Double _stopMotionProjectFreeSpaceGb;

        private Double _videoUsedSpaceGb;
        private Double _audioUsedSpaceGb;
        private Double _photoUsedSpaceGb;
        private Double _projectUsedSpaceGb;
        private Double _stopMotionProjectUsedSpaceGb;

        private bool _videoLowDiskSpace;
        private bool _audioLowDiskSpace;
        private bool _photoLowDiskSpace;
        private bool _projectLowDiskSpace;
        private bool _stopMotionProjectLowDiskSpace;

        /// <summary>
        /// Backing fields of the recording time estimate: free space on the video target rounded to
        /// one decimal, plus the estimated hours and remaining minutes.
        /// </summary>
        private Double _videoDiskSpace;
        private Int32 _videoHour;
        private Int32 _videoMinute;

        #endregion

        #region Public Properties

        public ICommand StopMotionSaveCommand => _stopMotionSaveCommand;

        public ICommand OpenCommand => _openCommand;
        
        /// <summary>
        /// Device model that the current subscriptions and calculations use; null until the first
        /// device change completes.
        /// </summary>
        public IDeviceModel CurrentDeviceModel => _currentDeviceModel;

        public Boolean EmptyDataRate
        {
            get
            {
                return _emptyDataRate;
            }

            set
            {
                if (_emptyDataRate != value)
                {
                    _emptyDataRate = value;
                    OnPropertyChanged("EmptyDataRate");
                }
            }
        }

        public Boolean IsStopMotionEnable
        {
            get => _isStopMotionEnable;
            set
            {
                if (_isStopMotionEnable != value)
                {
                    _isStopMotionEnable = value;
                    OnPropertyChanged();
                }
            }
        }

        public int VideoMinute
        {
            get => _videoMinute;
            set
            {
                if (_videoMinute != value)
                {
                    _videoMinute = value;
                    OnPropertyChanged();
                }
            }
        }

        public int VideoHour
        {
            get => _videoHour;
            set
            {
                if (_videoHour != value)
                {
                    _videoHour = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Free space of the video target rounded to one decimal gigabyte, set only by
        /// CalculateVideoSpace; VideoFreeSpaceGb holds the same quantity unrounded and is updated
        /// by the timer.
        /// </summary>
        public Double VideoDiskSpace
        {
            get => _videoDiskSpace;
            private set
            {
                if (_videoDiskSpace != value)
                {
                    _videoDiskSpace = value;
                    OnPropertyChanged();
                }
            }
        }

        public Double VideoFreeSpaceGb
        {
            get => _videoFreeSpaceGb;
            private set
            {
                if (_videoFreeSpaceGb != value)
                {
                    _videoFreeSpaceGb = value;
                    OnPropertyChanged();
                }
            }
        }

        public Double VideoUsedSpaceGb
        {
            get => _videoUsedSpaceGb;
            private set
            {
                if (_videoUsedSpaceGb != value)
                {
                    _videoUsedSpaceGb = value;
                    OnPropertyChanged();
                }
            }
        }

        public Double AudioFreeSpaceGb
        {
            get => _audioFreeSpaceGb;
            private set
            {
                if (_audioFreeSpaceGb != value)
                {
                    _audioFreeSpaceGb = value;
                    OnPropertyChanged();
                }
            }
        }

        public Double AudioUsedSpaceGb
        {
            get => _audioUsedSpaceGb;
            private set
            {
                if (_audioUsedSpaceGb != value)
                {
                    _audioUsedSpaceGb = value;
                    OnPropertyChanged();
                }
            }
        }

        public Double PhotoFreeSpaceGb
        {
            get => _photoFreeSpaceGb;
            private set
            {
                if (_photoFreeSpaceGb != value)
                {
                    _photoFreeSpaceGb = value;
                    OnPropertyChanged();
                }
            }
        }

        public Double PhotoUsedSpaceGb
        {
            get => _photoUsedSpaceGb;
            private set
            {
                if (_photoUsedSpaceGb != value)
                {
                    _photoUsedSpaceGb = value;
                    OnPropertyChanged();
                }
            }
        }

        public Double ProjectFreeSpaceGb
        {
            get => _projectFreeSpaceGb;
            private set
            {
                if (_projectFreeSpaceGb != value)
                {
                    _projectFreeSpaceGb = value;
                    OnPropertyChanged();
                }
            }
        }

        public Double ProjectUsedSpaceGb
        {
            get => _projectUsedSpaceGb;
            private set
            {
                if (_projectUsedSpaceGb != value)
                {
                    _projectUsedSpaceGb = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Percentage of the video target drive already in use, from 0 to 100; the other
        /// ProgressValue properties work the same for their own targets.
        /// </summary>
        public Int32 VideoProgressValue
        {
            get => _videoProgressValue;

            set
            {
                if (_videoProgressValue != value)
                {
                    _videoProgressValue = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Share of the video target drive's total size that the pending video import would take,
        /// in percent; the other ImportProgressValue properties work the same.
        /// </summary>
        public Int32 VideoImportProgressValue
        {
            get => _videoImportProgressValue;

            set
            {
                if (_videoImportProgressValue != value)
                {
                    _videoImportProgressValue = value;
                    OnPropertyChanged();
                }
            }
        }

        public Int32 AudioProgressValue
        {
            get => _audioProgressValue;

            set
            {
                if (_audioProgressValue != value)
                {
                    _audioProgressValue = value;
                    OnPropertyChanged();
                }
            }
        }

        public Int32 AudioImportProgressValue
        {
            get => _audioImportProgressValue;

            set
            {
                if (_audioImportProgressValue != value)
                {
                    _audioImportProgressValue = value;
                    OnPropertyChanged();
                }
            }
        }

        public Int32 PhotoProgressValue
        {
            get => _photoProgressValue;

            set
            {
                if (_photoProgressValue != value)
                {
                    _photoProgressValue = value;
                    OnPropertyChanged();
                }
            }
        }

        public Int32 PhotoImportProgressValue
        {
            get => _photoImportProgressValue;

            set
            {
                if (_photoImportProgressValue != value)
                {
                    _photoImportProgressValue = value;
                    OnPropertyChanged();
                }
            }
        }

        public Int32 ProjectProgressValue
        {
            get => _projectProgressValue;

            set
            {
                if (_projectProgressValue != value)
                {
                    _projectProgressValue = value;
                    OnPropertyChanged();
                }
            }
        }

        public Int32 StopMotionProjectProgressValue
        {
            get => _stopMotionProjectProgressValue;

            set
            {
                if (_stopMotionProjectProgressValue != value)
                {
                    _stopMotionProjectProgressValue = value;
                    OnPropertyChanged();
                }
            }
        }

        public Double StopMotionProjectFreeSpaceGb
        {
            get => _stopMotionProjectFreeSpaceGb;
            private set
            {
                if (_stopMotionProjectFreeSpaceGb != value)
                {
                    _stopMotionProjectFreeSpaceGb = value;
                    OnPropertyChanged();
                }
            }
        }

        public Double StopMotionProjectUsedSpaceGb
        {
            get => _stopMotionProjectUsedSpaceGb;
            private set
            {
                if (_stopMotionProjectUsedSpaceGb != value)
                {
                    _stopMotionProjectUsedSpaceGb = value;
                    OnPropertyChanged();
                }
            }
        }

        public Int32 ProjectImportProgressValue
        {
            get => _projectImportProgressValue;

            set
            {
                if (_projectImportProgressValue != value)
                {
                    _projectImportProgressValue = value;
                    OnPropertyChanged();
                }
            }
        }

        public Int32 StopMotionProjectImportProgressValue
        {
            get => _stopMotionProjectImportProgressValue;

            set
            {
                if (_stopMotionProjectImportProgressValue != value)
                {
                    _stopMotionProjectImportProgressValue = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Read live from the device changer on every access, so it can differ from
        /// CurrentDeviceModel while a device change is in progress.
        /// </summary>
        public MediaDevice Device
        {
            get { return _deviceChanger.CurrentDevice; }
        }

        /// <summary>
        /// Passes through to the stop-motion model. Reads give false and writes are ignored when
        /// the current device model is not a StopMotionModel.
        /// </summary>
        public bool IsSmoothMode
        {
            get
            {
                var model = CurrentDeviceModel as StopMotionModel;
                if (model == null)
                {
                    return false;
                }

                return model.IsSmoothMode;
            }
            set
            {
                var model = CurrentDeviceModel as StopMotionModel;
                if (model == null)
                {
                    return;
                }

                model.IsSmoothMode = value;

                // SmoothMotionProperty is announced too because its getter copies the smooth mode
                // flag into the property's Enabled state.
                OnPropertyChanged(nameof(IsSmoothMode));
                OnPropertyChanged(nameof(SmoothMotionProperty));
            }
        }

        /// <summary>
        /// Returns the stop-motion model's smooth motion value, or null for any other device model.
        /// Each read sets its Enabled state from IsSmoothMode, so the binding refreshes when
        /// IsSmoothMode changes.
        /// </summary>
        public Braveren.AppFramework.ValuePropertyDouble SmoothMotionProperty
        {
            get
            {
                var model = CurrentDeviceModel as StopMotionModel;
                if (model == null)
                {
                    return null;
                }

                model.SmoothMotionProperty.Enabled = model.IsSmoothMode;
                return model.SmoothMotionProperty;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Must run on a thread that owns a WPF dispatcher, because Dispatcher.FromThread returns
        /// null otherwise and the low disk space setters use the captured dispatcher. Event
        /// subscriptions are left to Initialize.
        /// </summary>
        public TargetDriveModel()
        {
            if (settings != null)
            {
                // Restores the last stop-motion open directory; without a settings service the
                // path stays empty and GetOpenProjectPath falls back to the control panel folder.
                _strOpenFilePath = settings.ReadSettingString("Import", "OpenProjectPath", string.Empty);
            }

            _deviceChanger = PublicInterface.Get<ICurrentDeviceChanger>();

            _dispatcher = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);

            _timer = new System.Timers.Timer();
            _timer.Interval = 2000;

            // Registers this instance so other components can obtain it as the low disk space
            // observer and subscribe to its events.
            PublicInterface.Publish<ILowDiskSpaceObserver>(this);

            _stopMotionSaveCommand = new ModelCommand(StopMotionSaveCommandExecute);
            _openCommand = new ModelCommand(ExecuteOpenProject);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Chooses the open dialog's start folder. The directory remembered from the last open
        /// wins. Otherwise the stop-motion project folder from the control panel is used, extended
        /// by the configured subfolder rule. An empty string comes back when no control panel is
        /// available.
        /// </summary>
        private string GetOpenProjectPath()
        {
            if (_strOpenFilePath != null && _strOpenFilePath != string.Empty)
            {
                return _strOpenFilePath.ToString();
            }

            var controlPanel = PublicInterface.Get<IImporterControlPanelModel>();
            if (controlPanel == null)
            {
                return string.Empty;
            }

            string strPath = controlPanel.StopMotionProjectFolder;
            switch (controlPanel.StopMotionProjectSubFolderType)
            {
                case SubfolderType.Custom:
                    strPath = System.IO.Path.Combine(strPath, controlPanel.StopMotionProjectSubFolderPath);
                    break;
                // BraverenConsumer shares the daily rule: a folder named from today's date as a
                // four-digit year, two-digit month and two-digit day, separated by hyphens.
                case SubfolderType.BraverenConsumer:
                case SubfolderType.DateDaily:
                    {
                        DateTime time = DateTime.Today;
                        string strDateFolder = string.Format("{0:d4}-{1:d2}-{2:d2}", time.Year, time.Month, time.Day);
                        strPath = System.IO.Path.Combine(strPath, strDateFolder);
                    }

                    break;
                case SubfolderType.DateMonthly:
                    {
                        DateTime time = DateTime.Today;
                        // Arguments are passed as month then year, but the format places index 1
                        // (year) first, giving a four-digit year, a hyphen and a two-digit month.
                        string strDateFolder = string.Format("{1:d4}-{0:d2}", time.Month, time.Year);
                        strPath = System.IO.Path.Combine(strPath, strDateFolder);
                    }

                    break;
                case SubfolderType.Project:
                    // strPath stay unmodified in this case
                    break;
            }

            return strPath;
        }

        /// <summary>
        /// Forwards the save request to the stop-motion model; does nothing when another kind of
        /// device model is current.
        /// </summary>
        private void StopMotionSaveCommandExecute(object parameter)
        {
            var model = CurrentDeviceModel as StopMotionModel;
            if (model == null)
            {
                return;
            }

            model.OnSaveClick();
        }

        /// <summary>
        /// Shows a file dialog limited to .axps stop-motion projects, with a localized label. When
        /// the user confirms, the chosen file's directory is remembered and saved to settings, and
        /// the file is handed to the stop-motion model to open. Does nothing for non-stop-motion
        /// devices.
        /// </summary>
        private void ExecuteOpenProject(object param)
        {
            var model = CurrentDeviceModel as StopMotionModel;
            if (model == null)
            {
                return;
            }

            OpenFileDialog openFileDialog = new OpenFileDialog();
            StringBuilder sb = new StringBuilder(1024);
            sb.Append(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportItemAssetType/StopMotion"));
            sb.Append(" (*.axps)|*.axps");
            openFileDialog.Filter = sb.ToString();
            openFileDialog.FilterIndex = 0;
            openFileDialog.InitialDirectory = GetOpenProjectPath();
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Only the directory is kept, so the next dialog opens in the same folder instead
                // of preselecting the file.
                _strOpenFilePath = Path.GetDirectoryName(openFileDialog.FileName);
                if (settings != null)
                {
                    settings.WriteSettingString("Import", "OpenProjectPath", _strOpenFilePath);
                }

                model.OpenProject(openFileDialog.FileName, false);
            }
        }

        /// <summary>
        /// Reacts to control panel changes by property name. Target path changes recompute the
        /// import shares and the recording estimate at once. Used and free space for the new paths
        /// wait for the next CalculateProgress.
        /// </summary>
        private void OnControlPanelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, "target_video_path") ||
                string.Equals(e.PropertyName, "target_audio_path") ||
                string.Equals(e.PropertyName, "target_project_path") ||
                string.Equals(e.PropertyName, "target_image_path"))
            {
                CalculateImportSpace();
                CalculateVideoSpace();
            }
            else if (string.Equals(e.PropertyName, "stopMotion_ImportMode"))
            {
                // A stop-motion import mode change is passed on only as StateChanged, so listeners
                // reread whatever state they need.
                RaiseStateChanged();
            }
        }

        /// <summary>
        /// Starts the two-second polling; Initialize must have attached the Elapsed handler first,
        /// or the ticks do nothing.
        /// </summary>
        public void StartDriveWatch()
        {
            _timer.Start();
        }

        public void StopDriveWatch()
        {
            _timer.Stop();
        }

        /// <summary>
        /// Timer callback on a thread pool thread. Turning the timer off during the work keeps a
        /// slow drive query from overlapping the next tick. The empty catch and the finally block
        /// mean any exception from the drive queries is dropped and polling always resumes.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            _timer.Enabled = false;
            try
            {
                CalculateProgress();
            }
            catch
            {

            }
            finally
            {
                _timer.Enabled = true;
            }
        }

        /// <summary>
        /// Estimates how much video the free space on the video target can hold at the current
        /// device's data rate. Results go to VideoDiskSpace, VideoHour, VideoMinute and
        /// EmptyDataRate. Nothing changes when no device model is set, the path is empty or the
        /// drive is not ready.
        /// </summary>
        private void CalculateVideoSpace()
        {
            // The recording time estimate is only computed for these capture device types. For
            // others the video time values keep their last state.
            if (this.Device != null &&
               (this.Device.Type == DeviceType.SDigital ||
                this.Device.Type == DeviceType.Controllable ||
                this.Device.Type == DeviceType.Webcam ||
                this.Device.Type == DeviceType.PinnacleCaptureArray ||
                this.Device.Type == DeviceType.MCLiveCapture))
            {
                var strTargetDrivePath = ImportControlPanelAdapter.Instance.TargetVideoPath;
                if (this._currentDeviceModel != null &&
                    !string.IsNullOrEmpty(strTargetDrivePath))
                {
                    var driveInfo = new DriveInfo(strTargetDrivePath);
                    if (null != driveInfo && driveInfo.IsReady)
                    {
                        var nTotalFreeSpace = driveInfo.TotalFreeSpace;
                        // The first division by 1024 is on the integer byte count, and the rest is
                        // floating point, rounded to one decimal for display.
                        var nTotalFreeSpaceInGB = Math.Round(nTotalFreeSpace / 1024 / 1024.0 / 1024.0, 1);

                        VideoDiskSpace = nTotalFreeSpaceInGB;

                        var nRecordingDataRate = this._currentDeviceModel.GetDataRate();
                        // A zero data rate would divide by zero below, so the estimate is cleared
                        // to 0:00 and EmptyDataRate tells the view that no estimate exists.
                        if (0 == nRecordingDataRate)
                        {
                            VideoHour = 0;
                            VideoMinute = 0;
                            EmptyDataRate = true;
                            return;
                        }

                        // Free bytes divided by the data rate is taken as seconds and truncated,
                        // then turned into whole minutes. For example, 3600000000 bytes at 500000
                        // gives 7200 seconds, 120 minutes, so 2 hours and 0 minutes.
                        var totalMinutes = (int)(nTotalFreeSpace / nRecordingDataRate) / 60;
                        var nHours = totalMinutes / 60;
                        var nMinutes = totalMinutes - nHours * 60;

                        VideoHour = nHours;
                        VideoMinute = nMinutes;

                        EmptyDataRate = false;
                    }
                }
            }
        }

        /// <summary>
        /// Asks the current device model how many bytes each asset type would import, converts each
        /// into a percentage of its target drive and into gigabytes, then refreshes the low disk
        /// flags. With no device model, all values keep their last state.
        /// </summary>
        private void CalculateImportSpace()
        {
            if (this._currentDeviceModel != null)
            {
                var nVideoImportSize = this._currentDeviceModel.GetImportSize(AssetImportFileType.Video);
                var nAudioImportSize = this._currentDeviceModel.GetImportSize(AssetImportFileType.Audio);
                var nPhotoImportSize = this._currentDeviceModel.GetImportSize(AssetImportFileType.PictureStill);
                var nProjectImportSize = this._currentDeviceModel.GetImportSize(AssetImportFileType.NonMedia);

                VideoImportProgressValue = this.CalculateImportProgressValue(nVideoImportSize, ImportControlPanelAdapter.Instance.TargetVideoPath);
                AudioImportProgressValue = this.CalculateImportProgressValue(nAudioImportSize, ImportControlPanelAdapter.Instance.TargetAudioPath);
                PhotoImportProgressValue = this.CalculateImportProgressValue(nPhotoImportSize, ImportControlPanelAdapter.Instance.TargetImagePath);
                ProjectImportProgressValue = this.CalculateImportProgressValue(nProjectImportSize, ImportControlPanelAdapter.Instance.TargetProjectPath);
                // Stop-motion projects have no separate import size, so the project import size is
                // measured against the stop-motion target drive.
                StopMotionProjectImportProgressValue = this.CalculateImportProgressValue(nProjectImportSize, ImportControlPanelAdapter.Instance.StopMotionTargetProjectPath);

                _videoImportGbSize = Convert.ToDouble(nVideoImportSize) / CONVERT_BYTE_TO_GIGABYTE_DIVISOR;
                _audioImportGbSize = Convert.ToDouble(nAudioImportSize) / CONVERT_BYTE_TO_GIGABYTE_DIVISOR;
                _photoImportGbSize = Convert.ToDouble(nPhotoImportSize) / CONVERT_BYTE_TO_GIGABYTE_DIVISOR;
                _projectImportGbSize = Convert.ToDouble(nProjectImportSize) / CONVERT_BYTE_TO_GIGABYTE_DIVISOR;

                this.CalculateLowDiskSpace();
            }
        }

        /// <summary>
        /// Gives the import size as a rounded percentage of the drive's total size, not of its free
        /// space. For example, 1 GiB on a 500 GiB drive is 0.2 percent, which rounds to 0. Returns
        /// 0 when the path is empty or the drive is not ready.
        /// </summary>
        private Int32 CalculateImportProgressValue(Int64 importByteCount, String path)
        {
            Int32 progress = 0;
            if (!String.IsNullOrEmpty(path))
            {
                DriveInfo drive = new DriveInfo(path);
                if (null != drive && drive.IsReady)
                {
                    Int64 totalSpace = drive.TotalSize;
                    progress = Convert.ToInt32(Convert.ToDouble(importByteCount) / Convert.ToDouble(totalSpace) * 100);

                    // A non-empty import that rounds to 0 percent is shown as 2 percent, so a
                    // small pending import still appears on the bar and still counts toward the
                    // low disk check.
                    if (progress == 0 && importByteCount > 0)
                    {
                        progress = 2;
                    }
                }
            }
            return progress;
        }

        /// <summary>
        /// Polls all five target drives under the lock, pushes each drive's used percentage and
        /// free and used gigabytes to the bound properties, and then refreshes the recording
        /// estimate and the low disk flags. Called by the timer and also public for direct
        /// refreshes.
        /// </summary>
        public void CalculateProgress()
        {
            lock (_lock)
            {
                // The out variables are reused for each target, which is safe because
                // CalculateProgress resets both before reading the next drive.
                Double dFreeSpaceGB = 0;
                Double dUsedSpaceGB = 0;
                VideoProgressValue = CalculateProgress(ImportControlPanelAdapter.Instance.TargetVideoPath, out dFreeSpaceGB, out dUsedSpaceGB);
                VideoFreeSpaceGb = dFreeSpaceGB;
                VideoUsedSpaceGb = dUsedSpaceGB;

                AudioProgressValue = CalculateProgress(ImportControlPanelAdapter.Instance.TargetAudioPath, out dFreeSpaceGB, out dUsedSpaceGB);
                AudioFreeSpaceGb = dFreeSpaceGB;
                AudioUsedSpaceGb = dUsedSpaceGB;

                PhotoProgressValue = CalculateProgress(ImportControlPanelAdapter.Instance.TargetImagePath, out dFreeSpaceGB, out dUsedSpaceGB);
                PhotoFreeSpaceGb = dFreeSpaceGB;
                PhotoUsedSpaceGb = dUsedSpaceGB;

                ProjectProgressValue = CalculateProgress(ImportControlPanelAdapter.Instance.TargetProjectPath, out dFreeSpaceGB, out dUsedSpaceGB);
                ProjectFreeSpaceGb = dFreeSpaceGB;
                ProjectUsedSpaceGb = dUsedSpaceGB;

                StopMotionProjectProgressValue = CalculateProgress(ImportControlPanelAdapter.Instance.StopMotionTargetProjectPath, out dFreeSpaceGB, out dUsedSpaceGB);
                StopMotionProjectFreeSpaceGb = dFreeSpaceGB;
                StopMotionProjectUsedSpaceGb = dUsedSpaceGB;

                CalculateVideoSpace();
                this.CalculateLowDiskSpace();
            }
        }

        /// <summary>
        /// Flags a target only when two conditions hold together: used plus pending import reaches
        /// 98 percent, and free space minus the import size is at most 1 GB. For example, 97
        /// percent used, 2 percent import, 1.5 GB free and a 0.8 GB import gives 99 percent and 0.7
        /// GB, so the flag is set. With 50 GB free it stays off.
        /// </summary>
        private void CalculateLowDiskSpace()
        {
            var LOWDISKSPACE = 98; //percent

            var THRESHOLDVALUEINGB = 1;
            VideoLowDiskSpace = VideoProgressValue + VideoImportProgressValue >= LOWDISKSPACE && _videoFreeSpaceGb - _videoImportGbSize <= THRESHOLDVALUEINGB;
            AudioLowDiskSpace = AudioProgressValue + AudioImportProgressValue >= LOWDISKSPACE && _audioFreeSpaceGb - _audioImportGbSize <= THRESHOLDVALUEINGB;
            PhotoLowDiskSpace = PhotoProgressValue + PhotoImportProgressValue >= LOWDISKSPACE && _photoFreeSpaceGb - _photoImportGbSize <= THRESHOLDVALUEINGB;
            ProjectLowDiskSpace = ProjectProgressValue + ProjectImportProgressValue >= LOWDISKSPACE && _projectFreeSpaceGb - _projectImportGbSize <= THRESHOLDVALUEINGB;
            // The stop-motion target is compared against the project import size, matching how
            // CalculateImportSpace computes its import share.
            StopMotionProjectLowDiskSpace = StopMotionProjectProgressValue + StopMotionProjectImportProgressValue >= LOWDISKSPACE && _stopMotionProjectFreeSpaceGb - _projectImportGbSize <= THRESHOLDVALUEINGB;
        }

        /// <summary>
        /// Reports the share of the drive at path that is occupied, rounded to a whole percent,
        /// plus free and used gigabytes. For example, a 500 GiB drive with 100 GiB free gives 80
        /// percent, 100.0 free and 400.0 used. An empty path or a drive that is not ready gives 0
        /// for all three.
        /// </summary>
        private int CalculateProgress(string path, out Double freeSpaceGB, out Double usedSpaceGB)
        {
            int iPercent = 0;
            freeSpaceGB = 0;
            usedSpaceGB = 0;

            if (!String.IsNullOrEmpty(path))
            {
                DriveInfo drive = new DriveInfo(path);
                if (null != drive && drive.IsReady)
                {
                    Int64 occupiedSpace = drive.TotalSize - drive.TotalFreeSpace;
                    Int64 freeSpaceByte = drive.TotalFreeSpace;
                    iPercent = Convert.ToInt32(Convert.ToDouble(occupiedSpace) / Convert.ToDouble(drive.TotalSize) * 100);

                    freeSpaceGB = Convert.ToDouble(freeSpaceByte) / CONVERT_BYTE_TO_GIGABYTE_DIVISOR;
                    usedSpaceGB = Convert.ToDouble(occupiedSpace) / CONVERT_BYTE_TO_GIGABYTE_DIVISOR;
                }
            }

            return iPercent;
        }

        /// <summary>
        /// Relays the stop-motion model's smooth mode changes so bindings on IsSmoothMode update
        /// without going through this model's setter.
        /// </summary>
        public void OnStopMotionModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsSmoothMode))
                OnPropertyChanged(nameof(IsSmoothMode));
        }

        /// <summary>
        /// Runs before the current device is replaced and detaches every handler from the outgoing
        /// device model, so the old model stops driving recalculations here.
        /// </summary>
        private void OnCurrentDeviceBeginChange(object sender, EventArgs e)
        {
            if (this._currentDeviceModel != null)
            {
                this._currentDeviceModel.ImportSizeChanged -= this.OnCurrentDeviceModelImportSizeChanged;
                this._currentDeviceModel.DataRateChanged -= this.OnCurrentDeviceModelDataRateChanged;
            }
            var model = CurrentDeviceModel as StopMotionModel;
            if (model != null)
            {
                model.PropertyChanged -= OnStopMotionModelPropertyChanged;
            }
        }

        /// <summary>
        /// Picks up the new current device model from the root model, subscribes to it, recomputes
        /// import space, recording time and stop-motion availability, and then announces every
        /// property derived from the device. The subscriptions here must mirror the ones removed in
        /// OnCurrentDeviceBeginChange.
        /// </summary>
        private void OnCurrentDeviceEndChange(object sender, EventArgs e)
        {
            this._currentDeviceModel = this._rootModel.CurrentDeviceModel;
            if (this._currentDeviceModel != null)
            {
                this._currentDeviceModel.ImportSizeChanged += this.OnCurrentDeviceModelImportSizeChanged;
                this._currentDeviceModel.DataRateChanged += this.OnCurrentDeviceModelDataRateChanged;
            }
            var model = CurrentDeviceModel as StopMotionModel;
            if (model != null)
            {
                model.PropertyChanged += OnStopMotionModelPropertyChanged;
            }

            CalculateImportSpace();
            CalculateVideoSpace();
            RaiseStateChanged();
            UpdateStopMotionProjectView();

            OnPropertyChanged("Device");
            OnPropertyChanged("CurrentDeviceModel");
            OnPropertyChanged(nameof(SmoothMotionProperty));
            OnPropertyChanged(nameof(IsSmoothMode));
        }

        /// <summary>
        /// A data rate change affects only the recording time estimate, so only that is recomputed.
        /// </summary>
        private void OnCurrentDeviceModelDataRateChanged(object sender, EventArgs e)
        {
            this.CalculateVideoSpace();
        }

        /// <summary>
        /// A new import size changes the import shares and the low disk flags, and may change
        /// whether the device has items to show in the stop-motion view.
        /// </summary>
        private void OnCurrentDeviceModelImportSizeChanged(object sender, EventArgs e)
        {
            this.CalculateImportSpace();
            this.UpdateStopMotionProjectView();
        }

        /// <summary>
        /// Enables the stop-motion project view only when the device manager's current device
        /// exists and holds at least one item. Any missing link in the chain disables it.
        /// </summary>
        private void UpdateStopMotionProjectView()
        {
            if (null != _rootModel && null != _rootModel.DeviceManager && null != _rootModel.DeviceManager.CurrentDevice &&
            null != _rootModel.DeviceManager.CurrentDevice.Items && _rootModel.DeviceManager.CurrentDevice.Items.Count > 0)
            {
                this.IsStopMotionEnable = true;
            }
            else
            {
                this.IsStopMotionEnable = false;
            }
        }

        /// <summary>
        /// Raises StateChanged on the calling thread; it does nothing when there are no listeners.
        /// </summary>
        private void RaiseStateChanged()
        {
            if (this.StateChanged != null)
            {
                this.StateChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Hands the reset of every target folder setting to the control panel adapter; this model
        /// only reacts to the change notifications it receives from the adapter.
        /// </summary>
        public void ResetSettings()
        {
            ImportControlPanelAdapter.Instance.ResetTargetSettings();
        }
        #endregion

        #region Interface Members

        public string Description => "Target Drive Model";

        /// <summary>
        /// Removes the same device, control panel and timer handlers that Initialize attached, then
        /// lets the base model shut down.
        /// </summary>
        public override bool Shutdown()
        {
            this._deviceChanger.CurrentDeviceBeginChange -= this.OnCurrentDeviceBeginChange;
            this._deviceChanger.CurrentDeviceEndChange -= this.OnCurrentDeviceEndChange;

            ImportControlPanelAdapter.Instance.PropertyChanged -= this.OnControlPanelPropertyChanged;
            this._timer.Elapsed -= this.OnTimedEvent;
            return base.Shutdown();
        }

        /// <summary>
        /// Each model must implement initialize
        /// </summary>
        /// <param name="info"></param>
        public override void Initialize(Braveren.AppFramework.WPF.MVCInfo info)
        {
            // The root model must be an ImportModel; the cast throws otherwise. It is stored
            // before the device change handlers are attached, because those handlers read from it.
            _rootModel = (ImportModel)base.FindRootModel();

            this._deviceChanger.CurrentDeviceBeginChange += this.OnCurrentDeviceBeginChange;
            this._deviceChanger.CurrentDeviceEndChange += this.OnCurrentDeviceEndChange;

            ImportControlPanelAdapter.Instance.PropertyChanged += this.OnControlPanelPropertyChanged;
            // Only after this line do timer ticks reach OnTimedEvent, which is why StartDriveWatch
            // needs Initialize to have run first.
            this._timer.Elapsed += this.OnTimedEvent;
            base.Initialize(info);
        }

        /// <summary>
        /// Raised when the stop-motion import mode changes or after a device change completes.
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary>
        /// Low disk space notifications for the observer interface; each is raised on the captured
        /// dispatcher when its flag changes value.
        /// </summary>
        public event EventHandler VideoLowDiskSpaceChanged;
        public event EventHandler AudioLowDiskSpaceChanged;
        public event EventHandler PhotoLowDiskSpaceChanged;
        public event EventHandler ProjectLowDiskSpaceChanged;

        /// <summary>
        /// Flag computed by CalculateLowDiskSpace, often on the timer thread. The event is queued
        /// to the captured dispatcher at Send priority and runs later on that thread.
        /// PropertyChanged is raised at once on the thread that set the value. The other
        /// LowDiskSpace properties follow the same pattern.
        /// </summary>
        public bool VideoLowDiskSpace
        {
            get { return _videoLowDiskSpace; }
            set
            {
                if (_videoLowDiskSpace != value)
                {
                    _videoLowDiskSpace = value;
                    _dispatcher.BeginInvoke(DispatcherPriority.Send,
                                                 new System.Threading.ThreadStart(() =>
                                                 {
                                                     if (VideoLowDiskSpaceChanged != null)
                                                     {
                                                         VideoLowDiskSpaceChanged(this, System.EventArgs.Empty);
                                                     }
                                                 }
                                                 ));
                    OnPropertyChanged();
                }
            }
        }

        public bool AudioLowDiskSpace
        {
            get { return _audioLowDiskSpace; }
            set
            {
                if (_audioLowDiskSpace != value)
                {
                    _audioLowDiskSpace = value;
                    _dispatcher.BeginInvoke(DispatcherPriority.Send,
                                                 new System.Threading.ThreadStart(() =>
                                                 {
                                                     if (AudioLowDiskSpaceChanged != null)
                                                     {
                                                         AudioLowDiskSpaceChanged(this, System.EventArgs.Empty);
                                                     }
                                                 }
                                                 ));
                    OnPropertyChanged();
                }
            }
        }

        public bool ProjectLowDiskSpace
        {
            get { return _projectLowDiskSpace; }

            set
            {
                if (_projectLowDiskSpace != value)
                {
                    _projectLowDiskSpace = value;
                    _dispatcher.BeginInvoke(DispatcherPriority.Send,
                                                 new System.Threading.ThreadStart(() =>
                                                 {
                                                     if (ProjectLowDiskSpaceChanged != null)
                                                     {
                                                         ProjectLowDiskSpaceChanged(this, System.EventArgs.Empty);
                                                     }
                                                 }
                                                 ));
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Changes to the stop-motion project flag are announced through
        /// ProjectLowDiskSpaceChanged, so its listeners see both project flags on one event.
        /// </summary>
        public bool StopMotionProjectLowDiskSpace
        {
            get { return _stopMotionProjectLowDiskSpace; }

            set
            {
                if (_stopMotionProjectLowDiskSpace != value)
                {
                    _stopMotionProjectLowDiskSpace = value;
                    _dispatcher.BeginInvoke(DispatcherPriority.Send,
                                                 new System.Threading.ThreadStart(() =>
                                                 {
                                                     if (ProjectLowDiskSpaceChanged != null)
                                                     {
                                                         ProjectLowDiskSpaceChanged(this, System.EventArgs.Empty);
                                                     }
                                                 }
                                                 ));
                    OnPropertyChanged();
                }
            }
        }

        public bool PhotoLowDiskSpace
        {
            get { return _photoLowDiskSpace; }
            set
            {
                if (_photoLowDiskSpace != value)
                {
                    _photoLowDiskSpace = value;
                    _dispatcher.BeginInvoke(DispatcherPriority.Send,
                                                 new System.Threading.ThreadStart(() =>
                                                 {
                                                     if (PhotoLowDiskSpaceChanged != null)
                                                     {
                                                         PhotoLowDiskSpaceChanged(this, System.EventArgs.Empty);
                                                     }
                                                 }
                                                 ));
                    OnPropertyChanged();
                }
            }
        }

        #endregion
    }
}
