/*
 * Grabs still frames from a live video device into an ordered, time-coded strip of thumbnails,
 * each backed by an image file in a temporary folder, and turns that strip into an import task.
 * Activate hooks the selected device and its events, Deactivate unhooks them and clears the strip,
 * and Initialize must run first because it creates the folder and the file helper the rest depends
 * on. Capture runs by command or on a DispatcherTimer, with beeps and background sounds, and goes
 * through AddBitmap and AddNewFrame. Thumbnail, time-code and file updates are posted to the
 * dispatcher, and the file work is serialized with capture through _lock.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Import.Controls.VideoControls;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.Layout;
using Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
using UEIPCS;
using CyriRel;
using VideoControl = Braveren.NGStudio.EditorComponents.Import.Controls.VideoControls.VideoControl;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame
{
  public class GrabFrameBaseModel : VideoModel
  {
    /// <summary>
    /// Counter for frame file names; Activate resets it to 0 and GetNewFrameFilePath increments it
    /// before use, so the first file of a session is numbered 1.
    /// </summary>
    protected int _fileIndex;
    private readonly ModelCommand _CmdGrabFrame;

    private GrabFramesControl _grabFramesControl;
    /// <summary>
    /// Extension given to saved frame files; AddImageImportItems also uses it as the filter for
    /// which frames are imported.
    /// </summary>
    protected string _imageFileExtension = ".jpg";
    /// <summary>
    /// Passed to GrabFramesUtil.GetThumbnailFrame with each grabbed bitmap when its thumbnail is
    /// built.
    /// </summary>
    protected int _thumbnailDimensionRatio = 10;
    protected GrabFrameDevice _device;
    protected VideoDeviceModel _videoDeviceModel;
    protected FrameItem _currentFrame;
    protected ObservableCollection<FrameItem> _frames = new ObservableCollection<FrameItem>();
    protected string _current1FramePath;
    /// <summary>
    /// Set false while a frame is added or removed, so Current1FramePath changes don't raise
    /// PropertyChanged; OnCurrentFrameSaved sets it back to true once the file helper reports the
    /// save.
    /// </summary>
    protected bool _isNotifyCurrentFramePath = true;
    protected System.Windows.Threading.Dispatcher _dispatcher;
    protected string _tmpDir;
    protected string _defaultItemsNamePrefix;
    protected MediaFilesUtil _mediaFilesUtil;
    protected bool _modelActionEnabled;
    /// <summary>
    /// Shared by AddBitmap and the deferred file work in UpdateMediaFiles, so grabbing a bitmap
    /// never interleaves with writing or removing frame files.
    /// </summary>
    protected object _lock = new object();
    protected bool _isLiveMode = true;
    protected ILowDiskSpaceObserver _lowDiskSpaceObserver;
    public event EventHandler Deactivating;
    public event EventHandler FramesUpdatedEvent;
    public event EventHandler CurrentFrameChanged;

    public override string Description
    {
      get
      {
        return "GrabFrame model";
      }
    }

    /// <summary>
    /// base.Initialize runs first, and _defaultItemsNamePrefix must already be set by the
    /// constructor because it names both the temp folder and the files.
    /// </summary>
    public override void Initialize(MVCInfo info)
    {
      base.Initialize(info);
      _lowDiskSpaceObserver.PhotoLowDiskSpaceChanged += OnLowDiskSpaceStateChanged;
      // The video preview model is looked up once from the root model and is then used by
      // Activate, Deactivate, Refresh and CanExecuteGrabFrame.
      _videoDeviceModel = FindRootModel().FindModel(typeof(VideoDeviceModel), true) as VideoDeviceModel;

      // use temporary directory to store grab images.
      _tmpDir = Path.Combine(Path.GetTempPath(), _defaultItemsNamePrefix);
      if (!Directory.Exists(_tmpDir))
      {
        Directory.CreateDirectory(_tmpDir);
      }
      // The helper writes and deletes frame files under _tmpDir; its CurrentFrameSaved event is
      // what re-enables path notifications after an add or remove.
      _mediaFilesUtil = new MediaFilesUtil(_tmpDir, _defaultItemsNamePrefix);
      _mediaFilesUtil.CurrentFrameSaved += OnCurrentFrameSaved;
    }

    /// <summary>
    /// Unsubscribes, clears the strip, deletes the frame files and then the whole temp folder
    /// recursively, stops both timers and ends the Canon session before base shutdown.
    /// </summary>
    public override bool Shutdown()
    {
      _lowDiskSpaceObserver.PhotoLowDiskSpaceChanged -= OnLowDiskSpaceStateChanged;
      ClearData();
      DeleteMediaFiles();

      if (Directory.Exists(_tmpDir))
      {
        Directory.Delete(_tmpDir, true);
      }
      StopAutoCapture();
      _canonGrabFrameModel.FinishTakePhoto();
      return base.Shutdown();
    }

    /// <summary>
    /// Low disk space forces false even when frames exist; otherwise the stored flag from
    /// ChangeModelActionState is returned.
    /// </summary>
    public override bool ModelActionEnabled
    {
      get
      {
        if (_lowDiskSpaceObserver.PhotoLowDiskSpace && _modelActionEnabled)
        {
          return false;
        }
        return _modelActionEnabled;
      }
    }

    public override TaskMode TaskMode
    {
      get
      {
        return TaskMode.Snapshot;
      }
    }

    /// <summary>
    /// Returns null when no frames have been grabbed, so callers get no task rather than an empty
    /// one.
    /// </summary>
    public override ImportTask GetImportTask()
    {
      if (_frames == null || _frames.Count == 0)
      {
        return null;
      }

      ImportTask importTask = new ImportTask();
      AddImageImportItems(importTask);
      return importTask;
    }

    /// <summary>
    /// Files left from an earlier activation are deleted first, and the selected sub-device falls
    /// back to the last used one when none is selected.
    /// </summary>
    public override void Activate(MediaDevice device)
    {
      _device = device as GrabFrameDevice;

      DeleteMediaFiles();

      _device.Activate();

      if (_device.SelectedItem == null)
      {
        _device.SelectedItem = GetLastSelectedItem(_device);
      }

      if (_device.SelectedItem != null)
      {
        // Only when a sub-device is selected is the video preview started on it with grabbing
        // enabled; webcams are also set to fill-size quality.
        _videoDeviceModel.Activate(CurrentPinnacleDevice as MediaDevice, false);
        _videoDeviceModel.UpdateCommandButtons(this, EventArgs.Empty);
        CurrentPinnacleDevice.IsGrabFrameEnabled = true;
        WebcamDevice device2 = CurrentPinnacleDevice as WebcamDevice;
        if (device2 != null)
        {
          device2.Quality = Quality.FillSize;
        }
      }

      if (_videoDeviceModel.ControllableDevice != null)
      {
        _videoDeviceModel.ControllableDevice.DeviceCameraModeChanged += OnDeviceCameraModeChanged;
      }

      // Events hooked here are unhooked in Deactivate, so every Activate must be paired with a
      // Deactivate to avoid duplicate handlers.
      _device.Items.CollectionChanged += OnDeviceChanged;
      _device.SelectedItemChanged += OnDeviceSelectedItemChanged;
      AutoFocusChangedEvent += _device.AutoFocusChanged;
      _videoDeviceModel.SignalDetected += OnVideoSignalDetected;
      (FindRootModel() as ImportModel).TaskManager.StateChanged += OnTaskManagerStateChanged;
      // A timed run of the earlier activation ends here with its timers, as its state does.
      StopAutoCapture();
      // Auto capture starts over in the Start state with its settings editable, and the file
      // counter restarts so names begin at 1 again.
      CaptureState = AutoCaptureState.Start;
      IsAutoCaptureSettingEnable = true;
      SetDefaultImportFilesPrefix();
      base.Activate(device);
      UpdateCanExecuteGrabFrame();
      _fileIndex = 0;
    }

    /// <summary>
    /// Unhooks what Activate hooked, stops the preview and disables model actions; ClearData also
    /// empties the frame strip, so a Deactivate and Activate pair loses all grabbed frames.
    /// </summary>
    public override void Deactivate()
    {
      if(_videoDeviceModel.ControllableDevice != null)
      {
        _videoDeviceModel.ControllableDevice.DeviceCameraModeChanged -= OnDeviceCameraModeChanged;
      }
      _videoDeviceModel.Deactivate();
      ChangeModelActionState(false);
      _videoDeviceModel.SignalDetected -= OnVideoSignalDetected;
      if (_device != null)
      {
        _device.SelectedItemChanged -= OnDeviceSelectedItemChanged;
        _device.Items.CollectionChanged -= OnDeviceChanged;
      }

      if (AutoFocusChangedEvent != null)
      {
        AutoFocusChangedEvent -= _device.AutoFocusChanged;
      }
      if (_device != null)
      {
        _device.Deactivate();
      }
      (FindRootModel() as ImportModel).TaskManager.StateChanged -= OnTaskManagerStateChanged;
      ClearData();
      base.Deactivate();
    }

    //Returns the total size of media files to be imported. (Total in case of getting all grabbed frames are stored by media files)
    public override long GetImportSize(AssetImportFileType itemType)
    {
      // Only still pictures have a size; the total comes from the files the helper has written so
      // far, which can lag behind the strip because writes are deferred.
      if (itemType == AssetImportFileType.PictureStill)
      {
        return _mediaFilesUtil.GetFramesTotalSize();
      }

      return 0;
    }

    //Device changing is valid if no frames grabbed or they are removed
    public override bool IsDeviceChangingValid()
    {
      return (_frames == null || _frames.Count == 0);
    }

    public override void Report(DeviceReportInformation deviceInfo)
    {
      UEIPAdapter.Trace("Device - " + deviceInfo._Name, "Import");
    }

    public GrabFramesControl GrabFramesControl
    {
      get { return _grabFramesControl; }
      set { _grabFramesControl = value; }
    }

    /// <summary>
    /// Null when no GrabFramesControl has been attached, which makes RemoveSelectedFrames return
    /// without doing anything.
    /// </summary>
    public ObservableCollection<object> SelectedItems
    {
      get
      {
        if (_grabFramesControl != null)
        {
          return _grabFramesControl.SelectedItems;
        }
        return null;
      }
    }

    public ObservableCollection<FrameItem> Frames
    {
      get { return _frames; }
      set { _frames = value; }
    }

    public FrameItem CurrentFrame
    {
      get { return _currentFrame; }
      // Setting an equal value does nothing; a new value raises CurrentFrameChanged, refreshes the
      // time code and, unless _setCurrentPathEnable is false, points the preview at the new
      // frame's file.
      set
      {
        if (_currentFrame != value)
        {
          _currentFrame = value; 

          if (CurrentFrameChanged != null)
          {
            CurrentFrameChanged(this, EventArgs.Empty);
          }      

          UpdateCurrentFrameTimecode();
          
          if (_setCurrentPathEnable) 
          {
            SetCurrentFramesPaths(CurrentFrameIndex);
          }
        }
      }
    }

    public String Current1FramePath
    {
      get { return _current1FramePath; }
      // The preview control is updated even when PropertyChanged is suppressed by
      // _isNotifyCurrentFramePath.
      set
      {
        if (_current1FramePath != value)
        {
          _current1FramePath = value;

          if (_isNotifyCurrentFramePath)
          {
            OnPropertyChanged("Current1FramePath");
          }

          if (_framePreviewControl != null)
          {
            _framePreviewControl.ImagePath1 = value;
          }
        }
      }
    }

    /// <summary>
    /// -1 when there is no current frame or it is no longer in _frames.
    /// </summary>
    public int CurrentFrameIndex
    {
      get { return _frames.IndexOf(_currentFrame); }
    }

    public VideoDeviceModel VideoControler
    {
      get { return _videoDeviceModel; }
    }

    public bool LiveMode
    {
      get { return _isLiveMode; }
      // A change re-evaluates the grab command, calls the OnLiveModeChanging hook, notifies
      // bindings and re-evaluates the full-screen command.
      set
      {
        if (_isLiveMode != value)
        {
          _isLiveMode = value;
          UpdateCanExecuteGrabFrame();
          OnLiveModeChanging();
          OnPropertyChanged("LiveMode");

          _CmdFullScreenView.OnCanExecuteChanged();
        }
      }
    }

    private bool _isAutoCapture;
    public bool IsAutoCapture 
    {
      get { return _isAutoCapture; }
      set { _isAutoCapture = value; }
    }

    private AutoCaptureState _captureState;
    public AutoCaptureState CaptureState
    {
      get { return _captureState; }
      set { _captureState = value; }
    }

    private bool _isAutoCaptureSettingEnable = true;
    public bool IsAutoCaptureSettingEnable
    {
      get { return _isAutoCaptureSettingEnable; }
      set {
        if (_isAutoCaptureSettingEnable != value)
        {
          _isAutoCaptureSettingEnable = value;
          OnPropertyChanged("IsAutoCaptureSettingEnable");
        }
      }
    }

    /// <summary>
    /// The selected sub-device as a PinnacleDevice; null when no device is active or the selection
    /// is of another type.
    /// </summary>
    public PinnacleDevice CurrentPinnacleDevice
    {
      get
      {
        if (_device != null)
        {
          return _device.SelectedItem as PinnacleDevice;
        }
        else
        {
          return null;
        }
      }
    }

    /// <summary>
    /// Fires once per capture interval; the tick handler stops it and restarts it only while shots
    /// remain.
    /// </summary>
    private DispatcherTimer _dTimer;

    /// <summary>
    /// One-shot timer that plays the waiting sound a short time before the next automatic shot.
    /// </summary>
    private DispatcherTimer _dBackgroundMusicTimer;

    /// <summary>
    /// Shots still to take in the current timed run; set by StartAutoCaptureTimer and decremented
    /// per successful grab.
    /// </summary>
    private int _autoCaptureCount;
    private int _autoCaptureTimeSpan;
    private PlayAudioType _autoType = PlayAudioType.None;
    private MediaPlayer _mediaPlayer;

    private CanonGrabFrameModel _canonGrabFrameModel = new CanonGrabFrameModel(true);
    public CanonGrabFrameModel CanonModel
    {
      get
      {
        return _canonGrabFrameModel;
      }
    }

    protected FramePreviewControl _framePreviewControl;
    protected readonly ModelCommand _CmdDeleteFrame;
    protected readonly ModelCommand _CmdFullScreenView;
    protected bool _setCurrentPathEnable = true;

    /// <summary>
    /// The dispatcher is taken from the constructing thread, so the model must be created on the UI
    /// thread that owns the bound collections.
    /// </summary>
    public GrabFrameBaseModel()
    {
      _lowDiskSpaceObserver = PublicInterface.Get<ILowDiskSpaceObserver>() as ILowDiskSpaceObserver;
      _CmdGrabFrame = new ModelCommand(ExecuteGrabFrame, CanExecuteGrabFrame);
      _CmdDeleteFrame = new ModelCommand(ExecuteDeleteFrame, CanExecuteDeleteFrame);
      _CmdFullScreenView = new ModelCommand(ExecuteFullScreenView, CanExecuteFullScreenView);
      _dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
      _defaultItemsNamePrefix = "Snapshot";
    }

    public ICommand CmdFullScreenView
    {
      get { return _CmdFullScreenView;}
    }

    private void ExecuteFullScreenView(object param)
    {
      VideoControl.Instance.CmdFullScreen.Execute(null);
    }

    private bool CanExecuteFullScreenView(object param)
    {
      return VideoControl.Instance.CmdFullScreen.CanExecute(null);
    }

    public ICommand CmdGrabFrame
    {
      get { return _CmdGrabFrame; }
    }

    /// <summary>
    /// Only for devices whose name contains the Canon marker; using _fileIndex + 1 before
    /// GetNewFrameFilePath increments it gives the Canon file the same number as the matching
    /// snapshot, e.g. StopMotion(3) beside Snapshot(3).
    /// </summary>
    private void TakePhotoForCanon(PinnacleDevice currentDevice)
    {
      if (currentDevice.Name.Contains(DSLRDevice._canonDevie))
      {
        string framePath = Path.Combine(_tmpDir, "Canon", "StopMotion(" + (_fileIndex + 1) + ")" + _imageFileExtension);
        _canonGrabFrameModel.TakePhoto(currentDevice.Name, framePath);
      }
    }

    /// <summary>
    /// In auto mode the command starts or stops a timed run; otherwise CaptureFrameDisable is
    /// raised first and the grab is posted at Background priority, so bindings can update before
    /// the blocking grab runs.
    /// </summary>
    private void ExecuteGrabFrame(object param)
    {
      if (_device.SelectedItem is PinnacleDevice)
      {
        if (_isAutoCapture)
        {
          AutoCapture();
        }
        else
        {
          OnPropertyChanged("CaptureFrameDisable");
          _dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
          {
            AddBitmap();
          }));
        }
      }
    }

    /// <summary>
    /// Grabbing needs an active model, live mode, a preview device and a detected signal; the timer
    /// tick checks this too and ends the run when it turns false.
    /// </summary>
    private bool CanExecuteGrabFrame(object param)
    {
      return CanExecuteCommon(param) && LiveMode && VideoControler.Device != null && VideoControler.Device.IsSignalDetected;
    }

    public void StopAutoCapture()
    {
      if (_dTimer != null)
      {
        _dTimer.Stop();
      }
      if(_dBackgroundMusicTimer != null)
      {
        _dBackgroundMusicTimer.Stop();
      }
    }

    /// <summary>
    /// The timer is stopped before the grab, so a slow grab can't make ticks pile up.
    /// </summary>
    void AutoCaptureTimer_Tick(object sender, EventArgs e)
    {
      PinnacleDevice pinnacle = _device.SelectedItem as PinnacleDevice;

      _dTimer.Stop();
      bool canExecuteGrabFrame = CanExecuteGrabFrame(null);
      // not take photo when grabframe command is disabled
      if (pinnacle != null && canExecuteGrabFrame)
      {
        AddBitmap();
        _autoCaptureCount--;
      }

      // When no shots remain or grabbing became impossible, AutoCapture is called with the state
      // still Running, which stops the run and re-enables settings.
      if (_autoCaptureCount > 0 && pinnacle != null && canExecuteGrabFrame)
      {
        if (_autoType != PlayAudioType.None)
        {
          long timeSpan = GetBackgroundMusicTimeSpan(_autoCaptureTimeSpan);
          PlayBackgroundMusic(timeSpan);
        }

        _dTimer.Start();
      }
      else
      {
        AutoCapture();
      }
    }

    /// <summary>
    /// A new timer is created for each interval, and the Tick handler stops it after one beep.
    /// </summary>
    private void PlayBackgroundMusic(long timeSpan)
    {
      _dBackgroundMusicTimer = new DispatcherTimer();
      _dBackgroundMusicTimer.Tick += new EventHandler(BackgroundTimer_Tick);
      _dBackgroundMusicTimer.Interval = new TimeSpan(timeSpan);
      _dBackgroundMusicTimer.Start();
    }

    /// <summary>
    /// Gives the delay, in ticks, from the start of an interval to the waiting sound; e.g. 2 s
    /// gives 1.5 s minus 0.5 s = 1 s, 5 s gives 3 s minus 0.5 s = 2.5 s, and 10 s gives 7 s minus
    /// 0.5 s = 6.5 s.
    /// </summary>
    private long GetBackgroundMusicTimeSpan(int autoCaptureTime)
    {
      long timeSpan;
      if (autoCaptureTime <= 2)
      {
        timeSpan = 15 * TimeSpan.TicksPerSecond / 10;
      }
      else if (autoCaptureTime <= 3)
      {
        timeSpan = (autoCaptureTime - 1) * TimeSpan.TicksPerSecond;
      }
      else if (autoCaptureTime <= 5)
      {
        timeSpan = (autoCaptureTime - 2) * TimeSpan.TicksPerSecond;
      }
      else
      {
        timeSpan = (autoCaptureTime - 3) * TimeSpan.TicksPerSecond;
      }
      timeSpan = timeSpan - TimeSpan.TicksPerSecond / 2;

      return timeSpan;
    }

    private void BackgroundTimer_Tick(object sender, EventArgs e)
    {
      _dBackgroundMusicTimer.Stop();
      PlayBeep(_autoType);
    }

    /// <summary>
    /// The shutter sound plays before the grab; the bitmap is disposed right after AddNewFrame,
    /// which is why UpdateMediaFiles clones it before deferring the save.
    /// </summary>
    private void AddBitmap()
    {
      PlayBeep(PlayAudioType.Shutter);
      PinnacleDevice pinnacle = _device.SelectedItem as PinnacleDevice;
      if (pinnacle != null)
      {
        lock (_lock)
        {
          // If it is DSLR Camera, when use to click grab photo button to take photo for Canon
          TakePhotoForCanon(pinnacle);
          Bitmap bitmap = pinnacle.GrabFrame();
          if (bitmap != null)
          {
            AddNewFrame(bitmap);
            bitmap.Dispose();
          }
        }
      }

      // Raised after every attempt, including when nothing was grabbed, so the capture button is
      // re-enabled.
      OnPropertyChanged("CaptureFrameEnable");
      OnPropertyChanged("CaptureFrame");
    }

    /// <summary>
    /// Toggles a timed run: from Start it begins only if StartAutoCaptureTimer succeeds, then locks
    /// settings and model actions; from Running it stops timers and restores Start. Without auto
    /// mode it does nothing.
    /// </summary>
    public void AutoCapture()
    {
      if (_isAutoCapture)
      {
        if (AutoCaptureState.Start == CaptureState
          && StartAutoCaptureTimer())
        {
          CaptureState = AutoCaptureState.Running;
          IsAutoCaptureSettingEnable = false;
          this.OnPropertyChanged("RunningCapture");
          ChangeModelActionState(false);
        }
        else if (CaptureState == AutoCaptureState.Running)
        {
          // trigger the auto Capture, will stop the capture and start again.
          // this situation will happen when switch to edit module, and back to snapshot module.
          StopAutoCapture();
          CaptureState = AutoCaptureState.Start;
          IsAutoCaptureSettingEnable = true;
          this.OnPropertyChanged("StopCapture");
          ChangeModelActionState(true);
        }
      }
    }

    /// <summary>
    /// Reads the interval and total duration from the AutoCapture settings; the shot count is total
    /// divided by interval, e.g. a 5 s interval over 1 minute gives 60 / 5 = 12 shots. An interval
    /// of zero or less returns false before the division, and a total shorter than one interval
    /// gives 0 shots and also returns false.
    /// </summary>
    private bool StartAutoCaptureTimer()
    {
      int hour, minute, second;
      ISettings setting = PublicInterface.Get<ISettings>() as ISettings;
      if (setting != null)
      {
        hour = setting.ReadSettingInt("AutoCapture", "CaptureHour", 0);
        minute = setting.ReadSettingInt("AutoCapture", "CaptureMinute", 0);
        second = setting.ReadSettingInt("AutoCapture", "CaptureSec", 0);

        _autoCaptureTimeSpan = ConvertToSecond(hour, minute, second);
        _autoType = GetBeepTypeByCaptureTime(_autoCaptureTimeSpan);
        if (_autoCaptureTimeSpan <= 0)
        {
          return false;
        }

        _dTimer = new DispatcherTimer();
        _dTimer.Tick += new EventHandler(AutoCaptureTimer_Tick);

        _dTimer.Interval = new TimeSpan(TimeSpan.TicksPerSecond * _autoCaptureTimeSpan);

        hour = setting.ReadSettingInt("AutoCapture", "TotalCaptureHour", 0);
        minute = setting.ReadSettingInt("AutoCapture", "TotalCaptureMinute", 0);
        second = setting.ReadSettingInt("AutoCapture", "TotalCaptureSec", 0);

        _autoCaptureCount = ConvertToSecond(hour, minute, second) / _autoCaptureTimeSpan;
        if (_autoCaptureCount > 0)
        {
          if (_autoType != PlayAudioType.None)
          {
            long timeSpan = GetBackgroundMusicTimeSpan(_autoCaptureTimeSpan);
            PlayBackgroundMusic(timeSpan);
          }

          _dTimer.Start();
          return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Maps the interval in seconds to a waiting sound: 1 s or less gives none, 2 to 3 gives
    /// Format_1, 4 to 5 gives Format_2 and longer gives Format_3.
    /// </summary>
    private PlayAudioType GetBeepTypeByCaptureTime(int autoCaptureTime)
    {
      if (autoCaptureTime <= 1)
      {
        return PlayAudioType.None;
      }
      else if (autoCaptureTime <= 3)
      {
        return PlayAudioType.Format_1;
      }
      else if (autoCaptureTime <= 5)
      {
        return PlayAudioType.Format_2;
      }

      return PlayAudioType.Format_3;
    }

    private int ConvertToSecond(int hour, int minute, int sec)
    {
      return hour * 3600 + minute * 60 + sec;
    }

    /// <summary>
    /// One MediaPlayer is reused: any sound still playing is stopped and closed before the next
    /// file is opened, so a shutter cuts off a waiting sound.
    /// </summary>
    private void PlayBeep(PlayAudioType type)
    {
      // Create the media player object and set it Source property.
      if (_mediaPlayer != null)
      {
        // Stop the sound if it is playing.
        _mediaPlayer.Stop();
        _mediaPlayer.Close();
      }
      else
      {
        _mediaPlayer = new MediaPlayer();
        _mediaPlayer.Volume = 1;
      }

      switch (type)
      {
        case PlayAudioType.Shutter:
          _mediaPlayer.Open(new Uri("resource\\shutter.wav", UriKind.Relative));
          break;
        case PlayAudioType.Format_1:
          _mediaPlayer.Open(new Uri("resource\\WaitingBackground_1.wav", UriKind.Relative));
          break;
        case PlayAudioType.Format_2:
          _mediaPlayer.Open(new Uri("resource\\WaitingBackground_2.wav", UriKind.Relative));
          break;
        case PlayAudioType.Format_3:
          _mediaPlayer.Open(new Uri("resource\\WaitingBackground_3.wav", UriKind.Relative));
          break;
      }
      _mediaPlayer.Play();
    }

    #region RemoveFrame

    /// <summary>
    /// Removes selected frames from grabbed ones.
    /// </summary>
    public virtual void RemoveSelectedFrames()
    {
      ObservableCollection<object> selectedItems = SelectedItems;
      ObservableCollection<FrameItem> framesSet = new ObservableCollection<FrameItem>(_frames);
      if (selectedItems == null || framesSet == null)
      {
        return;
      }

      foreach (object selectedItem in selectedItems)
      {
        FrameItem frameItem = selectedItem as FrameItem;
        if (frameItem != null)
        {
          framesSet.Remove(frameItem);
          UpdateMediaFiles(null, frameItem.FilePath, _frames.IndexOf(frameItem), false);
        }
      }

      _frames = framesSet;
      ChangeModelActionState(_frames.Count > 0);

      // Time codes are recomputed from the start because removed frames can be anywhere in the
      // strip.
      UpdateFramesTimeCode(0);

      OnPropertyChanged("Frames");
      if (FramesUpdatedEvent != null)
      {
        FramesUpdatedEvent(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Removes current frame from grabbed ones.
    /// </summary>
    public virtual void RemoveCurrentFrame()
    {
      if (_currentFrame == null)
      {
        return;
      }
      _isNotifyCurrentFramePath = false;

      if (CurrentFrameIndex == _frames.Count - 1)
      {
        UpdateCurrentFramePath(CurrentFrameIndex, FrameUpdateType.RemoveFromEnd);
      }
      else
      {
        UpdateCurrentFramePath(CurrentFrameIndex, FrameUpdateType.RemoveFromMiddle);
      }

      int frameIndex = CurrentFrameIndex;
      string framePath = GetFrameFilePath(frameIndex);
      RemoveFrame(frameIndex);

      //Set current frame
      // When there are no frames left in grouping on the right side of a frame being removed -
      // need to select last one from remaining frames in grouping
      if (Frames.Count == frameIndex && frameIndex != 0)
      {
        _currentFrame = _frames[frameIndex - 1];
      }
      else
      {
        if (Frames.Count > 0)
        {
          _currentFrame = _frames[frameIndex];
        }
        else
        {
          _currentFrame = null;
        }
      }

      // The file path was read before RemoveFrame, because afterwards the index refers to a
      // different frame.
      UpdateMediaFiles(null, framePath, frameIndex, false);

      if (FramesUpdatedEvent != null)
      {
        FramesUpdatedEvent(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Updates display of current frame time code.
    /// </summary>
    public virtual void UpdateCurrentFrameTimecode()
    {
    }

    #endregion

    protected virtual void OnLiveModeChanging()
    {
    }

    /// <summary>
    /// A negative index only clears the path, which covers an empty strip or a current frame not in
    /// the list.
    /// </summary>
    protected virtual void SetCurrentFramesPaths(int firstCurrentFrameIndex)
    {
      ClearCurrentFramePathes();

      if (firstCurrentFrameIndex < 0)
      {
        return;
      }

      Current1FramePath = Frames[firstCurrentFrameIndex].FilePath;
    }

    protected virtual void ClearCurrentFramePathes()
    {
      Current1FramePath = string.Empty;
    }

    /// <summary>
    /// Runs at Background priority on the dispatcher under _lock; the frame count is captured now,
    /// so the helper sees the count at the time of the change, and only the first frame triggers
    /// the data-rate event.
    /// </summary>
    protected virtual void UpdateMediaFiles(Bitmap source, String frameFilePath, int frameIndex, bool isInsertion)
    {
      Bitmap sourceClone = null;
      if (isInsertion)
      {
        // The caller disposes source as soon as this returns, so insertions keep their own clone
        // until the deferred save has used it.
        sourceClone = (Bitmap)source.Clone();
      }

      int framesCount = Frames.Count;
      _dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
      {
        lock (_lock)
        {
          _mediaFilesUtil.UpdateFrameFiles(sourceClone, frameFilePath, frameIndex, framesCount, isInsertion);
          if (sourceClone != null)
          {
            sourceClone.Dispose();
          }
          FireImportSizeChangedEvent();

          if (framesCount == 1)
          {
            FireDataRateChangedEvent();
          }
        }
      }));
    }

    protected virtual void SetDefaultImportFilesPrefix()
    {
    }

    protected virtual ImportSettings GetImportSettings()
    {
      return ImportControlPanelAdapter.Instance.CollectSnapshotSettings();
    }

    /// <summary>
    /// Setting null and then the old value forces a change notification, since the setter ignores
    /// equal values.
    /// </summary>
    protected virtual void NotifyCurrentFramePath()
    {
      String value = Current1FramePath;
      Current1FramePath = null;
      Current1FramePath = value;
    }

    protected virtual FrameItem GetNewFrameItem(string title, CachedBitmap frame, String FilePath, double pos)
    {
      return new FrameItem(FilePath, title, frame, _CmdDeleteFrame, 0.0, 0.0);
    }

    protected virtual void AddImageImportItems(ImportTask importTask)
    {
      ImportSettings settings = GetImportSettings();

      foreach (FrameItem frameItem in Frames)
      {
        string framePath = frameItem.FilePath;
        // The extension is lowercased, so a file ending in .JPG still matches ".jpg".
        if (Path.GetExtension(framePath).ToLower().Equals(_imageFileExtension))
        {
          importTask.Enqueue(new FileItem(framePath, _device, settings));
        }
      }
    }

    protected void FireDeactivatingEvent()
    {
      if (Deactivating != null)
      {
        Deactivating(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Increments before building the name, giving e.g. Snapshot(1).jpg in the temp folder for the
    /// first grab after Activate.
    /// </summary>
    protected virtual string GetNewFrameFilePath()
    {
      ++_fileIndex;
      return Path.Combine(_tmpDir, _defaultItemsNamePrefix + "(" + _fileIndex + ")" + _imageFileExtension);    
    }

    protected string GetFrameFilePath(int frameIndex)
    {
      return  Frames[frameIndex].FilePath;
    }

    /// <summary>
    /// Insertion leaves the preview path unchanged, while appending shows the new frame at once;
    /// the remove cases expect the index before removal.
    /// </summary>
    protected void UpdateCurrentFramePath(int frameIndex, FrameUpdateType updateType)
    {
      switch (updateType)
      {
          //If new frame is being appended, it becomes current - use its path
        case FrameUpdateType.Appending:
        {
          SetCurrentFramesPaths(frameIndex);
          break;
        }

        case FrameUpdateType.Insertion:
        {
          break;
        }

          //If frame is being removed and it's in the middle of a grouping make frame on the right of the 
          //removed one current
        case FrameUpdateType.RemoveFromMiddle:
        {
          SetCurrentFramesPaths(frameIndex + 1);
          break;
        }

          //If frame is being removed and it's the last in a grouping make frame on the left of the 
          //removed one current
        case FrameUpdateType.RemoveFromEnd:
        {
          SetCurrentFramesPaths(frameIndex - 1);
          break;
        }
      }
    }

    /// <summary>
    /// Removes the current frame by reference, so frameIndex must be its index for the time codes
    /// to restart at the right place.
    /// </summary>
    protected void RemoveFrame(int frameIndex)
    {
      _frames.Remove(_currentFrame);
      UpdateCurrentFrameTimecode();
      UpdateFramesTimeCode(frameIndex);
      ChangeModelActionState(Frames.Count > 0);
    }

    /// <summary>
    /// The new item's title is computed at once, and the frames after it are shifted by the
    /// deferred time-code update.
    /// </summary>
    protected void InsertFrame(int frameIndex, CachedBitmap frame, String FilePath)
    {
      FrameItem frameItem = GetNewFrameItem(null, frame, FilePath, frameIndex == 0 ? 0 : Frames[frameIndex - 1].ClipIn + Frames[frameIndex - 1].Duration);
      _frames.Insert(frameIndex, frameItem);
      frameItem.Title = GetFrameTimeCode(frameIndex);
      UpdateFramesTimeCode(frameIndex);
    }

    /// <summary>
    /// The appended frame becomes current by setting the field directly, so CurrentFrameChanged
    /// isn't raised.
    /// </summary>
    protected void AppendFrame(CachedBitmap frame, String FilePath)
    {
      int framesCount = _frames.Count;
      FrameItem frameItem = GetNewFrameItem(null, frame, FilePath, framesCount == 0 ? 0 : Frames[framesCount - 1].ClipIn + Frames[framesCount - 1].Duration);
      _frames.Add(frameItem);
      frameItem.Title = GetFrameTimeCode(framesCount);
      _currentFrame = frameItem;
      UpdateCurrentFrameTimecode();
      ChangeModelActionState(Frames.Count > 0);
    }

    /// <summary>
    /// Deferred to the dispatcher; each ClipIn is the previous ClipIn plus its Duration, e.g.
    /// durations 2 and 3 from index 0 give ClipIn 0 and 2. Reassigning _frames[i] raises a
    /// collection Replace so bound views refresh the title.
    /// </summary>
    protected void UpdateFramesTimeCode(int startFrameIndex)
    {
      _dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
      {
        double clipIn = 0;

        if (startFrameIndex != 0)
        {
          clipIn = Frames[startFrameIndex - 1].ClipIn + Frames[startFrameIndex - 1].Duration;  
        }

        for (int i = startFrameIndex; i < _frames.Count; i++)
        {
          var frame = _frames[i];
          if (frame == null)
          {
            break;
          }
          double duration = frame.Duration;
          frame.ClipIn = clipIn;
          clipIn = clipIn + duration;
          frame.Title = GetFrameTimeCode(i);

          _frames[i] = frame;
        }
      }));
    }

    /// <summary>
    /// While a timed run is Running, actions stay disabled whatever the caller asks.
    /// </summary>
    protected void ChangeModelActionState(bool isEnabled)
    {
      if (CaptureState == AutoCaptureState.Running)
      {
        isEnabled = false;
      }
      _modelActionEnabled = isEnabled;
      OnPropertyChanged("ModelActionEnabled");
      FireModelActionStateChangedEvent();
    }

    protected void FireFramesUpdatedEvent()
    {
      if (FramesUpdatedEvent != null)
      {
        FramesUpdatedEvent(this, EventArgs.Empty);        
      }
    }

    protected void RefreshDevices()
    {
      _device.UpdateDevicesList();
    }

    protected void OnLowDiskSpaceStateChanged(object sender, EventArgs e)
    {
      OnPropertyChanged("ModelActionEnabled");
      FireModelActionStateChangedEvent();
    }

    /// <summary>
    /// Only reacts when the selected sub-device has disappeared from the device list, disabling
    /// capture.
    /// </summary>
    protected void OnDeviceChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if(!_device.Items.Contains(CurrentPinnacleDevice))
      {
        OnPropertyChanged("CaptureFrameDisable");
      }
    }

    /// <summary>
    /// With a single device and grabbed frames, only the preview is restarted so the frames
    /// survive; any other selection goes through Deactivate and Activate, which clears them.
    /// </summary>
    protected void OnDeviceSelectedItemChanged(object sender, EventArgs e)
    {
      if (_device.Items !=null && _device.Items.Count == 1 && Frames.Count > 0)
      {
        Refresh();
      }
      else if (_device.SelectedItem != null)
      {
        Deactivate();
        Activate(_device);
      }
      OnPropertyChanged("CaptureFrameEnable");
      FireImportSizeChangedEvent();
    }

    /// <summary>
    /// The device list is rebuilt between deactivation and reactivation so the new camera mode is
    /// picked up.
    /// </summary>
    protected void OnDeviceCameraModeChanged(object sender, EventArgs e)
    {
      Deactivate();
      RefreshDevices();
      Activate(_device);
    }

    private void OnCurrentFrameSaved(object sender, EventArgs e)
    {
      FrameSavedEventArgs args = e as FrameSavedEventArgs;
      if (args == null)
      {
        return;
      }
      _isNotifyCurrentFramePath = true;
      NotifyCurrentFramePath();

      // Only appends move the preview to the new frame once it is saved; removals were already
      // handled in RemoveCurrentFrame.
      if (args.UpdateType == FrameUpdateType.Appending)
      {
        UpdateCurrentFramePath(args.FrameIndex, args.UpdateType);
      }
    }

    /// <summary>
    /// The CanExecute refresh is posted to the calling thread's dispatcher; requests while inactive
    /// are only logged.
    /// </summary>
    public void UpdateCanExecuteGrabFrame()
    {
      if (IsActive)
      {
        System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke
          (new System.Action(() =>
          {
              _CmdGrabFrame.OnCanExecuteChanged();
          }), null);        
      }
      else
      {
        DebugLog.Trace(DebugLog.UIUser, CyriRel.DebugLog.ErrorLevel, "Trying to update grab frame command CanExecute when model is deactivated - update request is ignored" + Environment.NewLine);
      }
    }

    protected virtual bool CanExecuteCommon(object param)
    {
      return IsActive;
    }

    /// <summary>
    /// The frame collection is cleared through the dispatcher at Send priority, so the clear runs
    /// on the thread that owns the collection.
    /// </summary>
    private void ClearData()
    {
      _mediaFilesUtil.Clear();
      _dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(_frames.Clear));
      ClearCurrentFramePathes();
    }

    protected void DeleteMediaFiles()
    {
      _mediaFilesUtil.DeleteMediaFiles();
    }

    protected virtual void SetDeviceSize()
    {
    }

    /// <summary>
    /// Restarts the preview on the current sub-device without clearing frames, turns off audio
    /// preview, and then calls the base Refresh.
    /// </summary>
    private void Refresh()
    {
      _videoDeviceModel.Deactivate();

      if (CurrentPinnacleDevice != null)
      {
        _videoDeviceModel.Activate(CurrentPinnacleDevice as MediaDevice, false);
        CurrentPinnacleDevice.IsGrabFrameEnabled = true;
        CurrentPinnacleDevice.UseAudioPreview = false;
        SetDeviceSize();
      }

      Refresh(_device);
    }

    private void ExecuteDeleteFrame(object param)
    {
      RemoveSelectedFrames();
    }

    protected virtual bool CanExecuteDeleteFrame(object param)
    {
      return true;
    }

    /// <summary>
    /// A null thumbnail drops the frame without saving a file. The new frame goes right after the
    /// current one: when the current frame is last, or the strip is empty where both index and
    /// Count - 1 are -1, it is appended; otherwise it is inserted, e.g. current index 1 of 4
    /// inserts at 2.
    /// </summary>
    protected virtual void AddNewFrame(Bitmap source)
    {
      CachedBitmap frame = GrabFramesUtil.GetThumbnailFrame(source, _thumbnailDimensionRatio);
      if (frame == null)
      {
        return;
      }

      string frameFilePath = GetNewFrameFilePath();
      _isNotifyCurrentFramePath = false;
      
      int frameIndex = CurrentFrameIndex;
      if (frameIndex != Frames.Count - 1)
      {
        InsertFrame(frameIndex + 1, frame, frameFilePath);
      }
      else
      {
        AppendFrame(frame, frameFilePath);            
      }
      FireFramesUpdatedEvent();
      UpdateMediaFiles(source, frameFilePath, frameIndex + 1, true);
    }

    //Additional indicator for scenario is task started AND video device is able to grab
    private void OnTaskManagerStateChanged(object sender, EventArgs e)
    {
      UpdateCanExecuteGrabFrame();
    }

    private void OnVideoSignalDetected(object sender, EventArgs e)
    {
      UpdateCanExecuteGrabFrame();
    }

    /// <summary>
    /// Delegate field used as a multicast event; Activate adds the device's handler and Deactivate
    /// removes it.
    /// </summary>
    public delegate void AutoFocusChangedEventHandler(bool state);
    public AutoFocusChangedEventHandler AutoFocusChangedEvent;
    /// <summary>
    /// Marshals to the dispatcher: true disables capture, false enables it, and the status is then
    /// passed on to the subscribers.
    /// </summary>
    public void AutoFocusChanged(bool status)
    {
      _dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
      {
        if (status)
        {
          OnPropertyChanged("CaptureFrameDisable");
        }
        else
        {
          OnPropertyChanged("CaptureFrameEnable");
        }

        if (AutoFocusChangedEvent != null)
        {
          AutoFocusChangedEvent(status);
        }

      }));
    }

    public void SetFramePreviewControl(FramePreviewControl value)
    {
      _framePreviewControl = value;
    }

    /// <summary>
    /// Clears the device's selection when the current sub-device is no longer among its items.
    /// </summary>
    public void UpdateSelectedItem()
    {
      if (_device != null && _device.Items != null)
      {
        foreach (object item in _device.Items)
        {
          if (item is PinnacleDevice && (item as PinnacleDevice) == CurrentPinnacleDevice)
          { 
            return;
          }
        }
        _device.UpdateSelectedItem(null);
      }
    }
  }
}
