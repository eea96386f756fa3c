/*
 * Runs the stop-motion capture screen. Captured bitmaps become numbered frame files in a temp
 * folder, are registered in the asset database and are inserted as clips into track 1 of a
 * sequence document. The Frames strip follows the document: its change notifications are turned
 * into frame deletions, renumberings and insertions. Playback goes through a nested player model,
 * whose IsPlaying notifications set AnimationState, while the navigation commands mostly raise
 * events for the view. Saving copies temp frames into the import folder, relinks their clips and
 * writes a project file; importing renames, crops and relinks frames before saving and resetting
 * to a new project. Initialize must run before capture, so that the temp folder, AVI path and
 * command sequence exist.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Linq;
using System.Threading;
using System.Text;
using System.Windows.Input;
using System.Windows.Controls;

using CyriRel;
using Braveren.PinnacleServices;

using AppFramework     = Braveren.AppFramework;
using PublicInterface  = Braveren.AppFramework.PublicInterface;
using LocalizationHelper = Braveren.LocalizationTools.LocalizationHelper;
using AssetWatcher     = Braveren.PinnacleServices.AssetWatcherService;

using JohanssonTools   = Braveren.NGStudio.JohanssonTools;
using Api              = Braveren.NGStudio.Api;
using ImportManagement = Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Import           = Braveren.NGStudio.EditorComponents.Import;
using AssetImportFileType = Braveren.NGStudio.Api.AssetImportFileType;
using CaptureDevice    = Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.CaptureDevice;
using PinnacleDevice   = Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.PinnacleDevice;

using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.StopMotionSettings;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.Layout;
using Braveren.PinnacleServices.Commands.Sequence;

using Braveren.NGStudio.ImportCore;
using Braveren.PinnacleServices.Commands;
using System.Collections.ObjectModel;
using Braveren.LocalizationTools;
using Braveren.PinnacleServices.AssetDb;
using System.Windows.Media;
using Braveren.PinnacleServices.AssetWatcherService;
using UEIPCS;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion
{
    public partial class StopMotionModel : GrabFrameBaseModel, IStopMotionModel
    {
        /// <summary>
        /// Shape of OnSequenceRestore, which OpenStopMotionProject calls with the newly opened
        /// document and its root sequence, before Frames is rebuilt.
        /// </summary>
        public delegate void SequenceRestoreEventHandle(IDocument document,ISequence sequence);
        /// <summary>
        /// Shape of OnSequenceStore, which is called with a copy of the document, that copy's
        /// sequence and this model's command sequence just before the copy is saved or stored.
        /// </summary>
        public delegate void SequenceStoreEventHandle(IDocument document, ISequence sequence, AppFramework.ICommandSequence CommandSequence); 
         /// <summary>
         /// Raised by UpdateCurrentFrameTimecode; when no handler is attached, that method returns
         /// without computing a time code.
         /// </summary>
         public event EventHandler TimeCodeChanged;
        public event EventHandler WaitingForVideoPreparationStarted;
        public event EventHandler VideoFileSavingEnded;
        /// <summary>
        /// PlayExecuted and PlayStopped come from PlayerPropertyChanged, when the player's
        /// IsPlaying turns true, or turns false while the animation was Playing.
        /// </summary>
        public event EventHandler PlayExecuted;
        public event EventHandler PlayStopped;
        /// <summary>
        /// Raised by OnLiveModeChanging after the player is paused or repositioned, and by
        /// RemoveImageRecord when it switches the model back to live mode.
        /// </summary>
        public event EventHandler LiveModeChanging;
        /// <summary>
        /// Raised by StopAnimation just before AnimationState becomes Stoped.
        /// </summary>
        public event EventHandler AnimationStopExecuted;
        public event EventHandler AnimationPauseExecuted;
        /// <summary>
        /// The navigation commands only raise these events, under _lock; moving the current frame
        /// is up to the subscriber. FrameBack and FrameForward then refresh the time code from the
        /// new position.
        /// </summary>
        public event EventHandler FrameBackExecuted;
        public event EventHandler FrameForwardExecuted;
        public event EventHandler GoToStartExecuted;
        public event EventHandler GoToEndExecuted;
        /// <summary>
        /// Raised from OnCurrentFrameChanged, but only while the player is not playing, so frames
        /// that pass during playback do not raise it.
        /// </summary>
        public event EventHandler PreviewFrameChanged;
        /// <summary>
        /// Raised by OnVideoFormatChanged after the device preview has restarted at the new size,
        /// and before the format command runs on the sequence.
        /// </summary>
        public event EventHandler VideoFormatChanged;
        /// <summary>
        /// These are plain public delegate fields rather than events, so assigning one replaces any
        /// earlier handler; every call site checks them for null before invoking.
        /// </summary>
        public SequenceRestoreEventHandle OnSequenceRestore;
        public SequenceStoreEventHandle OnSequenceStore;
        
        /// <summary>
        /// Wires the low-disk-space observer, creates the transport commands and the nested player
        /// model, and hooks the smooth-motion slider. Temp paths and the command sequence are not
        /// created until Initialize.
        /// </summary>
        public StopMotionModel()
            : base()
        {
            // This localized prefix names the temporary AVI file in Initialize and fills an empty
            // stop-motion file name in SetDefaultImportFilesPrefix.
            _defaultItemsNamePrefix = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.NameSettings.StopMotionDefault");
            // The same observer's video and photo flags are read by ModelActionEnabled.
            _lowDiskSpaceObserver.VideoLowDiskSpaceChanged += OnLowDiskSpaceStateChanged;
            // Starting in Stoped means CanExecuteDeleteFrame allows deletion from the start.
            AnimationState = MediaState.Stoped;

            // FrameBack and FrameForward have their own can-execute checks, which need IsActive
            // and _isCommandCanExecute; the loop toggle is always enabled, and the other commands
            // share CanExecuteCommon.
            _CmdGoToStart = new AppFramework.WPF.ModelCommand(ExecuteGoToStart, CanExecuteCommon);
            _CmdFrameBack = new AppFramework.WPF.ModelCommand(ExecuteFrameBack, CanExecuteFrameBack);
            _CmdTogglePlay = new AppFramework.WPF.ModelCommand(ExecuteTogglePlay, CanExecuteCommon);
            _CmdAnimationPlay = new AppFramework.WPF.ModelCommand(ExecuteAnimationPlay, CanExecuteCommon);
            _CmdAnimationPause = new AppFramework.WPF.ModelCommand(ExecuteAnimationPause, CanExecuteCommon);
            _CmdAnimationStop = new AppFramework.WPF.ModelCommand(ExecuteAnimationStop, CanExecuteCommon);
            _CmdFrameForward = new AppFramework.WPF.ModelCommand(ExecuteFrameForward, CanExecuteFrameForward);
            _CmdGoToEnd = new AppFramework.WPF.ModelCommand(ExecuteGoToEnd, CanExecuteCommon);
            _CmdPlayLoopToggle = new AppFramework.WPF.ModelCommand(ExecutePlayLoopToggle, CanExecutePlayLoopToggle);
            
            // The player comes from the interface-to-type registry, so it can be null; in that
            // case the nested-model wiring below is skipped.
            _M_Player = AppFramework.ClassTypeImplementingInterface.CreateInstance<Api.IBasePlayerModel>();
            if (_M_Player != null)
            {
                // As a nested model it takes part in this model's lifetime, and its
                // PropertyChanged feeds PlayerPropertyChanged, which drives AnimationState.
                AddNestedModel(_M_Player as AppFramework.WPF.Model);
                _M_Player.PropertyChanged += PlayerPropertyChanged;
                _M_Player.ForceRescaleForPreview = true;
                // always use maxQuality for stop motion, for color ok
                _M_Player.PlaybackQualityMode = PlaybackQuality.Max;
            }
            ((AppFramework.ValuePropertyBase)_smoothMotionProperty).ChangeEvent += new AppFramework.ValuePropertyBase.ChangeEventHandler(OnSmoothValueChanged);
        }

        /// <summary>
        /// Prepares the temp capture folder, the frame-item worker thread, the AVI path, the
        /// current-frame hook, the default playback rate and the command sequence that
        /// ExecuteSmoothChange needs. It has to run before frames are captured or smoothing is
        /// applied.
        /// </summary>
        public override void Initialize(AppFramework.WPF.MVCInfo info)
        {
            base.Initialize(info);
            // Captured frames and the temporary AVI file live in a "StopMotion" folder under the
            // user's temp path.
            _tmpDir = Path.Combine(Path.GetTempPath(), "StopMotion");
            if (!Directory.Exists(_tmpDir))
            {
                Directory.CreateDirectory(_tmpDir);
            }
            // The worker started here is stopped by EndManagerThread in Shutdown.
            StopMotionFrameItem.StartManagerThread();
            // The AVI file sits inside the temp folder and is named with the localized prefix plus
            // .avi; the media file helper writes it at that path.
            _tmpAviFilePath = Path.Combine(_tmpDir, _defaultItemsNamePrefix + _videoFileExtension);
            _mediaFilesUtil.SetAviFilePath(_tmpAviFilePath);

            // Each current-frame change seeks the player to that frame's clip in-point through
            // OnCurrentFrameChanged; Shutdown removes the handler.
            CurrentFrameChanged += OnCurrentFrameChanged;

            // Playback starts at the first preset rate, 8 fps.
            PlaybackFramerate = PlaybackFramerates[0];

            // The command sequence delivers its notifications through the application dispatcher;
            // ExecuteSmoothChange runs its commands on it, and the store callbacks receive it.
            var cmdSeqMgr = AppFramework.PublicInterface.Get<AppFramework.ICommandSequenceManager>();
            CommandSequence = cmdSeqMgr.CreateCommandSequence("StopMotion Sequence", new AppFramework.WPF.WPFCommandNotificationDispatcher(Application.Current.Dispatcher));
        }

        public override string Description
        {
            get { return "StopMotion model"; }
        }

        /// <summary>
        /// Tears down in order: the frame-item worker, the command sequence and the frame hook
        /// first, then the player is paused before the document is closed, and the player hook is
        /// removed last before the base shutdown.
        /// </summary>
        public override bool Shutdown()
        {
            StopMotionFrameItem.EndManagerThread();
            CommandSequence = null;
            CurrentFrameChanged -= OnCurrentFrameChanged;

            if (_M_Player != null && _M_Player.Player != null)
            {
                _M_Player.Player.Pause();
            }

            if (_document != null)
            {
                CloseDocument();
            }

            if (_M_Player != null)
            {
                _M_Player.PropertyChanged -= PlayerPropertyChanged;
            }

            return base.Shutdown();
        }

        public override TaskMode TaskMode
        {
            get { return TaskMode.StopMotion; }
        }

        public override bool ModelActionEnabled
        {
            get
            {
                // Low disk space for either video or photos disables model actions; otherwise the
                // stored flag applies.
                if (_lowDiskSpaceObserver.VideoLowDiskSpace && _modelActionEnabled || 
                    _lowDiskSpaceObserver.PhotoLowDiskSpace && _modelActionEnabled)
                {
                    return false;
                }
                return _modelActionEnabled;
            }
        }

        /// <summary>
        /// Returns null when no frames exist. Otherwise the task is filled by AddImageImportItems,
        /// which also builds the _replaceList and _corpList that ImportSequence reads later.
        /// </summary>
        public override ImportTask GetImportTask()
        {
            if (_frames == null || _frames.Count == 0)
            {
                return null;
            }
            var task = new ImportTask();
            AddImageImportItems(task);
            return task;
        }

        public override void Activate(MediaDevice device)
        {
            base.Activate(device);
            // A session with no project open starts on a new, empty one. An open project's strip,
            // emptied on leaving (ClearData, queued), is rebuilt from it once that clear has run.
            if (Document == null)
            {
                InitialEnviroment();
            }
            else
            {
                _dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(RebuildFramesFromSequence));
            }
        }

        /// <summary>
        /// Raises the deactivating event and calls StopMotionFrameItem.Clear; a playing or paused
        /// animation is stopped, which raises AnimationStopExecuted, before the base class
        /// deactivates.
        /// </summary>
        public override void Deactivate()
        {
            FireDeactivatingEvent();
            StopMotionFrameItem.Clear();
            if (_animationState == MediaState.Playing || _animationState == MediaState.Paused)
            {
                StopAnimation();
            }
            base.Deactivate();
        }

        public override long GetDataRate()
        {
            // The data rate is the average frame file size times the video frame rate. With no
            // frames yet, the 35000-byte default gives 35000 * 30 = 1,050,000 bytes per second at
            // 30 fps.
            return (long)(AverageFrameFileSize * VideoFramerate);
        }

        /// <summary>
        /// Running totals behind AverageFrameFileSize; UpdateFrameFilesStatistics adds or subtracts
        /// one file at a time as frames are inserted or removed.
        /// </summary>
        private long _frameFilesSpaceBytes = 0;
        private int _currentFrameFilesCount = 0;
        private double AverageFrameFileSize
        {
            get
            {
                // With no recorded frames, a default size is returned so the estimate never
                // divides by zero.
                if (_currentFrameFilesCount == 0)
                {
                    return (double)_defaultFrameFileSize;
                }
                return (double)_frameFilesSpaceBytes / (double)_currentFrameFilesCount;
            }
        }

        /// <summary>
        /// Adds or subtracts one file's size and one count. For example, inserting files of 30000
        /// and 40000 bytes gives 70000 bytes over 2 files, an average of 35000; removing the
        /// 40000-byte file again leaves 30000 over 1. Only IOException is caught here; other
        /// exceptions from FileInfo reach the caller.
        /// </summary>
        private void UpdateFrameFilesStatistics(bool insertion, string updatedFrameFilePath)
        {
            long frameFileSize = 0;
            try
            {
                // If the size cannot be read, a 0-byte size is still counted, so the file count
                // stays in step with insertions and removals.
                frameFileSize = new FileInfo(updatedFrameFilePath).Length;
            }
            catch (IOException ex)
            {
                // {0} is the newline, so the exception type, message and stack trace each get
                // their own line in the trace.
                var message = string.Format("Cannot get frame file size{0}{1}{0}{2}{0}{3}{0}",
                    Environment.NewLine, ex.GetType().FullName, ex.Message, ex.StackTrace);
                DebugLog.Trace(DebugLog.UIUser, CyriRel.DebugLog.ErrorLevel, message);
            }
            if (insertion)
            {
                _frameFilesSpaceBytes += frameFileSize;
                _currentFrameFilesCount++;
            }
            else
            {
                _frameFilesSpaceBytes -= frameFileSize;
                _currentFrameFilesCount--;
            }
        }

        /// <summary>
        /// Estimates the import size for each file type: stills are the total size of the frame
        /// files, video is the scaled AVI size, and any other type counts as 0.
        /// </summary>
        public override long GetImportSize(AssetImportFileType itemType)
        {
            if (itemType == AssetImportFileType.PictureStill)
            {
                return _mediaFilesUtil.GetFramesTotalSize();
            }
            else if (itemType == AssetImportFileType.Video)
            {
                // The AVI size is scaled by VideoFramerate / PlaybackFramerate, both integers. For
                // example, with a 10 MB file, 30 fps video and 12 fps playback the estimate is 25
                // MB.
                return (_mediaFilesUtil.GetAviFileSize() * VideoFramerate / PlaybackFramerate);;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Sends a usage trace that pairs the import mode with the device name.
        /// </summary>
        public override void Report(DeviceReportInformation deviceInfo)
        {
            UEIPAdapter.Trace("Stop Motion - " + deviceInfo._ImportAsMode, "Import - " + deviceInfo._Name);
        }

        /// <summary>
        /// _fileIndex is incremented before use, so the first path is StopMotion(1) with the image
        /// extension, inside the temp folder, and later calls give 2, 3 and so on.
        /// </summary>
        protected override string GetNewFrameFilePath()
        {
            _fileIndex++;
            return Path.Combine(_tmpDir, "StopMotion(" + _fileIndex.ToString() + ")" + _imageFileExtension);
        }

        /// <summary>
        /// A bitmap that yields no thumbnail is dropped before a path is taken, so no file index is
        /// used up. Otherwise the frame is inserted right after the current one; for example, with
        /// frame 3 current it goes to position 4.
        /// </summary>
        protected override void AddNewFrame(System.Drawing.Bitmap source)
        {
            if (GrabFramesUtil.GetThumbnailFrame(source, _thumbnailDimensionRatio) == null)
            {
                return;
            }
            string frameFilePath = GetNewFrameFilePath();
            UpdateMediaFiles(source, frameFilePath, CurrentFrameIndex + 1, true);
        }

        /// <summary>
        /// Builds one FileItem per frame. Frames still in the temp folder get a unique import name
        /// and a ReplaceParam that later repoints their clip, and frames from the recognised camera
        /// names also get a crop. Frames outside the temp folder are listed in SavedFilePathList
        /// under their own path but are not enqueued.
        /// </summary>
        protected override void AddImageImportItems(ImportTask importTask)
        {
            // Both lists are rebuilt on every call, and ImportSequence reads them after the
            // import.
            _replaceList = new List<ReplaceParam>();
            _corpList = new List<DealCropParam>();
            var track = Sequence.GetTrack(1);
            if (track == null)
            {
                return;
            }
            SavedFilePathList = new List<string>();
            importTask.SwitchToProjectBin = true;
            // The tag is the project file name without its extension; for example,
            // ...\Holiday.axps gives Holiday.
            importTask.TagName = Path.GetFileNameWithoutExtension(_saveProjectPath);
            ImportSettings settings = GetImportSettings();
            settings.CurrentCollection = null;
            settings.AddProjectName = true;
            // The names are shared across the loop, so two frames in one import never get the same
            // target name, even before either file has been written.
            var usedNameList = new List<string>();
            // This is null when the selected item is not a PinnacleDevice, and then both camera
            // branches are skipped.
            var pinnacleDevice = ((MediaDevice)_device).SelectedItem as PinnacleDevice;
            foreach (FrameItem frame in Frames)
            {
                string originalFilePath = frame.FilePath;
                string importFilePath = originalFilePath;
                bool needsCrop = false;
                // Pictures from these camera names are imported from a per-brand subfolder next to
                // the captured file, and they get a fit-to-frame crop.
                if (pinnacleDevice != null && ((MediaDevice)pinnacleDevice).Name.Contains(DSLRDevice._canonDevie))
                {
                    importFilePath = Path.Combine(Path.GetDirectoryName(originalFilePath), "Canon", Path.GetFileName(originalFilePath));
                    needsCrop = true;
                }
                else if (pinnacleDevice != null && DSLRDevice._nikonDevice.Contains(((MediaDevice)pinnacleDevice).Name))
                {
                    importFilePath = Path.Combine(Path.GetDirectoryName(originalFilePath), "Nikon", Path.GetFileName(originalFilePath));
                    needsCrop = true;
                }
                // The FileItem reads the possibly redirected path, while the import name is worked
                // out from the original path, whose folder decides whether renaming applies.
                var fileItem = new FileItem(importFilePath, (MediaDevice)_device, settings);
                string newFileName;
                // A false result means the frame is not in the temp folder: its path is kept as it
                // is and it is not enqueued.
                if (!GetImportFileName(originalFilePath, usedNameList, fileItem, out newFileName))
                {
                    SavedFilePathList.Add(originalFilePath);
                }
                else
                {
                    SavedFilePathList.Add(newFileName);
                    fileItem.SpecifyFileName = Path.GetFileName(newFileName);
                    importTask.Enqueue(fileItem);
                    var stopMotionFrame = frame as StopMotionFrameItem;
                    // The clip at ClipIndex, starting at ClipIn, is later pointed at newFileName
                    // by the replace command in ImportSequence.
                    var replaceParam = new ReplaceParam()
                    {
                        newFileName = newFileName,
                        nClipIndex = Convert.ToInt32(stopMotionFrame.ClipIndex),
                        tRecIn = stopMotionFrame.ClipIn
                    };
                    _replaceList.Add(replaceParam);
                    // The crop is added only when the frame can read its size from the import
                    // path.
                    if (needsCrop && stopMotionFrame.InitSize(importFilePath))
                    {
                        var cropParam = new DealCropParam();
                        bool isStandard = JohanssonTools.VideoFormatPresets.IsStandard(VideoFormat);
                        double multiple = stopMotionFrame.GetFitMultiple(isStandard);
                        cropParam.ClipIndex = stopMotionFrame.ClipIndex;
                        // The fit multiple is converted to a percentage for the size action.
                        cropParam.Actions = GetMotifySizeAction(multiple * 100.0);
                        // The crop effect covers the whole duration of the clip on track 1.
                        cropParam.EffectDuration = track.GetDuration(stopMotionFrame.ClipIndex);
                        _corpList.Add(cropParam);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the selected frames' positions in Frames, not their clip indexes, and deletes
        /// them with one command. Frames itself changes later, in DeleteFrame, when the document
        /// reports the removed clips.
        /// </summary>
        public override void RemoveSelectedFrames()
        {
            lock (_lock)
            {
                var deleteList = new List<int>();
                foreach (FrameItem frame in SelectedItems)
                {
                    deleteList.Add(Frames.IndexOf(frame));
                }
                var command = CreateCommand<ISequenceStopMotionDeleteFrame>();
                command.DeleteList = deleteList;
                command.SetSequence(Sequence.ObjectId);
                command.SetEditMode(SequenceEditMode.Scratch);
                ExecuteCommand(command, false, false);
            }
        }

        /// <summary>
        /// Guarded by CanExecuteDeleteFrame, so it does nothing unless the animation is Stoped; it
        /// then waits while the state is Preparing before the base removal runs under _lock.
        /// </summary>
        public override void RemoveCurrentFrame()
        {
            if (CanExecuteDeleteFrame(null))
            {
                lock (_lock)
                {
                    WaitUntilVideoFilePreparing();
                    base.RemoveCurrentFrame();
                }
            }
        }

        /// <summary>
        /// Switching smoothing on or off reapplies the smooth command synchronously to every
        /// picture clip.
        /// </summary>
        public bool IsSmoothMode
        {
            get { return _isSmoothMode; }
            set 
            {
                if (_isSmoothMode != value)
                {
                    _isSmoothMode = value;
                    ExecuteSmoothChange(false);
                    OnPropertyChanged("IsSmoothMode");
                }
            }
        }

        public GrabFrameDevice Device
        {
            get { return _device; }
        }

        public int AfState
        {
            get { return _afState; }
            set 
            {
                if (_afState != value)
                {
                    _afState = value;
                    // Autofocus and manual focus exclude each other: setting one to 1 resets the
                    // other to 0. The cross-assignment stops recursing because the other setter
                    // returns early when its value is unchanged.
                    MfState = _afState == 1 ? 0 : MfState;
                    OnPropertyChanged("AfState");
                }
            }
        }

        public int MfState
        {
            get { return _mfState; }
            set
            {
                if (_mfState != value)
                {
                    _mfState = value;
                    AfState = _mfState == 1 ? 0 : AfState;
                    OnPropertyChanged("MfState");
                }
            }
        }

        public int ShowFocus
        {
            get { return _showFocus; }
            set
            {
                if (_showFocus != value)
                {
                    _showFocus = value;
                    OnPropertyChanged("ShowFocus");
                }
            }
        }

        /// <summary>
        /// Read by ImportProject: when true, the saved project is opened in the editor, and the
        /// flag is cleared.
        /// </summary>
        public bool EditInTimeLine { get; set; }

        /// <summary>
        /// The settings model is looked up through the parent ImportModel on every access. It is
        /// null when the parent is not an ImportModel, and then VideoFormat and FramesPerImage fall
        /// back to defaults.
        /// </summary>
        private StopMotionSettingsModel StopMotionSettingsModel
        {
            get
            {
                ImportModel parent = ParentModel as ImportModel;
                if (parent == null)
                {
                    return null;
                }
                return parent.FindModel(typeof(StopMotionSettingsModel)) as StopMotionSettingsModel;
            }
        }

        /// <summary>
        /// Falls back to a default-constructed VideoFormat when no settings model is found; most
        /// time calculations here use its FrameLength.
        /// </summary>
        public VideoFormat VideoFormat
        {
            get
            {
                StopMotionSettingsModel settings = StopMotionSettingsModel;
                if (settings != null)
                {
                    return settings.VideoFormat;
                }
                return new VideoFormat();
            }
        }

        /// <summary>
        /// The number of video frames each picture lasts; it is 2 when no settings model is found.
        /// </summary>
        public int FramesPerImage
        {
            get
            {
                StopMotionSettingsModel settings = StopMotionSettingsModel;
                if (settings != null)
                {
                    return settings.ImageDuration;
                }
                return 2;
            }
        }

        public IDocument Document
        {
            get { return _document; }
            set 
            {
                // Assigning the current document again does nothing, so the change handler is
                // never attached twice.
                if (_document == value) return;
                // The player's document is detached before the old document is closed, so the
                // player never holds a closed document.
                if (_document != null)
                {
                    if (M_Player != null)
                    {
                        M_Player.SetDocument(null);
                    }
                    CloseDocument();
                }
                _document = value;
                if (_document != null)
                {
                    // Only the new document is hooked here; CloseDocument unhooks the old one, so
                    // at most one document feeds OnDocumentChanged.
                    _document.Changed += OnDocumentChanged;
                }

                // Always set the new document (value) on the player.
                // This method takes care of setting a null document if
                // the new document isn't valid for playing. But, more
                // importantly, it also takes care of raising the
                // PropertyChanged for the Document property on the
                // player and having all needed bindings updated.
                if (M_Player != null)
                {
                    // The player is given the new value even when it is null, so its own Document
                    // bindings always refresh.
                    M_Player.SetDocument(value);
                }
            }
        }

        public virtual AppFramework.WPF.IView InlayView
        {
            get { return _inlayView; }
            set
            {
                if (_inlayView != value)
                {
                    _inlayView = value;
                }
            }
        }

        /// <summary>
        /// Plain storage with no notification. Callers set it from GetSequence right after changing
        /// Document, and most commands here target Sequence.ObjectId.
        /// </summary>
        public ISequence Sequence
        {
            get { return _sequence; }
            set { _sequence = value; }
        }

        public Api.IBasePlayerModel M_Player
        {
            get { return _M_Player; }
        }

        /// <summary>
        /// Derived only from the player: Playing while it plays, otherwise Stoped, which includes
        /// the case of no player.
        /// </summary>
        public MediaState PreviewState
        {
            get
            {
                if (M_Player == null || !M_Player.IsPlaying)
                {
                    return MediaState.Stoped;
                }
                return MediaState.Playing;
            }
        }

        /// <summary>
        /// A change refreshes the delete command's availability, because CanExecuteDeleteFrame
        /// allows deletion only in Stoped.
        /// </summary>
        public MediaState AnimationState
        {
            get { return _animationState; }
            set
            {
                if (_animationState != value)
                {
                    _animationState = value;
                    _CmdDeleteFrame.OnCanExecuteChanged();
                    OnPropertyChanged("AnimationState");
                }
            }
        }

        /// <summary>
        /// Holds 0 or 1; ExecutePlayLoopToggle flips it, and ExecuteTogglePlay resets it to 0 when
        /// pausing.
        /// </summary>
        public int PlayLoopState
        {
            get { return _playLoopState; }
            set
            {
                if (_playLoopState != value)
                {
                    _playLoopState = value;
                    OnPropertyChanged("PlayLoopState");
                }
            }
        }
        /// <summary>
        /// Shared by GetFrameTimeCode, which passes it seconds and a frame rate to get the time
        /// string.
        /// </summary>
        AppFramework.WPF.ValueConverterSecondsToTime sec2timecover = new AppFramework.WPF.ValueConverterSecondsToTime();

        /// <summary>
        /// The playback rates offered to the view; Initialize applies the first one.
        /// </summary>
        public ObservableCollection<int> PlaybackFramerates
        {
            get { return _playbackFramerates; }
            set 
            { 
                _playbackFramerates = value; 
            }
        }
        
        /// <summary>
        /// The capture rate used for the data-rate and AVI-size estimates. SetVideoFramerate writes
        /// the backing field directly, so that path raises neither the data-rate event nor this
        /// notification.
        /// </summary>
        public int VideoFramerate
        {
            get { return _framesPerSecond; }
            set 
            {
                if (_framesPerSecond != value)
                {
                    _framesPerSecond = value;
                    FireDataRateChangedEvent();
                    OnPropertyChanged("VideoFramerate");
                }
            }
        }

        /// <summary>
        /// A change recomputes the media duration and the time codes, then raises the data-rate
        /// event, because GetImportSize divides by this rate.
        /// </summary>
        public int PlaybackFramerate
        {
            get { return _playbackFramerate; }
            set
            {
                if (_playbackFramerate != value)
                {
                    _playbackFramerate = value;
                    UpdatePlaybackValues();
                    FireDataRateChangedEvent();
                    OnPropertyChanged("PlaybackFramerate");
                }
            }
        }

        public ICommand CmdPlayLoopToggle
        {
            get { return _CmdPlayLoopToggle; }
        }

        /// <summary>
        /// The value is mirrored into the preview control's second image. Notification is sent only
        /// while _isNotifyCurrentFramePath is set, but the control is updated either way.
        /// </summary>
        public string Current2FramePath
        {
            get 
            {
                return _current2FramePath;
            }
            set
            {
                if (_current2FramePath != value)
                {
                    _current2FramePath = value;
                    if (_isNotifyCurrentFramePath)
                    {
                        OnPropertyChanged("Current2FramePath");
                    }
                    if (_framePreviewControl != null)
                    {
                        _framePreviewControl.ImagePath2 = value;
                    }
                }
            }
        }

        /// <summary>
        /// The same pattern as Current2FramePath, for the preview control's third image.
        /// </summary>
        public string Current3FramePath
        {
            get 
            {
                return _current3FramePath;
            }
            set 
            {
                if (_current3FramePath != value)
                {
                    _current3FramePath = value;
                    if (_isNotifyCurrentFramePath)
                    {
                        OnPropertyChanged("Current3FramePath");
                    }
                    if (_framePreviewControl != null)
                    {
                        _framePreviewControl.ImagePath3 = value;
                    }
                }
            }
        }

        public string TmpAviFilePath
        {
            get { return _tmpAviFilePath; }
        }

        public bool IsDeviceControllable
        {
            get
            {
                // Sets availability of Controller panel
                if (CurrentPinnacleDevice.CaptureType == CaptureDeviceType.Camera)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Set only by UpdateMediaDuration; it notifies even when the text has not changed.
        /// </summary>
        public string MediaDuration
        {
            get { return _mediaDuration; }
            set
            {
                _mediaDuration = value;
                OnPropertyChanged("MediaDuration");
            }
        }

        public Size FitPeview(Size size)
        {
            // The preview is fitted to 4:3 for standard formats and 16:9 otherwise, keeping
            // whichever side is limiting. A 1000x500 area at 4:3 becomes about 667x500.
            double ratio = 4.0 / 3.0;
            if (!JohanssonTools.VideoFormatPresets.IsStandard(VideoFormat))
            {
                ratio = 16.0 / 9.0;
            }
            // Comparing width over height with the ratio decides which side limits. For example, a
            // 400x600 area at 16:9 keeps the width of 400 and gets a height of 225.
            if (size.Width / size.Height > ratio)
            {
                size.Width = size.Height * ratio;
            }
            else
            {
                size.Height = size.Width / ratio;
            }
            return size;
        }

        public void FrameItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            StopMotionFrameItem item = sender as StopMotionFrameItem;
            if (item == null) return;
            if (e.PropertyName == "Thumbnail")
            {
                // The list position is compared with _firstCurrentFrameIndex, the position of the
                // frame shown in the main preview slot.
                var index = Frames.IndexOf(item);
                if (index < 0 || index >= Frames.Count())
                {
                    return;
                }
                // The current frame's own thumbnail always refreshes; the two frames before it
                // refresh only in live mode, where they are shown as earlier previews.
                if (index == _firstCurrentFrameIndex)
                {
                    _framePreviewControl.Thumbnail1 = item.Thumbnail;
                    return;
                }
                else if (_isLiveMode)
                {
                    if (index == _firstCurrentFrameIndex - 1)
                    {
                        _framePreviewControl.Thumbnail2 = item.Thumbnail;
                    }
                    else if (index == _firstCurrentFrameIndex - 2)
                    {
                        _framePreviewControl.Thumbnail3 = item.Thumbnail;
                    }
                }
            }
        }

        /// <summary>
        /// The horizontal offset and the viewport width are used directly as frame positions. With
        /// offset 20 and width 8, UpdateThumbnail loads frames 17 to 28 and UpdateFrame refreshes
        /// frames 20 to 28.
        /// </summary>
        public void OnListBoxScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            _scrollViewCurrentValue = Convert.ToInt32(e.HorizontalOffset);
            _viewportWidth = Convert.ToInt32(e.ViewportWidth);
            UpdateThumbnail();
            UpdateFrame();
        }

        /// <summary>
        /// Runs the same checks as the first half of OnSaveClick, with the messages optional: it
        /// rejects an invalid project name, asks before overwriting a different existing file, and
        /// checks that the target can be written. On success it can move _saveProjectPath to the
        /// new name.
        /// </summary>
        public bool CanSave(bool notifyErr = true)
        {
            string dstName;
            if (!GetSaveProjectName(out dstName))
            {
                if (notifyErr)
                {
                    AppFramework.WPF.BraverenMessageBox.Show(AppFramework.WPF.StringTranslator.GetString("MNS.MovieEditor.SaveMovieErrorIllegalName")
                                                         + AppFramework.WPF.StringTranslator.GetString("MNS.MovieEditor.Characters"),
                                                         AppFramework.WPF.StringTranslator.GetString("MNS.MovieEditor.SaveMovieErrorCaption")
                                                         , MessageBoxButton.OK, MessageBoxImage.Error);
                }
                return false;
            }
            if (_saveProjectPath != dstName)
            {
                // With notifyErr false, the overwrite question is skipped and only the write check
                // decides.
                if (notifyErr && File.Exists(dstName) && MessageBoxResult.OK
                        != AppFramework.WPF.BraverenMessageBox.Show(Application.Current.MainWindow,
                                                                dstName + " " + AppFramework.WPF.StringTranslator.GetString("MNS.MovieEditor.ConfirmSaveMsg"),
                                                                AppFramework.WPF.StringTranslator.GetString("MNS.MovieEditor.ConfirmSave"),
                                                                MessageBoxButton.OKCancel))
                {
                    return false;
                }
                if (!CanSaveToPath(dstName))
                {
                    if (notifyErr)
                    {
                        AppFramework.WPF.BraverenMessageBox.Show(dstName + " " + AppFramework.WPF.StringTranslator.GetString("MNS.MovieEditor.AlreadyOpenInOtherPlace"),
                                                AppFramework.WPF.StringTranslator.GetString("MNS.MovieEditor.SaveMovieErrorCaption")
                                                , MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    return false;
                }
                _saveProjectPath = dstName;
            }
            return true;
        }
        /// <summary>
        /// True only when a document manager exists and does not already have this file open;
        /// without a manager the project counts as not openable.
        /// </summary>
        bool CanOpenStopMotionProject(string projectName){
           IDocumentManager docmng= PublicInterface.Get<IDocumentManager>();
           if (docmng != null && !docmng.IsDocumentOpen(projectName))
               return true;
           else
               return false;
        }
       /// <summary>
       /// Opens at once when the file is not open; otherwise it signals the end of the asset
       /// selection change and tries once more from a timer.
       /// </summary>
       public void OpenProject(string ProjectName,bool isIgnoreWarnMessageBox = false)
        {
            if(CanOpenStopMotionProject(ProjectName))
                OpenStopMotionProject(ProjectName, isIgnoreWarnMessageBox);
            else{
                IAssetMessageTransceiver trans = PublicInterface.Get<IAssetMessageTransceiver>();
                trans.TriggerSelectionChangeEnded();
                // The path and flag are kept in fields because the timer callback has no other way
                // to receive them; a second call before the tick overwrites them.
                _tmpDucumentPath = ProjectName;
                _isIgnoreWarnMessageBox = isIgnoreWarnMessageBox;
                // When the project is already open, the open is retried once the application is
                // idle, after about 0.5 s. The tick handler stops the timer, so only one retry
                // happens.
                DispatcherTimer WaitOpenTimer = new DispatcherTimer(TimeSpan.FromSeconds(0.5), DispatcherPriority.ApplicationIdle, OpenStopMotionProjectTick, Dispatcher.CurrentDispatcher);
            }
        }

        private string _tmpDucumentPath = string.Empty;
        private bool _isIgnoreWarnMessageBox = false;
        /// <summary>
        /// Stops its own timer first, so it runs once, then either opens the project or shows the
        /// cannot-open error if the file is still open.
        /// </summary>
        void OpenStopMotionProjectTick(object sender, EventArgs e)
        {
             (sender as DispatcherTimer).Stop();
             if(CanOpenStopMotionProject(_tmpDucumentPath))
             {
                OpenStopMotionProject(_tmpDucumentPath, _isIgnoreWarnMessageBox);
             }
             else
             {
                 var caption = AppFramework.WPF.StringTranslator.GetString("ImportComponent.Stopmotion.Error.Caption");
                 string infoMsg = AppFramework.WPF.StringTranslator.GetString("ImportComponent.Stopmotion.CannotOpenProject");
                 AppFramework.WPF.BraverenMessageBox.Show(Application.Current.MainWindow, infoMsg, caption, MessageBoxButton.OK, MessageBoxImage.Error);
             }
            
        }

        /// <summary>
        /// Reopening the project already being edited does nothing. Otherwise the project is copied
        /// to the temp folder and opened from there, the control panel is pointed at the original's
        /// folder and name, the current document is closed, and the new sequence is restored and
        /// mirrored into Frames.
        /// </summary>
        private void OpenStopMotionProject(string ProjectName, bool isIgnoreWarnMessageBox)
        {
            if (_saveProjectPath == ProjectName)
            {
                return;
            }

            // The project is opened from a copy in the temp folder, so the document manager never
            // holds the user's file open. Any earlier copy with the same name is replaced first.
            var tmpProjectName = Path.Combine(Path.GetTempPath(), Path.GetFileName(ProjectName));
            if (File.Exists(tmpProjectName))
            {
                File.Delete(tmpProjectName);
            }
            File.Copy(ProjectName, tmpProjectName);
            var newDocId = OpenDocFile(tmpProjectName);
            // uint.MaxValue is the invalid id that OpenDocFile returns when no document manager is
            // available.
            if (newDocId == uint.MaxValue)
            {
                var caption = AppFramework.WPF.StringTranslator.GetString("ImportComponent.Stopmotion.Error.Caption");
                string infoMsg = AppFramework.WPF.StringTranslator.GetString("ImportComponent.Stopmotion.CannotOpenProject");
                AppFramework.WPF.BraverenMessageBox.Show(Application.Current.MainWindow, infoMsg, caption, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The warning is shown only after the copy has opened successfully.
            if (!isIgnoreWarnMessageBox)
            {
                var caption2 = AppFramework.WPF.StringTranslator.GetString("ImportComponent.Stopmotion.Warn.Caption");
                string infoMsg2 = AppFramework.WPF.StringTranslator.GetString("ImportComponent.Stopmotion.Warnmsg");

                AppFramework.WPF.BraverenMessageBox.Show(Application.Current.MainWindow, infoMsg2, caption2, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // The control panel is given the user's original folder and file name, not the temp
            // copy's.
            ImportControlPanelAdapter.Instance.StopMotionTargetProjectPath = Path.GetDirectoryName(ProjectName);
            ImportControlPanelAdapter.Instance.StopMotionTargetProjectSubfolderType = Braveren.NGStudio.Api.Import.ImportManagement.SubfolderType.Root;
            ImportControlPanelAdapter.Instance.StopMotionProjectName = Path.GetFileNameWithoutExtension(ProjectName);
            if (Document != null)
            {
                // Closing here leaves _document null, so the Document setter below only attaches
                // the new document.
                CloseDocument();
            }
            var docMng = PublicInterface.Get<IDocumentManager>();
            if (docMng == null)
            {
                // Returning here, after the old document was closed, leaves the model without a
                // document.
                return;
            }
            var document = docMng.GetDocument(newDocId);
            if (document == null)
            {
                return;
            }
            // _saveProjectPath holds the user's path, not the temp copy, so CanSave and
            // OnSaveClick treat it as the current target.
            _saveProjectPath = ProjectName;
            Document = document;
            // The player's end is set to infinity so playback is not limited by an earlier
            // document's length.
            M_Player.Player.End = MTime.PInfinity;
            M_Player.EndPos = MTime.PInfinity;
            Sequence = GetSequence(Document);
            if (OnSequenceRestore != null)
            {
                OnSequenceRestore(Document,Sequence);
            }
            RebuildFramesFromSequence();
        }

        /// <summary>
        /// Both durations are ignored: any image-duration change reapplies smoothing
        /// asynchronously, because FramesPerImage sets the transition and clip lengths.
        /// </summary>
        public void OnImageDurationChanged(double imageduration, double preduration)
        {
            ExecuteSmoothChange(true);
        }
        /// <summary>
        /// Needs both a document and a sequence. It restarts the device preview at the new capture
        /// size, notifies listeners, applies the format to the sequence, then reapplies smoothing
        /// with the new frame length.
        /// </summary>
        public void OnVideoFormatChanged(VideoFormat videoformat, VideoFormat oldValue)
        {
            if (Document == null || Sequence == null)
            {
                return;
            }
            if (CurrentPinnacleDevice != null)
            {
                CurrentPinnacleDevice.Stop();
                SetDeviceSize();
                CurrentPinnacleDevice.StartPreview();
            }
            if (VideoFormatChanged != null)
            {
                VideoFormatChanged(this,  null);
            }
            ISetVideoFormatCommand command = CreateCommand<ISetVideoFormatCommand>();
            command.VideoFormat = videoformat;
            command.SetObject(Sequence.ObjectId);
            ExecuteCommand(command, false, false);   
            // Each duration is FramesPerImage times a format's frame length; for example, 2 frames
            // of 0.04 s give 0.08 s.
            OnImageDurationChanged((double)(((MTime)(double)FramesPerImage) * videoformat.FrameLength), (double)(((MTime)(double)FramesPerImage) * oldValue.FrameLength));
        }
        /// <summary>
        /// Backing field for IsSmoothMode; InitialEnviroment resets it directly, without running
        /// the smooth command.
        /// </summary>
        private bool _isSmoothMode = false;
        /// <summary>
        /// Under _saveLock, validates the name and target the way CanSave does, copies temp frames
        /// out to the import folder, relinks their clips with one replace command, and writes the
        /// project through SaveTmpDocument. It returns early while _isSaving is set.
        /// </summary>
        public void OnSaveClick()
        {
            lock (_saveLock)
            {
                if (_isSaving)
                {
                    return;
                }
                string dstName;
                if (!GetSaveProjectName(out dstName))
                {
                    AppFramework.WPF.BraverenMessageBox.Show(AppFramework.WPF.StringTranslator.GetString("MNS.MovieEditor.SaveMovieErrorIllegalName")
                                                         + AppFramework.WPF.StringTranslator.GetString("MNS.MovieEditor.Characters"),
                                                         AppFramework.WPF.StringTranslator.GetString("MNS.MovieEditor.SaveMovieErrorCaption")
                                                         , MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                if (_saveProjectPath != dstName)
                {
                    if (File.Exists(dstName) && MessageBoxResult.OK
                        != AppFramework.WPF.BraverenMessageBox.Show(Application.Current.MainWindow,
                                                                dstName + " " + AppFramework.WPF.StringTranslator.GetString("MNS.MovieEditor.ConfirmSaveMsg"),
                                                                AppFramework.WPF.StringTranslator.GetString("MNS.MovieEditor.ConfirmSave"),
                                                                MessageBoxButton.OKCancel))
                    {
                        return;
                    }
                    if (!CanSaveToPath(dstName))
                    {
                        AppFramework.WPF.BraverenMessageBox.Show(dstName + " " + AppFramework.WPF.StringTranslator.GetString("MNS.MovieEditor.AlreadyOpenInOtherPlace"),
                                                AppFramework.WPF.StringTranslator.GetString("MNS.MovieEditor.SaveMovieErrorCaption")
                                                , MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    _saveProjectPath = dstName;
                }
                List<ReplaceParam> replaceList;
                // Also fills SavedFilePathList, which SaveTmpDocument adds to the project bin.
                CopyCaptureFiles(out replaceList);
                var command = CreateCommand<ISequenceStopMotionReplaceClip>();
                command.FrameLenth = (double)VideoFormat.FrameLength;
                command.ImageDuration = FramesPerImage;
                command.ReplaceList = replaceList;
                command.SetSequence(Sequence.ObjectId);
                command.SetEditMode(SequenceEditMode.Scratch);
                if (replaceList.Count > 0)
                {
                    // The change handler is detached while the replace runs so that this model's
                    // own edit does not rebuild Frames mid-save. The loop polls Refresh until it
                    // returns a change list, then the handler is attached again.
                    Document.Changed -= OnDocumentChanged;
                    ExecuteCommand(command, false, false);
                    List<ObjectChangedInfo> changeInfos = null;
                    // This polls every 100 ms and has no timeout, so it runs until Refresh returns
                    // a non-null list.
                    while (changeInfos == null)
                    {
                        changeInfos = Document.Refresh();
                        Thread.Sleep(100);
                    }
                    Document.Changed += OnDocumentChanged;
                }
               // This runs even when nothing needed relinking, so a project whose frames were all
               // saved before is still written.
               SaveTmpDocument();
            }
        }

        /// <summary>
        /// Finishes an import on the UI thread. It makes sure a document exists, registers the
        /// renamed files, applies the crops, relinks the clips to the imported files, then saves
        /// the project and resets. It relies on the _replaceList and _corpList built by
        /// AddImageImportItems.
        /// </summary>
        public void ImportSequence()
        {
            if (_dispatcher.CheckAccess())
            {
                if (Document == null)
                {
                    var DocMng = PublicInterface.Get<IDocumentManager>();
                    // When the document was closed, the file that RemoveImageRecord stored is
                    // opened again.
                    uint documentId = DocMng.OpenDocument(Path.Combine(Path.GetTempPath(), "saveTempFile.axps"), false);
                    Document = DocMng.GetDocument(documentId);
                    Sequence = GetSequence(Document);
                }

                // Every renamed import file is registered in the asset database before the replace
                // command points clips at it.
                foreach (var single in _replaceList)
                {
                    CheckAndInsertFileToDb(single.newFileName, true); 
                }
                // Clearing the list keeps these files out of the record removal in
                // RemoveImageRecord.
                ImportFileList.Clear();
                if (_corpList.Count() != 0)
                {
                   // As in save, document notifications are suspended while the crop runs, and the
                   // loop waits for Refresh to report it before continuing.
                   Document.Changed -= OnDocumentChanged;
                   // Crops run before the replace, using the clip indexes recorded from the
                   // captured frames.
                   Executecrop(_corpList);   
                   List<ObjectChangedInfo> cropChangeInfos = null;
                   while (cropChangeInfos == null)
                   {
                       cropChangeInfos = Document.Refresh();
                       Thread.Sleep(100);
                   }
                   Document.Changed += OnDocumentChanged;
                }

                if (_replaceList.Count() != 0)
                {
                    Document.Changed -= OnDocumentChanged;
                    var command = CreateCommand<ISequenceStopMotionReplaceClip>();
                    command.FrameLenth = (double)VideoFormat.FrameLength;
                    command.ImageDuration = FramesPerImage;
                    command.ReplaceList = _replaceList;
                    command.SetSequence(Sequence.ObjectId);
                    command.SetEditMode(SequenceEditMode.Scratch);
                    ExecuteCommand(command, false, false);
                    // Unlike the save and crop waits, this one checks Refresh once before the
                    // first sleep.
                    List<ObjectChangedInfo> replaceChangeInfos = Document.Refresh();
                    while (replaceChangeInfos == null)
                    {
                        Thread.Sleep(100);
                        replaceChangeInfos = Document.Refresh();
                    }
                    Document.Changed += OnDocumentChanged;
                }

                ImportProject();
                return;
            }
            // Calls from other threads are queued to the UI dispatcher at Send priority, so the
            // document and command work only ever runs on the UI thread.
            _dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new System.Action(ImportSequence));
        }

        /// <summary>
        /// Registers every given file in the database, tagged into the latest-import collection,
        /// and inserts them all after the current frame with one command. If any file fails to
        /// import, the method returns before inserting anything, and the files already registered
        /// stay in the database.
        /// </summary>
        public void ImportFile(string[] fileNames)
        {
            int curFrameIndex = CurrentFrameIndex;
            foreach (string file in fileNames)
            {
                bool isSucceed = CheckAndInsertFileToDb(file, true, true);
                if (isSucceed == false)
                {
                    return;
                }
            }

            var command = CreateCommand<ISequenceStopMotionInsertFrame>();
            // The files go after the current frame; for example, they start at position 5 when
            // frame 4 is current.
            command.nPos = curFrameIndex + 1;
            command.FrameLenth = (double)VideoFormat.FrameLength;
            command.FramesPerImage = FramesPerImage;
            command.SetSequence(Sequence.ObjectId);
            command.SetEditMode(SequenceEditMode.Scratch);
            command.FileList = fileNames;
            ExecuteCommand(command, false, false);
            return;
        }

        /// <summary>
        /// Checked by OnSaveClick and OnDocumentChangedUIThread; SaveTmpDocument clears it.
        /// </summary>
        private bool _isSaving = false;
        /// <summary>
        /// Holds the document copy only while SaveTmpDocument writes it.
        /// </summary>
        private IDocument _tmpSaveDocument = null;
        /// <summary>
        /// Leaves the current session: a filled copy of the document is stored to a fixed temp file
        /// that ImportSequence can reopen, the document is closed, the model switches back to live
        /// mode, and the database records of files in ImportFileList are removed.
        /// </summary>
        public void RemoveImageRecord()
        {
            if (Document != null)
            {
                var DocMng = PublicInterface.Get<IDocumentManager>();
                uint copyDocId = DocMng.CopyDocument(Document.DocumentId);
                IDocument copyDoc = DocMng.GetDocument(copyDocId);
                if (OnSequenceStore != null)
                {
                    OnSequenceStore(copyDoc,GetSequence(copyDoc),CommandSequence);
                }
                copyDoc.Refresh();
                DocMng.SaveDocument(copyDocId, Path.Combine(Path.GetTempPath(), "saveTempFile.axps"), false ,true ,false);
                DocMng.CloseDocument(copyDocId);
                CloseDocument();
            }

            // The event is raised only if a handler is attached and live mode was off; with no
            // handler, _isLiveMode stays unchanged.
            if (LiveModeChanging != null && !_isLiveMode)
            {
                _isLiveMode = true;
                LiveModeChanging(this, EventArgs.Empty);
            }
            // Record removal runs only while the temp folder exists and both database services are
            // available.
            if (Directory.Exists(_tmpDir))
            {
                var query = PublicInterface.Get<IAssetDbQuery>();
                var assetdb = PublicInterface.Get<IAssetDb>();
                if (query != null && assetdb != null)
                {
                    foreach (var fileName in ImportFileList)
                    {
                        RemoveRecord(query, assetdb, fileName);
                    }
                    ImportFileList.Clear();
                }
            }
        }
        
       /// <summary>
       /// Creates a one-track sequence document at a fixed temp path, using the current video
       /// format and 44.1 kHz mono float audio, and returns it without making it Document.
       /// </summary>
       private IDocument CreateTempMovie()
        {
            var docMgr = AppFramework.PublicInterface.Get<IDocumentManager>();
            if (docMgr == null)
            {
                return null;
            }

            var format = new AudioFormat
            {
                AudioType = AudioType.Float,
                Channels = Routings.Mono,
                SamplesPerSecond = 44100
            };

            // Forcing a JohanssonTools loading because JohanssonTools need to be loaded
            // for the VideoFormat property
            var pixieHandler = AppFramework.PublicInterface.Get<JohanssonTools.IPixieHandler>();
            uint nrTracks = 1;
            string tempFilename = Path.Combine(Path.GetTempPath(), "StopMotionSaveTemp.AXP");
            uint docid = docMgr.NewSequenceDocument(nrTracks, VideoFormat, format, tempFilename);
            return docMgr.GetDocument(docid);
        }

       /// <summary>
       /// Like CreateTempMovie but with two tracks, and the new document becomes Document.
       /// RebuildFramesFromSequence needs at least two tracks and reads the frames from track 1.
       /// </summary>
       private void CreateEmptyMovie()
       {
           var docMgr = AppFramework.PublicInterface.Get<IDocumentManager>();
           if (docMgr == null)
           {
               return;
           }

           var format = new AudioFormat
           {
               AudioType = AudioType.Float,
               Channels = Routings.Mono,
               SamplesPerSecond = 44100
           };

           // Forcing a JohanssonTools loading because JohanssonTools need to be loaded
           // for the VideoFormat property
           var pixieHandler = AppFramework.PublicInterface.Get<JohanssonTools.IPixieHandler>();
           uint nrTracks = 2;
           string tempFilename = Path.Combine(Path.GetTempPath(), "StopMotionTemp.AXP");
           uint docid = docMgr.NewSequenceDocument(nrTracks, VideoFormat, format, tempFilename);
           Document = docMgr.GetDocument(docid);
       }

        /// <summary>
        /// Opens in recovery mode when no editor manager is available, otherwise as its
        /// IsRecoveryMode says. It returns uint.MaxValue when there is no document manager.
        /// </summary>
        protected uint OpenDocFile(string fileName)
        {
            var docMgr = AppFramework.PublicInterface.Get<IDocumentManager>();
            if (docMgr != null)
            {
                var openRecovery = true;
                var editorMgr = PublicInterface.Get<Api.IEditorModelManager>();
                if (editorMgr != null)
                {
                    openRecovery = editorMgr.IsRecoveryMode;
                }
                return docMgr.OpenDocument(fileName, openRecovery);
            }
            return uint.MaxValue; // invalid id
        }

        /// <summary>
        /// Unhooks, closes and forgets the document. The player and Sequence are not touched, so
        /// Sequence keeps the closed document's sequence until a caller assigns a new one.
        /// </summary>
        public void CloseDocument()
        {
            if (_document != null)
            {
                _document.Changed -= OnDocumentChanged;
                var docMgr = AppFramework.PublicInterface.Get<IDocumentManager>();
                if (docMgr != null)
                {
                    docMgr.CloseDocument(_document.DocumentId);
                }
                _document = null;
            }
        }

        public void SetCurrentFrame(double relativePosition)
        {
            if (Frames.Count == 0)
            {
                return;
            }
            // relativePosition is expected to be in [0, 1]. It maps onto frame indexes 0 to Count
            // - 1; with 11 frames, 0.5 selects index 5. Values outside that range would index past
            // the list.
            int frameIndex = (int)Math.Round((Frames.Count - 1) * relativePosition);
            // Writes the backing field rather than CurrentFrame, so whatever the CurrentFrame
            // setter does is skipped.
            _currentFrame = Frames[frameIndex];
        }

        /// <summary>
        /// True when any frame's path contains the temp folder path, compared case-insensitively;
        /// an empty strip gives false.
        /// </summary>
        public bool ContainTemporaryFile()
        {
            foreach (var frame in Frames)
            {
                if (frame.FilePath.ToLower().Contains(_tmpDir.ToLower()))
                {
                    return true;
                }
            }
            return false;
        }
      
        /// <summary>
        /// Builds a crop for one clip. The multiple is passed to the size action as it is, while
        /// AddImageImportItems multiplies by 100 first.
        /// </summary>
        public void DealCorp(double multiple, uint clipIndex, bool bUpdateLonely)
        {
            if (!_dispatcher.CheckAccess())
            {
                // Calls from other threads are reposted to the UI dispatcher with the same
                // arguments.
                _dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<double, uint, bool>(DealCorp), multiple, clipIndex, bUpdateLonely);
                return;
            }

            var track = Sequence.GetTrack(1);
            if (track == null)
            {
                return;
            }
            DealCropParam param = new DealCropParam();
            param.ClipIndex = clipIndex;
            param.Actions = GetMotifySizeAction(multiple);
            param.EffectDuration = track.GetDuration(clipIndex);
            // Unless the update is requested on its own, the crop is queued and applied together
            // with others during the next thumbnail update.
            if (!bUpdateLonely)
            {
                _cropParamList.Add(param);
                return;
            }             
           
           List<DealCropParam> MotifyList = new List<DealCropParam>();
           MotifyList.Add(param);
           Executecrop(MotifyList);
                     
        }

        /// <summary>
        /// Together with IsActive, this gates the frame back and frame forward commands.
        /// </summary>
        bool _isCommandCanExecute = true;

        void ExecutePlayLoopToggle(object param)
        {
            // This toggles between 0 and 1.
            PlayLoopState = (PlayLoopState == 0) ? 1 : 0;
        }

        bool CanExecutePlayLoopToggle(object param)
        {
            return true;
        }

        #region Commands executed

        /// <summary>
        /// Each command setter in this region casts its value to ModelCommand, so assigning an
        /// ICommand of another type throws InvalidCastException.
        /// </summary>
        public ICommand CmdGoToStart
        {
            get
            {
                return _CmdGoToStart;
            }
            set
            {
                _CmdGoToStart = (AppFramework.WPF.ModelCommand)value;
            }
        }

        public ICommand CmdFrameBack
        {
            get
            {
                return _CmdFrameBack;
            }
            set
            {
                _CmdFrameBack = (AppFramework.WPF.ModelCommand)value;
            }
        }

        public ICommand CmdTogglePlay
        {
            get
            {
                return _CmdTogglePlay;
            }
            set
            {
                _CmdTogglePlay = (AppFramework.WPF.ModelCommand)value;
            }
        }

        public ICommand CmdAnimationPlay
        {
            get
            {
                return _CmdAnimationPlay;
            }
            set
            {
                _CmdAnimationPlay = (AppFramework.WPF.ModelCommand)value;
            }
        }

        public ICommand CmdAnimationPause
        {
            get
            {
                return _CmdAnimationPause;
            }
            set
            {
                _CmdAnimationPause = (AppFramework.WPF.ModelCommand)value;
            }
        }

        public ICommand CmdAnimationStop
        {
            get
            {
                return _CmdAnimationStop;
            }
            set
            {
                _CmdAnimationStop = (AppFramework.WPF.ModelCommand)value;
            }
        }

        public ICommand CmdFrameForward
        {
            get
            {
                return _CmdFrameForward;
            }
            set
            {
                _CmdFrameForward = (AppFramework.WPF.ModelCommand)value;
            }
        }

        public ICommand CmdGoToEnd
        {
            get
            {
                return _CmdGoToEnd;
            }
            set
            {
                _CmdGoToEnd = (AppFramework.WPF.ModelCommand)value;
            }
        }

        /// <summary>
        /// Only raises GoToStartExecuted under _lock; unlike frame back and forward, it does not
        /// refresh the time code here.
        /// </summary>
        void ExecuteGoToStart(object param)
        {
            lock (_lock)
            {
                if (GoToStartExecuted != null)
                {
                    GoToStartExecuted(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The subscriber moves the frame, and the time code is then refreshed from the new
        /// CurrentFrameIndex, still under _lock.
        /// </summary>
        void ExecuteFrameBack(object param)
        {
            lock (_lock)
            {
                if (FrameBackExecuted != null)
                {
                    FrameBackExecuted(this, EventArgs.Empty);
                }
                UpdateCurrentFrameTimecode();
            }
        }

        bool CanExecuteFrameBack(object param)
        {
            return IsActive && _isCommandCanExecute;
        }

        /// <summary>
        /// Decides from the player alone, so it relies on a player being present.
        /// </summary>
        void ExecuteTogglePlay(object param)
        {
            if (M_Player.IsPlaying)
            {
                // Pausing from the toggle also turns looping off.
                PlayLoopState = 0;
                Pause();
            }
            else
            {
                Play();
            }
        }

        void ExecuteAnimationPlay(object param)
        {
            Play();
        }

        void ExecuteAnimationPause(object param)
        {
            Pause();
        }       

        /// <summary>
        /// Starts only when there are frames and a current frame, and the animation is neither
        /// Playing nor Preparing. AnimationState itself changes later, when the player's IsPlaying
        /// notification reaches PlayerPropertyChanged.
        /// </summary>
        void Play()
        {
            if (_frames.Count > 0 && _currentFrame != null && 
                _animationState != MediaState.Playing && _animationState != MediaState.Preparing)
            {
                // A current frame that is no longer in the list yields -1, and nothing is played.
                int currentFrameIndex = _frames.IndexOf(_currentFrame);
                if (currentFrameIndex < 0 || currentFrameIndex > _frames.Count - 1)
                {
                    return;
                }
                // When playback starts on the last frame it restarts from 0; otherwise it starts
                // at the current clip's in-point.
                double startPosition = (currentFrameIndex == _frames.Count - 1) ? 0 : CurrentFrame.ClipIn;
                M_Player.Player.Seek(startPosition, false);
                M_Player.Play();
            }
        }

        /// <summary>
        /// AnimationState is not changed here; PlayerPropertyChanged moves it from Playing to
        /// Paused when IsPlaying drops.
        /// </summary>
        void Pause()
        {
            if (M_Player.IsPlaying)
            {
                M_Player.Player.Pause();
                UpdateCurrentFrameTimecode();
            }
        }
        
        /// <summary>
        /// Acts only from Playing or Paused. It does not call the player: it raises
        /// AnimationStopExecuted, sets Stoped and refreshes the time code.
        /// </summary>
        void ExecuteAnimationStop(object param)
        {
            if (_animationState == MediaState.Playing || _animationState == MediaState.Paused)
            {
                StopAnimation();
                UpdateCurrentFrameTimecode();
            }
        }

        void ExecuteFrameForward(object param)
        {
            lock (_lock)
            {
                if (FrameForwardExecuted != null)
                {
                    FrameForwardExecuted(this, EventArgs.Empty);
                }
                UpdateCurrentFrameTimecode();
            }
        }

        bool CanExecuteFrameForward(object param)
        {
            return IsActive && _isCommandCanExecute;
        }

        /// <summary>
        /// Only raises GoToEndExecuted under _lock; no time code refresh follows.
        /// </summary>
        void ExecuteGoToEnd(object param)
        {
            lock (_lock)
            {
                if (GoToEndExecuted != null)
                {
                    GoToEndExecuted(this, EventArgs.Empty);
                }
            }

        }

        #endregion // Commands executed

        /// <summary>
        /// Resets to a new, empty project: an empty two-track document and its sequence, a fresh
        /// project name and save path, the frame rate, time code and duration, the format applied
        /// to the new sequence, smoothing off at 50, and an empty strip.
        /// </summary>
        private void InitialEnviroment()
        {
            _saveProjectPath = string.Empty;
            CreateEmptyMovie();
            Sequence = GetSequence(Document);
            ImportControlPanelAdapter.Instance.ResetNewStopMotionProjectName();
            // The path is worked out after the name reset, so it uses the new default name; if
            // that name cannot be used, the out parameter leaves the path empty.
            GetSaveProjectName(out _saveProjectPath);
            UpdateCurrentFrameTimecode();
            SetVideoFramerate();
            UpdateMediaDuration();
            // Passing the same format as old and new still restarts the device preview and applies
            // the format and smoothing to the new sequence.
            OnVideoFormatChanged(VideoFormat, VideoFormat);
            // The change handler is detached while the default value of 50 is restored, so the
            // reset does not run a smoothing command.
            _isSmoothMode = false;
            ((AppFramework.ValuePropertyBase)SmoothMotionProperty).ChangeEvent -= new AppFramework.ValuePropertyBase.ChangeEventHandler(OnSmoothValueChanged);           
            SmoothMotionProperty.Value = 50;
            ((AppFramework.ValuePropertyBase)SmoothMotionProperty).ChangeEvent += new AppFramework.ValuePropertyBase.ChangeEventHandler(OnSmoothValueChanged);           
            Frames.Clear();
        }
        /// <summary>
        /// Slider value that ExecuteSmoothChange turns into the window-size action;
        /// InitialEnviroment restores it to 50.
        /// </summary>
        private AppFramework.ValuePropertyDouble _smoothMotionProperty = new AppFramework.ValuePropertyDouble(
                                                        "SmoothMotionProperty",
                                                        AppFramework.WPF.StringTranslator.GetString("EditorComponents.Import.GlobalSettings.TargetDrive.TargetDriveControl.AmountSliderTooltip"),
                                                        50,
                                                        100,
                                                        50,
                                                        true);  
     
       public AppFramework.ValuePropertyDouble SmoothMotionProperty
       {
            get { return _smoothMotionProperty; }
       }
      
        /// <summary>
        /// Collects the clip indexes of track-1 clips whose database type is Picture, then sends
        /// one accumulate-mode smooth command with the slider value, the on/off flag and the
        /// per-image transition and clip lengths. With issimulate true it runs asynchronously, as
        /// during slider drags and image-duration changes.
        /// </summary>
        private void ExecuteSmoothChange(bool issimulate = false)
        {
            var typeRegistry = PublicInterface.Get<IAssetTypeRegistry>();
            if ((Document == null) || (Sequence == null) || (typeRegistry == null))
            {
                return;
            }
            var track = Sequence.GetTrack(1);
            if (track == null)
            {
                return;
            }
            var ImageIdList = new List<int>();
            for (int nIndex = 0; nIndex < Frames.Count(); nIndex++)
            {
                // A clip that is missing at this index, or has no Picture record, is left out of
                // the list.
                IBaseClip clip = track.GetClip((Frames[nIndex] as StopMotionFrameItem).ClipIndex);
                if (clip != null)
                {
                    var dObj = GetClipDbObject(clip);
                    if (dObj != null && dObj.Record.AssetType == typeRegistry.GetTypeIdByName("Picture"))
                    {
                        ImageIdList.Add(Convert.ToInt32((Frames[nIndex] as StopMotionFrameItem).ClipIndex));

                    }
                }
            }

            var effId = new Guid("{92983A6D-9BFE-4753-96A4-1C7A633EC8EB}");
            var property = new Guid("{82D6B5F7-65F2-40FF-916C-0F66BECA114F}");
            var odOpId = new Guid("{75ABB1DB-4AAC-405F-BF38-75CE41F08E50}");
            
            var winCommand = CreateCommand<ISequenceStopMotionSmoothCommand>();
            winCommand.SetSequence(Sequence.ObjectId);
            winCommand.SetEditMode(SequenceEditMode.Accumulate);         
            // Keys within one frame length of each other are snapped together.
            winCommand.KeySnapTolerance = VideoFormat.FrameLength;
            winCommand.SmoothEffect = new OperatorId(effId, property, odOpId);
            winCommand.DoSmooth = IsSmoothMode;
            winCommand.Action = GetMotifyWinSizeAction(SmoothMotionProperty.Value);
            winCommand.FrameLenth = VideoFormat.FrameLength;
            // With smoothing on, each image's FramesPerImage is split into a transition of
            // FramesPerImage/2 frames (integer division) and a clip of the remainder, so the two
            // still add up to FramesPerImage; e.g. 5 frames per image gives a 2-frame transition
            // and a 3-frame clip. With smoothing off the transition is zero and the clip covers
            // all FramesPerImage frames.
            winCommand.TransitionDuration = IsSmoothMode ? (double)(FramesPerImage / 2)*(MTime)VideoFormat.FrameLength : (MTime)0;
            // At 25 fps with 5 frames per image, smoothing on gives a 0.08 s transition and a 0.12
            // s clip; smoothing off gives one 0.2 s clip.
            winCommand.ClipDuration = IsSmoothMode ? (double)(FramesPerImage - FramesPerImage / 2) * (MTime)VideoFormat.FrameLength : (MTime)(double)FramesPerImage * (MTime)VideoFormat.FrameLength;
            winCommand.ImageList = ImageIdList;
            // The command runs only if the command sequence can lock its context; otherwise this
            // change is skipped.
            if (CommandSequence.TryLockContext(winCommand))
            {
                if (!issimulate)
                {
                    CommandSequence.Execute(winCommand);
                }
                else {
                    CommandSequence.ExecuteAsync(winCommand, null, null);                   
                }
            }
        }

        private void OnSmoothValueChanged(AppFramework.ValuePropertyBase sender, string propertyName)
        {
            // While the slider is dragging (Changing is true) the command runs asynchronously; a
            // final synchronous run happens when dragging ends.
            if(propertyName == "Value")
                ExecuteSmoothChange(SmoothMotionProperty.Changing);
            else  if (propertyName == "Changing")
            {
                if (SmoothMotionProperty.Changing == false)
                   ExecuteSmoothChange(SmoothMotionProperty.Changing);
            }
        }

        /// <summary>
        /// Applies every crop entry in one scratch-mode command on the sequence, with keys snapped
        /// within one frame length.
        /// </summary>
        private void Executecrop(List<DealCropParam> list)
        {
            var command = CreateCommand<ISequenceStopMotionDealCropCommand>();
            command.SetSequence(Sequence.ObjectId);
            command.SetEditMode(SequenceEditMode.Scratch);
            command.Params = list;
            command.KeySnapTolerance = VideoFormat.FrameLength;
            command.Property = JohanssonTools.BraverenStudio.PropertyEffectID;
            ExecuteCommand(command, false, false);
        }
        /// <summary>
        /// Builds two actions that share one keyframe at time zero, holding the value as a ratio,
        /// for parameters 3 and 4, so both get the same value.
        /// </summary>
        private OperatorInterpolationAction[] GetMotifySizeAction(double value)
        {
            ParameterValue mValue = new TypedParameterValue<double>(ParameterType.RatioDouble, value);
            List<OperatorInterpolationAction> mOpList = new List<OperatorInterpolationAction>();
            var point = new ParameterPoint(mValue, MTime.Zero);
            var key = new Keyframe(point);

            OperatorInterpolationAction Xaction = new OperatorInterpolationAction()
            {
                key = key,
                ParameterID = 3,
                type = OperatorInterpolationActionType.ParameterValueChanged
            };
            OperatorInterpolationAction Yaction = new OperatorInterpolationAction()
            {
                key = key,
                ParameterID = 4,
                type = OperatorInterpolationActionType.ParameterValueChanged
            };
            mOpList.Add(Xaction);
            mOpList.Add(Yaction);
            return mOpList.ToArray();
        }

        /// <summary>
        /// Same keyframe shape as GetMotifySizeAction, but a single action for parameter 102.
        /// </summary>
        private OperatorInterpolationAction[] GetMotifyWinSizeAction(double value)
        {
            ParameterValue mValue = new TypedParameterValue<double>(ParameterType.RatioDouble, value);
            var point = new ParameterPoint(mValue, MTime.Zero);
            var key = new Keyframe(point);

            OperatorInterpolationAction Zaction = new OperatorInterpolationAction()
            {
                key = key,
                ParameterID = 102,
                type = OperatorInterpolationActionType.ParameterValueChanged
            };
            List<OperatorInterpolationAction> mOpList = new List<OperatorInterpolationAction>();
            mOpList.Add(Zaction);
            return mOpList.ToArray();
        }
        /// <summary>
        /// Returns false when there is no document manager. Otherwise the result of the .tmp test
        /// save decides, unless an existing file at the path fails to reopen.
        /// </summary>
        private bool CanSaveToPath(string path)
        {
            var docMgr = AppFramework.PublicInterface.Get<IDocumentManager>();
            if (docMgr == null)
            {
                return false;
            }
            var copyDocId = docMgr.CopyDocument(Document.DocumentId);
            // A copy of the document is saved to path + ".tmp" to test that the folder is
            // writable. An existing file at path must also reopen, or it is treated as locked.
            bool ret = docMgr.SaveDocument(copyDocId, path + ".tmp", false, true, true);
            docMgr.CloseDocument(copyDocId); // cleanup
            // Try opening the file to see if it is locked
            if (File.Exists(path))
            {
                copyDocId = docMgr.OpenDocument(path, false);
                if (copyDocId == uint.MaxValue)
                {
                    return false;
                }
                docMgr.CloseDocument(copyDocId);
            }
            return ret;
        }

        /// <summary>
        /// Returns Guid.Empty for a null clip or for a clip that does not expose IMediaExtern.
        /// </summary>
        private Guid GetClipMediaGuid(IBaseClip clip)
        {
            if (clip != null)
            {
                var extern1 = ((IQueryInterface)clip).As<IMediaExtern>();
                if (extern1 != null)
                {
                    return extern1.MediaGuid;
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Maps a clip to its asset database object through the clip's media GUID; returns null
        /// when there is no query service.
        /// </summary>
        private Braveren.PinnacleServices.AssetDb.IDbObject GetClipDbObject(IBaseClip clip)
        {
            var assetDb = PublicInterface.Get<Braveren.PinnacleServices.AssetDb.IAssetDbQuery>();
            if (assetDb == null)
            {
                return null;
            }
            var mediaGuid = GetClipMediaGuid(clip);
            return assetDb.GetDbObject(mediaGuid);
        }

         /// <summary>
         /// For each frame whose file is gone, asks the user for a replacement in a dialog filtered
         /// to video and picture extensions, then relinks all chosen files with one replace
         /// command. The command is sent even when the list is empty.
         /// </summary>
         private void ResolveMissingMedia()
        {
            var filter = new StringBuilder(1024);
            filter.Append(Braveren.LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportItemAssetType/Unknown"));
            // Builds one filter entry: the localized label, then all video and picture extensions,
            // with commas turned into semicolons, which separate the patterns of one dialog filter
            // entry.
            filter.AppendFormat("|{0};{1}",
                Braveren.NGStudio.EditorComponents.Import.Browser.FileExtHelper.Instance.VideoExtensionsString.Replace(',', ';'),
                Braveren.NGStudio.EditorComponents.Import.Browser.FileExtHelper.Instance.PictureExtensionsString.Replace(',', ';'));
            var replaceList = new List<ReplaceParam>();
            for (int i = 0; i < Frames.Count; i++)
            {
                var framePath = Frames[i].FilePath;
                if (!File.Exists(framePath))
                {
                    var openFileDialog = new System.Windows.Forms.OpenFileDialog();
                    string dialogTitle = AppFramework.WPF.StringTranslator.GetString("MissingMedia.RelinkWindowDialogTitle");
                    string path = framePath;
                    openFileDialog.InitialDirectory = Path.GetDirectoryName(path);
                    // The title capitalizes only the first character of the path, for example the
                    // drive letter.
                    openFileDialog.Title = string.Format("{0}: {1}", dialogTitle, char.ToUpper(path[0]) + path.Substring(1));
                    openFileDialog.FileName = Path.GetFileName(path);
                    openFileDialog.Filter = filter.ToString();
                    var result = openFileDialog.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.Cancel)
                    {
                        // Cancel stops relinking at this frame; replacements already chosen are
                        // still applied.
                        break;
                    }
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        var param = new ReplaceParam() {
                            nClipIndex = Convert.ToInt32((Frames[i] as StopMotionFrameItem).ClipIndex ),
                            newFileName = openFileDialog.FileName,
                            tRecIn = (Frames[i] as StopMotionFrameItem).ClipIn
                        };
                        replaceList.Add(param);
                    }
                }
            }
            var command = CreateCommand<ISequenceStopMotionReplaceClip>();
            command.FrameLenth = (double)VideoFormat.FrameLength;
            command.ImageDuration = FramesPerImage;
            command.ReplaceList = replaceList;
            command.SetSequence(Sequence.ObjectId);
            command.SetEditMode(SequenceEditMode.Scratch);
            ExecuteCommand(command, false, false);
        }
        /// <summary>
        /// Rebuilds Frames from track 1 of Sequence, one StopMotionFrameItem per non-audio clip,
        /// keyed by its clip index. It then selects the first frame, offers to relink missing
        /// files, raises the update events, enables model actions when frames exist and recomputes
        /// the duration.
        /// </summary>
        private void RebuildFramesFromSequence()
        {
            var typeRegistry = PublicInterface.Get<IAssetTypeRegistry>();
            Frames.Clear();
            // A document with fewer than two tracks is not rebuilt; frames come from track 1, and
            // non-audio clips are counted as frames.
            if (Sequence.GetTrackCount() < 2 || typeRegistry == null)
            {
                return;
            }
            var track = Sequence.GetTrack(1);
            var trackCount = track.GetClipCount();
            bool hasMissingMedia = false;
            for (uint index = 0; index < trackCount; index++)
            {
                // Clips without a database object are skipped, so a frame's position in Frames and
                // its ClipIndex can differ; DeleteFrame and MoveFrameIndex match on ClipIndex for
                // that reason.
                var clip = track.GetClip(index);
                var dObj = GetClipDbObject(clip);
                if (dObj != null && dObj.Record.AssetType != typeRegistry.GetTypeIdByName("Audio"))
                {
                    Frames.Add(new StopMotionFrameItem(index, this,_CmdDeleteFrame));
                    // The database stores paths with forward slashes; they are converted before
                    // checking that the file exists.
                    if (!File.Exists(((dObj.Record) as Braveren.PinnacleServices.AssetDb.DbFileRecord).FullPath.Replace('/','\\')))
                    {
                        hasMissingMedia = true;
                    }
                }
            }
            
            if (Frames.Count > 0)
            {
                CurrentFrame = Frames[0];
                _firstCurrentFrameIndex = 0;
            }
            if (hasMissingMedia)
            {
                if (AppFramework.WPF.BraverenMessageBox.Show(Application.Current.MainWindow, AppFramework.WPF.StringTranslator.GetString("MissingMedia.OpenedDocumentRelinkSuggestionText"), AppFramework.WPF.StringTranslator.GetString("MissingMedia.OpenedDocumentRelinkNotificationCaption"), MessageBoxButton.YesNo, MessageBoxImage.Warning,MessageBoxResult.Yes).Equals(MessageBoxResult.Yes))
                {
                    ResolveMissingMedia();
                }
            }
            FireFramesUpdatedEvent();
            FireImportSizeChangedEvent();
            ChangeModelActionState(Frames.Count > 0);
            if (Frames.Count > 0)
            {
                CurrentFrame = Frames[0];
                _firstCurrentFrameIndex = 0;
            }
            UpdateMediaDuration();
        }

        /// <summary>
        /// Sets one frame's Duration in seconds. It returns false for a position past the end or
        /// when there is no media import service.
        /// </summary>
        private bool ResetFrameDuration(int nIndex)
        {
            if (nIndex >= Frames.Count)
            {
                return false;
            }
            Api.IMediaImportAccess mediaImportInterface = AppFramework.PublicInterface.Get<Api.IMediaImportAccess>();
            if (mediaImportInterface == null)
            {
                return false;
            }
            var mediaObj = mediaImportInterface.GetMediaObjectForFile(Frames[nIndex].FilePath);
            double duration;
            if (!mediaObj.Duration.IsAssigned || mediaObj.Duration.IsInfinity)
            {
                // Pictures without a finite duration get FramesPerImage frame lengths; timed media
                // is rounded to whole frames.
                duration = (double)((MTime)(double)FramesPerImage * VideoFormat.FrameLength); // default duration of a image.
            }
            else
            {
                // Timed media is rounded to whole frames; for example, 1.01 s at 0.04 s per frame
                // is 25.25 frames, rounded to 25, giving 1.0 s.
                double frameCount = (double)(mediaObj.Duration / VideoFormat.FrameLength);
                duration = (double)(VideoFormat.FrameLength * (MTime)(double)Convert.ToInt32(frameCount));
            }
            Frames[nIndex].Duration = duration;
            return true;
        }

        /// <summary>
        /// Applies the per-frame reset to every frame; the results are ignored.
        /// </summary>
        private void ResetFrameDuration()
        {
            for (int i = 0; i < Frames.Count; i++)
            {
                ResetFrameDuration(i);
            }
        }

        /// <summary>
        /// Works out where saved pictures go: the picture folder, then a subfolder chosen by type
        /// (the import subfolder for Root, the custom suffix for Custom, a four-digit year with
        /// two-digit month and day for DateDaily, year and month for DateMonthly), then the trimmed
        /// project name. Any other type leaves the base empty, so the result is just the project
        /// name.
        /// </summary>
        private string GetFolderName()
        {
            var folder = string.Empty;
            ImportSettings settings = GetImportSettings();
            // With no import settings the folder is empty.
            if (settings == null)
            {
                return folder;
            }
            folder = settings.PictureFolder;
            string folderSuffix = settings.PictureSubfolder;
            string importFolder = string.Empty;
            switch (settings.PictureSubfolderType)
            {
                case Braveren.NGStudio.Api.Import.ImportManagement.SubfolderType.Root:
                    importFolder = folder;
                    string subfolder = settings.ImportSubfolder;
                    if (!string.IsNullOrEmpty(subfolder))
                    {
                        importFolder = Path.Combine(importFolder, subfolder);
                    }
                    break;
                case Braveren.NGStudio.Api.Import.ImportManagement.SubfolderType.Custom:
                    importFolder = folder;
                    if (!string.IsNullOrEmpty(folderSuffix))
                    {
                        importFolder = Path.Combine(folder, folderSuffix);
                    }
                    break;
                case Braveren.NGStudio.Api.Import.ImportManagement.SubfolderType.DateDaily:
                    var today = DateTime.Today;
                    var todaySubfolder = string.Format("{0:d4}-{1:d2}-{2:d2}", today.Year, today.Month, today.Day);
                    importFolder = Path.Combine(folder, todaySubfolder);

                    break;
                case Braveren.NGStudio.Api.Import.ImportManagement.SubfolderType.DateMonthly:
                    var yearMonth = DateTime.Today;
                    var yearMonthSubfolder = string.Format("{0:d4}-{1:d2}", yearMonth.Year, yearMonth.Month);
                    importFolder = Path.Combine(folder, yearMonthSubfolder);
                    break;
                default:
                    break;
            }
            // The folder path to store the project file;
            importFolder = Path.Combine(importFolder, settings.StopMotionProjectName.Trim());
            return importFolder;
        }

     
        /// <summary>
        /// Only files already on disk are checked, so each name is unique at the moment of the
        /// call; CopyCaptureFiles copies each file before it asks for the next name.
        /// </summary>
        private string GetTargetFileName(string directoryName)
        {
            var settings = GetImportSettings();
            int index = 0;
            string targetFile = Path.Combine(directoryName, settings.Filename + ".jpg");
            // Names are made unique with a three-digit suffix: name.jpg, then name_001.jpg,
            // name_002.jpg and so on.
            while (File.Exists(targetFile))
            {
                targetFile = Path.Combine(directoryName, settings.Filename + "_" + string.Format("{0:D3}", ++index) + ".jpg");
            }
            return targetFile;
        }

        /// <summary>
        /// For each frame in the temp folder, copies its file to the next free name in the import
        /// folder, registers the copy in the database without adding it to ImportFileList, and
        /// records a ReplaceParam that relinks the clip. Every frame's final path goes into
        /// SavedFilePathList for the project bin.
        /// </summary>
        private void CopyCaptureFiles(out List<ReplaceParam> replaceList)
        {
            SavedFilePathList = new List<string>();
            replaceList = new List<ReplaceParam>();
            string folderName = GetFolderName();
            // The folder is created even when no frame needs copying.
            if (!Directory.Exists(folderName))
            {
                Directory.CreateDirectory(folderName);
            }
            foreach (var frame in Frames)
            {
                var stopMotionFrame = frame as StopMotionFrameItem;
                if (stopMotionFrame != null)
                {
                    var file = frame.FilePath;
                    // Only frames still in the temp capture folder (matched case-insensitively)
                    // are copied out and relinked; frames that are already saved are dropped from
                    // the list of import files, so they are not removed as temporary records.
                    if (file.ToLower().Contains(_tmpDir.ToLower()))
                    {
                        var targetFile = GetTargetFileName(folderName);
                        File.Copy(file, targetFile);
                        file = targetFile;
                        CheckAndInsertFileToDb(file, false);
                        var param = new ReplaceParam()
                        {
                            nClipIndex = Convert.ToInt32(stopMotionFrame.ClipIndex),
                            newFileName = file,
                            tRecIn = stopMotionFrame.ClipIn
                        };
                        replaceList.Add(param);
                    }
                    else
                    {
                        ImportFileList.Remove(file);
                    }
                    SavedFilePathList.Add(file);
                }
            }
        }

        /// <summary>
        /// The target folder is the FileItem's still-picture media path, and the base name comes
        /// from its settings, with the original extension kept. For example, with the name Shot and
        /// Shot.jpg already present, the first free pick is Shot_001.jpg.
        /// </summary>
        bool GetImportFileName(string OrigionFileName, List<string> UsedNameList, FileItem fileItem, out string NewFileName)
        {
            var MediaFolder = fileItem.GetMediaFilePath(AssetImportFileType.PictureStill);
            var realFolder = Path.GetDirectoryName(OrigionFileName);
            NewFileName = string.Empty;
            // Only frames whose folder is exactly the temp folder get a new import name; any other
            // file is kept under its own path.
            if (realFolder.ToLower() != _tmpDir.ToLower())
            {
                return false;
            }
            var ext = Path.GetExtension(OrigionFileName);
            int index = 0;
            var importFile = Path.Combine(MediaFolder, fileItem.Settings.Filename + ext);
            // A name is taken if a file already has it or if an earlier frame in this import
            // claimed it.
            while (UsedNameList.Contains(importFile) || File.Exists(importFile))
            {
                importFile = Path.Combine(MediaFolder, fileItem.Settings.Filename + "_" + string.Format("{0:D3}", ++index) + ext);
            }
            UsedNameList.Add(importFile);
            NewFileName = importFile;
            return true;
        }

        /// <summary>
        /// Saves a copy of the document, after OnSequenceStore has filled it, through a
        /// save-document command that marks it as a stop-motion project asset and overwrites an
        /// existing file. The copy is then closed, and the command's result is returned; without a
        /// document manager the result is false.
        /// </summary>
        bool SaveDocument(string FileName)
        {
            var DocMng = PublicInterface.Get<IDocumentManager>();
            if (DocMng != null)
            {
                var copyDocId = DocMng.CopyDocument(Document.DocumentId);
                IDocument copyDoc = DocMng.GetDocument(copyDocId);
                if (OnSequenceStore != null)
                {
                    OnSequenceStore(copyDoc, GetSequence(copyDoc), CommandSequence);
                }
                copyDoc.Refresh();
                var command = CreateCommand<Braveren.PinnacleServices.Commands.Documents.ISaveDocumentCommand>();
                command.Overwrite = File.Exists(FileName);
                command.DocumentId = copyDoc.DocumentId;
                command.FilePath = FileName;
                command.ProjectAssetTypeId = JohanssonTools.AssetDbHelper.GetTypeId("StopMotionProject");
                bool ret = ExecuteCommand(command,false,false);
                DocMng.CloseDocument(copyDoc.DocumentId);
                return ret;
            }
            return false;
        }

        /// <summary>
        /// Removes the database record matching the file path, if one is found; otherwise nothing
        /// changes.
        /// </summary>
        private void RemoveRecord(Braveren.PinnacleServices.AssetDb.IAssetDbQuery query, Braveren.PinnacleServices.AssetDb.IAssetDb assetdb, string FileName)
        {
            var filePattern = new Braveren.PinnacleServices.AssetDb.DbFileRecordKeyPattern(FileName);
            uint objectID;
            bool ret = query.FindRecord(filePattern, out objectID);
            if (ret)
            {
                assetdb.RemoveRecord(objectID);
            }
        }

        /// <summary>
        /// Imports a file into the asset database. When isFindRecord is set and a record already
        /// exists, it reports success without touching ImportFileList. A new import can be tagged
        /// into the latest-import collection, and it is added once to ImportFileList when
        /// addToImportFileList is set. Returns false only when the import itself fails.
        /// </summary>
        private bool CheckAndInsertFileToDb(string fileName, bool addToImportFileList = true, bool addToLastImportCollection = false, bool isFindRecord = true)
        {
            var query = PublicInterface.Get<Braveren.PinnacleServices.AssetDb.IAssetDbQuery>();
            var filePattern = new Braveren.PinnacleServices.AssetDb.DbFileRecordKeyPattern(fileName);
            uint objectID;
            if (isFindRecord && query.FindRecord(filePattern, out objectID))
            {
                return true;
            }
            var assetDbImport = PublicInterface.Get<IAssetDbImport>();

            Braveren.PinnacleServices.AssetDb.DbFileRecord fileRecord = null;
            var importInfo = new Braveren.PinnacleServices.AssetWatcherService.ImportInfo();
            var tags = importInfo.GetSystemTags(Braveren.PinnacleServices.AssetDb.SystemTagsClass.Collection);
            if (addToLastImportCollection)
            {
                tags.Add(AppFramework.WPF.StringTranslator.GetString("ANG.LatestImportCollectionName"));
            }
            if (!assetDbImport.ImportFile(fileName, true, importInfo, ref fileRecord))
            {
                return false;
            }
            if (addToImportFileList && !ImportFileList.Contains(fileName))
            {
                ImportFileList.Add(fileName);
            }

            return true;
        }

        /// <summary>
        /// Going live only pauses a playing player.
        /// </summary>
        private void SwitchToLiveMode()
        {
            if (M_Player.IsPlaying)
            {
                M_Player.Player.Pause();
            }
        }

        /// <summary>
        /// Leaving live mode seeks a stopped player to the current frame's in-point, or to 0 when
        /// there is no current frame.
        /// </summary>
        private void SwitchToFileMode()
        {
            if (!M_Player.IsPlaying)
            {
                M_Player.Player.Seek(CurrentFrame == null ? 0.0 : CurrentFrame.ClipIn, false);
            }
        }

        /// <summary>
        /// Builds the full project path: the panel's project folder, a subfolder chosen by type,
        /// and the settings' project name plus .axps. It returns false with an empty name when the
        /// control panel service is missing or the name is empty or has invalid characters.
        /// </summary>
        private bool GetSaveProjectName(out string projectName)
        {
            projectName = string.Empty;
            var suffix = ".axps";
            var importerControlPanelInfo = PublicInterface.Get<Api.IImporterControlPanelModel>();
            if (importerControlPanelInfo == null)
            {
                return false;
            }
            // Only leading spaces are removed here, while GetFolderName trims both ends of the
            // same name.
            var projectFileName = GetImportSettings().StopMotionProjectName.TrimStart();
            // TrimStart never returns null, so an empty name or one with invalid file name
            // characters is what rejects the project name.
            if (projectFileName == null || projectFileName == string.Empty ||
                projectFileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return false;
            }
            var directory = importerControlPanelInfo.StopMotionProjectFolder;
            switch (importerControlPanelInfo.StopMotionProjectSubFolderType)
            {
                case Braveren.NGStudio.Api.Import.ImportManagement.SubfolderType.Custom:
                    directory = Path.Combine(directory, importerControlPanelInfo.StopMotionProjectSubFolderPath);
                    break;
                case Braveren.NGStudio.Api.Import.ImportManagement.SubfolderType.DateDaily:
                case Braveren.NGStudio.Api.Import.ImportManagement.SubfolderType.BraverenConsumer:
                    var todayDir = DateTime.Today;
                    string todayFolder = string.Format("{0:d4}-{1:d2}-{2:d2}", todayDir.Year,
                                                       todayDir.Month, todayDir.Day);
                    directory = Path.Combine(directory, todayFolder);
                    break;
                case Braveren.NGStudio.Api.Import.ImportManagement.SubfolderType.DateMonthly:
                    var yearMonthDir = DateTime.Today;
                    // The format arguments are passed month first, but the indexes put the year
                    // first, giving, for example, "2024-03".
                    string yearMonthFolder = string.Format("{1:d4}-{0:d2}", yearMonthDir.Month, yearMonthDir.Year);
                    directory = Path.Combine(directory, yearMonthFolder);
                    break;
                case Braveren.NGStudio.Api.Import.ImportManagement.SubfolderType.Root:
                default:
                    break;
            }
           projectName = Path.Combine(directory, projectFileName + suffix);
            return true;
        }

        /// <summary>
        /// Saves the document to _saveProjectPath, registers it, closes it and resets to a new
        /// project. It then adds the saved pictures and the project to a project bin named after
        /// the project, and opens the project in the editor when EditInTimeLine is set.
        /// InitialEnviroment changes _saveProjectPath, so dstName keeps the path that was saved.
        /// </summary>
        private void ImportProject()
        {
            string dstName = _saveProjectPath;
            if (SaveDocument(dstName))
            {
                CheckAndInsertFileToDb(dstName);
                // ImportFileList is cleared only when the save succeeds.
                ImportFileList.Clear();
            }
            CloseDocument();
            // After import the screen is reset to a new, empty project.
            InitialEnviroment();
            List<string> FileList = new List<string>(SavedFilePathList);
            // Added to the project bin together with the saved pictures.
            FileList.Add(dstName);
            var RichLibraryModel = PublicInterface.Get<Api.IRichLibraryModel>();
            if (null == RichLibraryModel)
                return;
            
            RichLibraryModel.AddFilesToProjectBin(FileList, Path.GetFileNameWithoutExtension(dstName));
            if (EditInTimeLine)
            {
                EditInTimeLine = false;
                var query = PublicInterface.Get<IAssetDbQuery>();
                var filePattern = new Braveren.PinnacleServices.AssetDb.DbFileRecordKeyPattern(dstName);
                uint objectID;
                bool ret = query.FindRecord(filePattern, out objectID);
                if (!ret)
                {
                    return;
                }
                
                List<IDbObject> DbObjectList = new List<IDbObject>();


                IDbObject itemData = query.GetDbObject(objectID);
                DbObjectList.Add(itemData);
                RichLibraryModel.OpenItemsInEditor(DbObjectList, null, default(MTime));
            }
        }

        /// <summary>
        /// Saves a filled copy of the document over _saveProjectPath, with a backup: an existing
        /// file is copied to the temp folder as .bak and deleted, restored if the save fails, and
        /// the backup is removed either way. On success the project is registered in the database,
        /// and then the saved pictures and the project are added to the project bin.
        /// </summary>
        private void SaveTmpDocument()
        {
            string dstName = _saveProjectPath;
            var docMng = PublicInterface.Get<IDocumentManager>();
            var copyDocId = docMng.CopyDocument(Document.DocumentId);
            _tmpSaveDocument = docMng.GetDocument(copyDocId);
            if (OnSequenceStore != null)
            {
                OnSequenceStore(_tmpSaveDocument,GetSequence(_tmpSaveDocument),CommandSequence);
            }
            string backupName = null;
            if (File.Exists(dstName))
            {
                // For example, ...\Film.axps is backed up as Film.axps.bak in the temp folder.
                backupName = Path.Combine(Path.GetTempPath(), Path.GetFileName(dstName) + ".bak");
                File.Copy(dstName, backupName, true);
                File.Delete(dstName);
            }
            if (docMng.SaveDocument(_tmpSaveDocument.DocumentId, dstName, false, true, false))
            {
                CheckAndInsertFileToDb(dstName, false);
            }
            else if (backupName != null)
            {
                File.Copy(backupName, dstName, true);
            }
            if (backupName != null)
            {
                File.Delete(backupName);
            }
            docMng.CloseDocument(_tmpSaveDocument.DocumentId);
            _tmpSaveDocument = null;

            List<string> FileList = new List<string>(SavedFilePathList);
            FileList.Add(dstName);
            var RichLibraryModel = PublicInterface.Get<Api.IRichLibraryModel>();
            // This clears the saving flag so that later saves can run.
            _isSaving = false;
            if (null == RichLibraryModel)
                return;
            RichLibraryModel.AddFilesToProjectBin(FileList, Path.GetFileNameWithoutExtension(dstName));
        }

        /// <summary>
        /// Walks one change record's sequence changes to the entry for the given track and collects
        /// (old index, new index) pairs for clip changes of the requested type; a null record gives
        /// an empty list.
        /// </summary>
        private List<KeyValuePair<uint, uint>> GetTrackClipChanges(ObjectChangedInfo sequenceChangeInfo, uint trackEntryId, Braveren.PinnacleServices.ListElementChangeType changeType)
        {
            var clipMap = new List<KeyValuePair<uint, uint>>();
            if (sequenceChangeInfo == null)
            {
                return clipMap;
            }
            foreach (var customChange in sequenceChangeInfo.CustomChangeInfo)
            {
                var sequenceChanges = customChange as Braveren.PinnacleServices.SequenceChangeInfo;
                if (sequenceChanges != null && sequenceChanges.Changes != null)
                {
                    foreach (var change in sequenceChanges.Changes)
                    {
                        // An entry is examined when it has a non-default change type or child
                        // changes, but pairs come only from its child changes.
                        if (change.ChangeType != default(ListElementChangeType) || change.ChildListChanges != null)
                        {
                            if (change.ElementId == trackEntryId && change.ChildListChanges != null)
                            {
                                foreach (var clipChange in change.ChildListChanges)
                                {
                                    if (clipChange.ChangeType == changeType)
                                    {
                                        clipMap.Add(new KeyValuePair<uint, uint>(clipChange.OldIndex, clipChange.NewIndex));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return clipMap;
        }

        /// <summary>
        /// Merges the pairs from every change record that belongs to this sequence and has custom
        /// change info; the track is found by its index through GetTrackEntryId.
        /// </summary>
        private List<KeyValuePair<uint, uint>> GetTrackClipChanges(ISequence sequence, IList<ObjectChangedInfo> changeInfos, uint trackIndex, Braveren.PinnacleServices.ListElementChangeType changeType)
        {
            var clipMap = new List<KeyValuePair<uint, uint>>();
            if (changeInfos == null)
            {
                return clipMap;
            }
            foreach (var sequenceChangeInfo in changeInfos)
            {
                if (sequenceChangeInfo.CustomChangeInfo != null && sequenceChangeInfo.ObjectId == sequence.ObjectId)
                {
                    clipMap.AddRange(GetTrackClipChanges(sequenceChangeInfo, sequence.GetTrackEntryId(trackIndex), changeType));
                }
            }
            return clipMap;
        }

        /// <summary>
        /// Without a dispatcher the notification is dropped.
        /// </summary>
        void OnDocumentChanged(object sender, DocumentChangedEventArgs changedArgs)
        {
            if (_dispatcher == null)
            {
                return;
            }
            var document = sender as IDocument;
            if (_dispatcher.CheckAccess())
            {
                OnDocumentChangedUIThread(document, changedArgs);
            }
            else
            {
                // Document change events can arrive on any thread; they are forwarded to the UI
                // thread because the handler changes Frames and preview controls.
                _dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, 
                    new System.Action<IDocument, DocumentChangedEventArgs>(OnDocumentChangedUIThread), document, changedArgs);
            }
        }

        private void OnDocumentChangedUIThread(IDocument senderDocument, DocumentChangedEventArgs changedArgs)
        {
            if (Sequence == null || Document == null)
            {
                return;
            }
            // The change list comes from Refresh on the current document; changedArgs and
            // senderDocument are not read.
            var changeInfos = Document.Refresh();
            // An empty change list means nothing in the sequence needs to be mirrored into Frames.
            if (changeInfos == null || changeInfos.Count == 0)
            {
                return;
            }
            if (_isSaving)
            {
                // The save is deferred to Background priority so it runs after this change has
                // been fully applied.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(SaveTmpDocument));
            }
            // Deletions are applied first, then moves, then insertions, each sorted by old index.
            // The three helpers walk Frames forward with a single cursor, so they rely on this
            // ordering and on the clip indexes in Frames being ascending.
            var deleteMap = GetTrackClipChanges(Sequence, changeInfos, 1, ListElementChangeType.Removed).OrderBy(x => x.Key);
            DeleteFrame(deleteMap);
            var moveMap = GetTrackClipChanges(Sequence, changeInfos, 1, ListElementChangeType.Moved).OrderBy(x => x.Key);
            MoveFrameIndex(moveMap);
            var insertMap = GetTrackClipChanges(Sequence, changeInfos, 1, ListElementChangeType.Added).OrderBy(x => x.Key);
            InsertFrame(insertMap);
            // Moves on their own only renumber clip indexes, so they raise neither update event.
            if (deleteMap.Count() > 0 || insertMap.Count() > 0)
            {
                FireFramesUpdatedEvent();
                FireImportSizeChangedEvent();
            }
            // Newly inserted clips need the current smoothing setting applied to them.
            if (insertMap.Count() > 0)
            {
                ExecuteSmoothChange();
            }
            // Refreshing thumbnails and duration is queued so it runs after the current frame and
            // list updates have finished.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(NotifyUpdate));
        }

        private void UpdateThumbnail()
        {
            if (Frames.Count == 0)
            {
                return;
            }
            StopMotionFrameItem.Clear();
            _cropParamList.Clear();
            // Thumbnails are loaded for the visible range plus three frames before it, the last
            // frame, and the current frame with its three predecessors. All other frames are reset
            // to free memory.
            int end = Math.Min(_scrollViewCurrentValue + _viewportWidth + 1, Frames.Count());
            // With 100 frames, offset 20 and width 8: end is 29 and start is 17, so frames 17 to
            // 28 load, plus frame 99. If the current frame is 60, frames 57 to 60 load as well,
            // and every other frame is reset.
            int start = Math.Max(0, _scrollViewCurrentValue - 3);
            for (int i = start; i < end; i++)
            {
                (Frames[i] as StopMotionFrameItem).UpdateThumbnail(true);
            }
            if (end != Frames.Count())
            {
                (Frames[Frames.Count() - 1] as StopMotionFrameItem).UpdateThumbnail(true);
            }
            if (CurrentFrameIndex < start || CurrentFrameIndex > end)
            {
                if (CurrentFrameIndex != Frames.Count() - 1)
                {
                    (Frames[CurrentFrameIndex] as StopMotionFrameItem).UpdateThumbnail(true);
                }
            }
            if ((CurrentFrameIndex - 1) >= 0)
            {
                if (CurrentFrameIndex - 1 < start || CurrentFrameIndex - 1 > end)
                {
                    (Frames[CurrentFrameIndex - 1] as StopMotionFrameItem).UpdateThumbnail(true);
                }
            }
            if ((CurrentFrameIndex - 2) >= 0)
            {
                if (CurrentFrameIndex - 2 < start || CurrentFrameIndex - 2 > end)
                {
                    (Frames[CurrentFrameIndex - 2] as StopMotionFrameItem).UpdateThumbnail(true);
                }
            }
            if ((CurrentFrameIndex - 3) >= 0)
            {
                if (CurrentFrameIndex - 3 < start || CurrentFrameIndex - 3 > end)
                {
                    (Frames[CurrentFrameIndex - 3] as StopMotionFrameItem).UpdateThumbnail(true);
                }
            }
            for (int i = 0; i < (Frames.Count()); i++)
            {
                if (i < start || i >= end)
                {
                    if ((i != (Frames.Count() - 1)) && (i != CurrentFrameIndex) && (i != (CurrentFrameIndex - 1)) && (i != (CurrentFrameIndex - 2)) && (i != (CurrentFrameIndex - 3)))
                    {
                        (Frames[i] as StopMotionFrameItem).ResetThumbnail();
                    }
                }
            }
            // Crops queued through DealCorp since the list was cleared above are applied together
            // in one command.
            if (_cropParamList.Count() > 0)
            {
                Executecrop(_cropParamList);
            }
        }

        /// <summary>
        /// Thumbnails load before the items refresh, then the duration and the model action state
        /// follow the current frame count.
        /// </summary>
        private void NotifyUpdate()
        {
            UpdateThumbnail();
            UpdateFrame();
            UpdateMediaDuration();
            ChangeModelActionState((Frames.Count > 0));
        }

        /// <summary>
        /// Refreshes the items in the visible range, starting at the scroll offset without
        /// UpdateThumbnail's three-frame margin, and the last frame.
        /// </summary>
        private void UpdateFrame()
        {
            if (Frames.Count == 0)
            {
                return;
            }
            int end = Math.Min(_scrollViewCurrentValue + _viewportWidth + 1, Frames.Count());
            for (int i = _scrollViewCurrentValue; i < end; i++)
            {
                (Frames[i] as StopMotionFrameItem).Refresh();
            }
            if (end < Frames.Count())
            {
                (Frames[Frames.Count() - 1] as StopMotionFrameItem).Refresh();
            }
        }

        /// <summary>
        /// Example: with clip indexes 0, 1, 2, 3 and removals of clips 1 and 2, the cursor stops at
        /// position 1 and removes it; position 1 now holds clip 2, which is removed too. This
        /// leaves 0 and 3, with position 1 (clip 3) as the current frame. Surviving frames keep
        /// their ClipIndex here.
        /// </summary>
        private bool DeleteFrame(IEnumerable<KeyValuePair<uint, uint>> deleteMap)
        {
            bool ret = false;
            int startIndex = 0;
            int deleteIndex = -1;
            for (int i = 0; i < deleteMap.Count(); i++)
            {
                // The cursor is never reset between entries, so each deleted clip index must lie
                // at or after the previous one; sorting by key keeps that true.
                for (uint value = deleteMap.ElementAt(i).Key; startIndex < Frames.Count && (Frames[startIndex] as StopMotionFrameItem).ClipIndex != value; startIndex++)
                {
                }
                if (startIndex < Frames.Count)
                {
                    ret = true;
                    deleteIndex = startIndex;
                    Frames.RemoveAt(startIndex);
                }
            }
            // The current frame becomes the one now at the last deleted position, or the last
            // frame when that position is past the end.
            if (ret)
            {
                if (Frames.Count == 0)
                {
                    CurrentFrame = null;
                    _firstCurrentFrameIndex = -1;
                }
                else
                {
                    if (deleteIndex < 0 || deleteIndex >= Frames.Count)
                    {
                        deleteIndex = Frames.Count - 1;
                    }
                    CurrentFrame = Frames[deleteIndex];
                    _firstCurrentFrameIndex = deleteIndex;
                }
            }
            return ret;
        }

        /// <summary>
        /// Example: after moves have renumbered 0, 1, 2 to 0, 2, 3, an added clip with index 1
        /// stops the cursor at position 1, because clip 2 is not smaller, and is inserted there,
        /// giving 0, 1, 2, 3.
        /// </summary>
        private bool InsertFrame(IEnumerable<KeyValuePair<uint, uint>> insertMap)
        {
            bool ret = false;
            int startIndex = 0;
            List<uint> insertIndexList = new List<uint>();
            for (int i = 0; i < insertMap.Count(); i++)
            {
                uint newIndex = insertMap.ElementAt(i).Value;
                // Frames are kept ordered by ClipIndex, so each new frame goes before the first
                // frame whose clip index is not smaller than the new one.
                for (; startIndex < Frames.Count && (Frames[startIndex] as StopMotionFrameItem).ClipIndex < newIndex; startIndex++)
                {
                }
                ret = true;
                Frames.Insert(startIndex, new StopMotionFrameItem(newIndex, this, _CmdDeleteFrame));
                insertIndexList.Add(newIndex);
            }
            if (ret)
            {
                // Path updates are switched off while the current frame and preview thumbnails are
                // set by hand here, and switched back on afterwards.
                _setCurrentPathEnable = false;
                // After the loop, startIndex points at the last inserted frame, which becomes the
                // current frame.
                CurrentFrame = Frames[startIndex];
                ClearCurrentFramePathes();
                if ((startIndex - 1) >= 0)
                {
                    // A neighbour that was just inserted has no thumbnail yet, so its preview slot
                    // is cleared instead of showing a stale image.
                    if (insertIndexList.Contains((Frames[startIndex - 1] as StopMotionFrameItem).ClipIndex))
                    {
                        _framePreviewControl.Thumbnail2 = null;
                    }
                    else
                    {
                        _framePreviewControl.Thumbnail2 = (Frames[startIndex - 1] as StopMotionFrameItem).Thumbnail;
                    }
                }
                if ((startIndex - 2) >= 0)
                {
                    if (insertIndexList.Contains((Frames[startIndex - 2] as StopMotionFrameItem).ClipIndex))
                    {
                        _framePreviewControl.Thumbnail3 = null;
                    }
                    else
                    {
                        _framePreviewControl.Thumbnail3 = (Frames[startIndex - 2] as StopMotionFrameItem).Thumbnail;
                    }
                }
                _firstCurrentFrameIndex = startIndex;
                _setCurrentPathEnable = true;
            }
            return ret;
        }

        /// <summary>
        /// Example: with clips 0, 1, 2 and moves 1 to 2 and 2 to 3, the cursor renumbers position 1
        /// to 2, steps on, then renumbers position 2 to 3, leaving room for an insert at 1.
        /// </summary>
        private bool MoveFrameIndex(IEnumerable<KeyValuePair<uint, uint>> moveMap)
        {
            bool ret = false;
            int startIndex = 0;
            for (int i = 0; i < moveMap.Count(); i++)
            {
                uint oldIndex = moveMap.ElementAt(i).Key;
                uint newIndex = moveMap.ElementAt(i).Value;
                // Moves also share one forward cursor, so the map must be ordered by old index;
                // each matched frame only has its ClipIndex renumbered, not its place in the list.
                for (; startIndex < Frames.Count && (Frames[startIndex] as StopMotionFrameItem).ClipIndex != oldIndex; startIndex++)
                {
                }
                if (startIndex < Frames.Count)
                {
                    ret = true;
                    (Frames[startIndex] as StopMotionFrameItem).ClipIndex = newIndex;
                    startIndex++;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the document's root object queried as ISequence, or null for a null document.
        /// </summary>
        private ISequence GetSequence(IDocument document)
        {
            if (document == null)
            {
                return null;
            }
            var rootObj = document.GetObject(document.RootObjectId);
            return ((IQueryInterface)rootObj).As<ISequence>();
        }
       
        /// <summary>
        /// The animation follows the player: it plays while the player plays, and is paused when
        /// the player stops; the view hears of both through PlayExecuted and PlayStopped.
        /// </summary>
        void PlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsPlaying")
            {
                return;
            }
            // The notification can arrive off the UI thread; it is reposted at normal priority
            // with the same arguments.
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.BeginInvoke(new Action<object, PropertyChangedEventArgs>(PlayerPropertyChanged), sender, e);
                return;
            }
            if (M_Player.IsPlaying)
            {
                AnimationState = MediaState.Playing;
                if (PlayExecuted != null)
                {
                    PlayExecuted(this, EventArgs.Empty);
                }
            }
            else if (AnimationState == MediaState.Playing)
            {
                AnimationState = MediaState.Paused;
                if (PlayStopped != null)
                {
                    PlayStopped(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The preview event is raised only while the player is not playing. With a player present,
        /// the player is then sought to the current frame's in-point, or to 0 when there is no
        /// current frame.
        /// </summary>
        void OnCurrentFrameChanged(object sender, EventArgs e)
        {
            if (PreviewFrameChanged != null && !M_Player.IsPlaying)
            {
                PreviewFrameChanged(this, EventArgs.Empty);
            }

            if ((M_Player == null) || (M_Player.Player == null))
                return;

            M_Player.Player.Seek(CurrentFrame == null ? 0.0 : CurrentFrame.ClipIn, false);
        }

        /// <summary>
        /// Controllable devices use the default rate of their video standard, and other devices use
        /// their own rate, rounded in both cases; for example, 29.97 becomes 30. The backing field
        /// is set directly, so no property or data-rate events are raised, and the AVI writer gets
        /// the same rate.
        /// </summary>
        private void SetVideoFramerate()
        {
            if (CurrentPinnacleDevice == null)
            {
                return;
            }
            if (CurrentPinnacleDevice.Type == Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.Controllable)
            {
                _framesPerSecond = (int)Math.Round(CaptureFramerate.GetDefaultFramerate(CurrentPinnacleDevice.VideoStandard));
            }
            else
            {
                _framesPerSecond = (int)Math.Round(CurrentPinnacleDevice.Framerate);
            }
            _mediaFilesUtil.SetFramerate(_framesPerSecond);
        }

        /// <summary>
        /// The duration and current time code are refreshed first, then the time codes of all
        /// frames from position 0.
        /// </summary>
        private void UpdatePlaybackValues()
        {
            UpdateMediaDuration();
            UpdateCurrentFrameTimecode();
            UpdateFramesTimeCode(0);
        }

        /// <summary>
        /// Listeners hear about the stop before the state changes to Stoped.
        /// </summary>
        private void StopAnimation()
        {
            if (AnimationStopExecuted != null)
            {
                AnimationStopExecuted(this, EventArgs.Empty);
            }
            AnimationState = MediaState.Stoped;
        }

        private void UpdateMediaDuration()
        {
            var duration = MTime.Zero;
            if (Frames != null && Frames.Count > 0)
            {
                // The last clip's out-point is taken as the total duration.
                var frame = Frames[Frames.Count - 1]; // As media duration considers the last frame only
                if (frame is StopMotionFrameItem)
                {
                    duration = new MTime((frame as StopMotionFrameItem).ClipOut);
                }
            }
            // The frame rate used for the time string is taken from the format's frame length, for
            // example 1 / 0.04 s = 25 fps.
            double framesPerSecond = 1.0 / VideoFormat.FrameLength.Seconds;
            MediaDuration = AppFramework.TimeStringFormatter.SecondsToTimeStringWithFrames((double)duration, framesPerSecond);
        }

        /// <summary>
        /// Pads single digits with a leading zero, so 7 gives "07" and 12 stays "12".
        /// </summary>
        private string GetTimeSpanPart(int value)
        {
            if (value < 10)
            {
                return "0" + value.ToString();
            }
            return value.ToString();
        }

        /// <summary>
        /// Writes or removes one frame file and keeps the AVI, the size statistics, the database
        /// and the sequence in step, all under _lock. An insertion also adds a clip at frameIndex
        /// through a command; Frames gains the item later, when the document reports the added
        /// clip.
        /// </summary>
        protected override void UpdateMediaFiles(System.Drawing.Bitmap source, string frameFilePath, int frameIndex, bool isInsertion)
        {
            System.Drawing.Bitmap frameBitmap = null;
            if (isInsertion)
            {
                // The bitmap is cloned so it can be disposed here independently of the caller's
                // source image.
                frameBitmap = (System.Drawing.Bitmap)source.Clone();
            }
            if (source == null)
            {
                // When no bitmap is given and the file does not exist, nothing is updated.
                if (!File.Exists(frameFilePath))
                {
                    return;
                }
                var fileBitmap = new System.Drawing.Bitmap(frameFilePath);
                fileBitmap.Dispose();
            }
            int framesCount = Frames.Count;
            lock (_lock)
            {
                // On removal the file's size is subtracted before the media files are updated,
                // while the file can still be measured; on insertion it is added after the file is
                // written.
                if (!isInsertion)
                {
                    UpdateFrameFilesStatistics(false, frameFilePath);
                }
                _mediaFilesUtil.UpdateFrameFiles(frameBitmap, frameFilePath, frameIndex, framesCount, isInsertion);
                if (isInsertion)
                {
                    UpdateFrameFilesStatistics(true, frameFilePath);
                }
                if (frameBitmap != null)
                {
                    frameBitmap.Dispose();
                }
                // The last argument skips the lookup for an existing record, so every captured
                // frame is imported into the database directly.
                CheckAndInsertFileToDb(frameFilePath, true, false, false);
                if (isInsertion)
                {
                    var fileList = new List<string>();
                    fileList.Add(frameFilePath);
                    var command = CreateCommand<ISequenceStopMotionInsertFrame>();
                    command.nPos = frameIndex;
                    command.FrameLenth = (double)VideoFormat.FrameLength;
                    command.FramesPerImage = FramesPerImage;
                    command.SetSequence(Sequence.ObjectId);
                    command.SetEditMode(SequenceEditMode.Scratch);
                    command.FileList = fileList;
                    ExecuteCommand(command, false, false);
                }
                FireImportSizeChangedEvent();
                // framesCount is read before the insert, so the data rate is refreshed when the
                // frame list held exactly one frame.
                if (framesCount == 1)
                {
                    FireDataRateChangedEvent();
                }
            }
        }

        /// <summary>
        /// Blocks the calling thread, checking every 500 ms (_sleepTime), until the animation
        /// leaves Preparing; there is no upper bound on the wait.
        /// </summary>
        private void WaitUntilVideoFilePreparing()
        {
            while (_animationState == MediaState.Preparing)
            {
                Thread.Sleep(_sleepTime);
            }
        }
        
        public override void UpdateCurrentFrameTimecode()
        {
            if (TimeCodeChanged == null)
            {
                return;
            }
            int hours = 0;
            if (Frames.Count > 0)
            {
                // Despite its name, "hours" holds whole seconds: (CurrentFrameIndex + 1) /
                // playback rate, truncated. At 12 fps and frame index 29 this gives 30 / 12 = 2
                // seconds, and "frames" becomes 30 - 2 * 12 = 6.
                hours = (int)Math.Truncate((double)(CurrentFrameIndex + 1) / (double)_playbackFramerate);
            }

            int frames = CurrentFrameIndex + 1 - hours * _playbackFramerate;
            // The seconds count goes into the seconds slot of the TimeSpan, which then splits it
            // into hours, minutes and seconds for display.
            var timeSpan = new TimeSpan(0, 0, 0, hours);
            var args = new TimeCodeChangedEventArgs(new TimeCodeVisual(VideoFramerate)
            {
                Hours   = timeSpan.Hours,
                Minutes = timeSpan.Minutes,
                Seconds = timeSpan.Seconds,
                Frames  = frames
            });
            TimeCodeChanged(this, args);
        }

        /// <summary>
        /// Formats a frame's in-point with a frame rate of 1 divided by the frame length, for
        /// example 25 for 0.04 s frames; empty frames get an empty string.
        /// </summary>
        public override string GetFrameTimeCode(int frameIndex, bool isEmptyFrame = false)
        {
            if (isEmptyFrame)
            {
                return string.Empty;
            }
            return sec2timecover.Convert(Frames[frameIndex].ClipIn, typeof(string), (double)((MTime)1.0 / VideoFormat.FrameLength), null).ToString();
        }

        /// <summary>
        /// Fills the stop-motion file name with the default prefix only when it is null or empty.
        /// </summary>
        protected override void SetDefaultImportFilesPrefix()
        {
            var filesPrefix = Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter.ImportControlPanelAdapter.Instance.StopMotionFileName;
            if (filesPrefix == null || filesPrefix.Equals(string.Empty))
            {
                Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter.ImportControlPanelAdapter.Instance.StopMotionFileName = _defaultItemsNamePrefix;
            }
        }

        /// <summary>
        /// Fills the three preview slots: slot 1 with the frame at the given position, and in live
        /// mode slots 2 and 3 with the one and two frames before it. Outside live mode, or at the
        /// start of the strip, the extra slots are cleared. A negative position clears all three
        /// and leaves _firstCurrentFrameIndex unchanged.
        /// </summary>
        protected override void SetCurrentFramesPaths(int firstCurrentFrameIndex)
        {
            if (firstCurrentFrameIndex < 0)
            {
                _framePreviewControl.Thumbnail1 = null;
                _framePreviewControl.Thumbnail2 = null;
                _framePreviewControl.Thumbnail3 = null;
                return;
            }
            ClearCurrentFramePathes();
            _firstCurrentFrameIndex = firstCurrentFrameIndex;

            _framePreviewControl.Thumbnail1 = (Frames[firstCurrentFrameIndex] as StopMotionFrameItem).Thumbnail;

            if (!LiveMode)
            {
                _framePreviewControl.Thumbnail2 = null;
                _framePreviewControl.Thumbnail3 = null;
                return;
            }
            if ((firstCurrentFrameIndex - 1) < 0)
            {
                _framePreviewControl.Thumbnail2 = null;
                _framePreviewControl.Thumbnail3 = null;
                return;
            }
            _framePreviewControl.Thumbnail2 = (Frames[firstCurrentFrameIndex - 1] as StopMotionFrameItem).Thumbnail;

            if ((firstCurrentFrameIndex - 2) < 0)
            {
                _framePreviewControl.Thumbnail3 = null;
                return;
            }
            _framePreviewControl.Thumbnail3 = (Frames[firstCurrentFrameIndex - 2] as StopMotionFrameItem).Thumbnail;
        }

        protected override void ClearCurrentFramePathes()
        {
            _framePreviewControl.Thumbnail1 = null;
            _framePreviewControl.Thumbnail2 = null;
            _framePreviewControl.Thumbnail3 = null;
            // A collection is forced so that the released thumbnail bitmaps are freed promptly.
            GC.Collect();
        }

        /// <summary>
        /// Each call asks the control panel adapter for the stop-motion settings; the result is not
        /// kept here.
        /// </summary>
        protected override Braveren.NGStudio.EditorComponents.Import.ImportManagement.ImportSettings GetImportSettings()
        {
            return Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter.ImportControlPanelAdapter.Instance.CollectStopMotionSettings();
        }

        /// <summary>
        /// Entering live mode pauses playback, and leaving it seeks the player to the current
        /// frame. Listeners are told afterwards, and the full-screen command's availability is
        /// refreshed.
        /// </summary>
        protected override void OnLiveModeChanging()
        {
            if (LiveMode)
            {
                SwitchToLiveMode();
            }
            else
            {
                SwitchToFileMode();
            }
            if (LiveModeChanging != null)
            {
                LiveModeChanging(this, EventArgs.Empty);
            }
            _CmdFullScreenView.OnCanExecuteChanged();
        }

        protected override void NotifyCurrentFramePath()
        {
            base.NotifyCurrentFramePath();
            // Each path is set to null and then back to its value so the setter sees a change and
            // notifies again.
            var tmp = Current2FramePath;
            Current2FramePath = null;
            Current2FramePath = tmp;

            tmp = Current3FramePath;
            Current3FramePath = null;
            Current3FramePath = tmp;
        }

        protected override bool CanExecuteDeleteFrame(object param)
        {
            // Frames can be deleted only while the animation is stopped.
            return AnimationState == MediaState.Stoped;
        }

        /// <summary>
        /// Non-standard formats are captured wide and standard ones normal; the capture size is the
        /// format's pixel dimensions either way.
        /// </summary>
        protected override void SetDeviceSize()
        {
            if (!Braveren.NGStudio.JohanssonTools.VideoFormatPresets.IsStandard(VideoFormat))
            {
                CurrentPinnacleDevice.AspectRatio = CyriRel.AspectRatio.Wide;
                CurrentPinnacleDevice.CaptureSize = new Size(Convert.ToDouble(VideoFormat.PixelX.Value), Convert.ToDouble(VideoFormat.PixelY.Value));
                return;
            }
            CurrentPinnacleDevice.AspectRatio = CyriRel.AspectRatio.Normal;
            CurrentPinnacleDevice.CaptureSize = new Size(Convert.ToDouble(VideoFormat.PixelX.Value), Convert.ToDouble(VideoFormat.PixelY.Value));
        }

        #region Data members

        private string _videoFileExtension = ".avi";
        /// <summary>
        /// _sleepTime paces WaitUntilVideoFilePreparing, and _defaultFrameFileSize is used as the
        /// average frame size before any frame is counted.
        /// </summary>
        private int _sleepTime = 500;         // [ms]
        private long _defaultFrameFileSize = 35000;

        /// <summary>
        /// The playback rates offered to the view; the rate at index 0 is applied in Initialize.
        /// </summary>
        private ObservableCollection<int> _playbackFramerates = new ObservableCollection<int> { 8, 12 };

        /// <summary>
        /// Files this model imported into the database during the session. RemoveImageRecord
        /// removes their records, so saving and importing take out the files that must stay.
        /// </summary>
        private List<string> ImportFileList = new List<string>();
        /// <summary>
        /// Full path of the project file being edited; InitialEnviroment, OpenStopMotionProject and
        /// the save checks set it.
        /// </summary>
        private string _saveProjectPath = string.Empty;
        /// <summary>
        /// Held for the whole of OnSaveClick, so two saves never overlap.
        /// </summary>
        private object _saveLock = new object();
        /// <summary>
        /// Position in Frames of the frame shown in the main preview slot, or -1 when there is
        /// none; the insert, delete and rebuild paths and SetCurrentFramesPaths set it.
        /// </summary>
        private int _firstCurrentFrameIndex = -1;

        /// <summary>
        /// Crops queued by DealCorp; UpdateThumbnail empties the list before loading and applies
        /// whatever was queued afterwards.
        /// </summary>
        List<DealCropParam> _cropParamList = new List<DealCropParam>();

        /// <summary>
        /// Final frame paths after a save or import, later added to the project bin; null until
        /// CopyCaptureFiles or AddImageImportItems first runs.
        /// </summary>
        private List<string> SavedFilePathList;
        /// <summary>
        /// Built by AddImageImportItems and read by ImportSequence.
        /// </summary>
        private List<ReplaceParam> _replaceList;
        private List<DealCropParam> _corpList;

        #endregion // Data members

        /// <summary>
        /// Scroll offset and viewport width from OnListBoxScrollChanged, used as frame positions by
        /// UpdateThumbnail and UpdateFrame.
        /// </summary>
        private int _scrollViewCurrentValue = 0;
        private int _viewportWidth = 0;

        private int _afState;
        private int _mfState;
        private int _showFocus;

        private string _mediaDuration;
        private int _playbackFramerate;
        private int _framesPerSecond;
        private int _playLoopState;
        private MediaState _animationState;

        private string _tmpAviFilePath;
        /// <summary>
        /// Created in the constructor; null when no player implementation is available.
        /// </summary>
        private Braveren.NGStudio.Api.IBasePlayerModel _M_Player;

        private string _current2FramePath;
        private string _current3FramePath;

        private AppFramework.WPF.IView _inlayView;
        /// <summary>
        /// The current sequence document, written by the Document setter and cleared by
        /// CloseDocument.
        /// </summary>
        private IDocument _document;
        private ISequence _sequence = null;

        #region Commands

        private AppFramework.WPF.ModelCommand _CmdGoToStart;
        private AppFramework.WPF.ModelCommand _CmdFrameBack;
        private AppFramework.WPF.ModelCommand _CmdTogglePlay;
        private AppFramework.WPF.ModelCommand _CmdAnimationPlay;
        private AppFramework.WPF.ModelCommand _CmdAnimationPause;
        private AppFramework.WPF.ModelCommand _CmdAnimationStop;
        private AppFramework.WPF.ModelCommand _CmdFrameForward;
        private AppFramework.WPF.ModelCommand _CmdGoToEnd;
        /// <summary>
        /// Readonly, unlike the other command fields, which the public command setters can replace.
        /// </summary>
        private readonly AppFramework.WPF.ModelCommand _CmdPlayLoopToggle;

        #endregion // Commands
    }
}
