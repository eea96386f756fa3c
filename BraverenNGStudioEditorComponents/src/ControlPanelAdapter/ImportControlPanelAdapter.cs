/*
 * Wraps the importer's two control-panel models behind one shared adapter that the import
 * component reads and writes. IImporterControlPanelModel holds target folders, subfolder types,
 * the stop-motion folder and the scene detection method. IImporterInvisibleControlPanelModel holds
 * file names, device history, audio and capture options. Most properties pass straight through to
 * one of the two models, and the models' PropertyChanged events are re-raised from the adapter so
 * bindings on the adapter see model changes. The constructor fetches both models, hooks their
 * events and loads per-device video and audio settings; Shutdown writes those back, saves both
 * models and unhooks the events. The Collect methods copy the current values into ImportSettings
 * or CaptureSettings for each kind of import.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

using Braveren.AppFramework.WPF;

using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.Api.CyriRel;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.Api.Import.DeviceManagement;

using Braveren.NGStudio.EditorComponents.Import.CaptureManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.ControlPanelComponents;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter
{
    /// <summary>
    /// ImportControlPanelAdapter is a wrapper for InspectorPanelModel and InvisibleInspectorPanelModel provide easy for Import Component to access
    /// something stored in them.
    /// </summary>
    internal class ImportControlPanelAdapter : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised for the adapter's own stop-motion and collection properties. It is also
        /// re-raised, with this adapter as sender and the original event arguments, for each change
        /// either model reports.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Looked up once in the constructor, which subscribes to its events only when the lookup
        /// returns non-null.
        /// </summary>
        private IImporterControlPanelModel                _importerControlPanelModel;
        private IImporterInvisibleControlPanelModel       _importerInvisibleControlPanelModel;
        /// <summary>
        /// Per-device video settings owned by the adapter. They are filled from the invisible
        /// model's stored string list in the constructor and written back as a string list in
        /// Shutdown, so edits made through the VideoSettings reference between those points are
        /// what get stored.
        /// </summary>
        private DeviceSettingsDictionary<VideoSettings>   _videoSettings = new DeviceSettingsDictionary<VideoSettings>();
        /// <summary>
        /// Audio counterpart of _videoSettings, with the same load-at-construction and
        /// store-at-Shutdown cycle.
        /// </summary>
        private DeviceSettingsDictionary<AudioSettings>   _audioSettings = new DeviceSettingsDictionary<AudioSettings>();


        // for StopMotion Project name
        private string                                    _stopMotionProjectName = string.Empty;


        /// <summary>
        /// Kept in this adapter rather than in either model, so no model save includes it.
        /// ResetNewStopMotionProjectName fills it and CollectStopMotionSettings reads it. The
        /// setter notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public string                                     StopMotionProjectName
        {
            get { return this._stopMotionProjectName; }
            set
            {
                this._stopMotionProjectName = value;
                this.OnPropertyChanged("StopMotionProjectName");
            }
        }

        /// <summary>
        /// The single shared adapter, created by the static field initializer at the end of the
        /// class, so the constructor's model lookups and settings load have run before the first
        /// caller receives it.
        /// </summary>
        public static ImportControlPanelAdapter           Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// This and the following properties keep no copy: reads and writes go straight to a model.
        /// Any change notification for them comes from the model's own PropertyChanged, relayed by
        /// the handler the constructor registers.
        /// </summary>
        public double                                     AudioVolume
        {
            get { return _importerInvisibleControlPanelModel.AudioVolume; }
            set { _importerInvisibleControlPanelModel.AudioVolume = value; }
        }

        public bool                                       IsAudioMute
        {
            get { return _importerInvisibleControlPanelModel.IsAudioMute; }
            set { _importerInvisibleControlPanelModel.IsAudioMute = value; }
        }

        public bool                                       IsAudioVolumeSpecified
        {
            get { return _importerInvisibleControlPanelModel.IsAudioVolumeSpecified; }
            set { _importerInvisibleControlPanelModel.IsAudioVolumeSpecified = value; }
        }

        public bool                                       IsAudioMuteSpecified
        {
            get { return _importerInvisibleControlPanelModel.IsAudioMuteSpecified; }
            set { _importerInvisibleControlPanelModel.IsAudioMuteSpecified = value; }
        }

        public FilenameType                               FilenameType
        {
            get { return _importerInvisibleControlPanelModel.FilenameType; }
            set { _importerInvisibleControlPanelModel.FilenameType = value; }
        }

        public FilePrefixType                             FilePrefixType
        {
            get { return _importerInvisibleControlPanelModel.FilePrefixType; }
            set { _importerInvisibleControlPanelModel.FilePrefixType = value; }
        }

        /// <summary>
        /// Target folder paths, subfolder paths and subfolder types are stored in
        /// _importerControlPanelModel, while file names, device history and capture options further
        /// down are stored in _importerInvisibleControlPanelModel.
        /// </summary>
        public string                                     TargetVideoPath
        {
            set { _importerControlPanelModel.TargetVideoPath = value; }
            get { return _importerControlPanelModel.TargetVideoPath; }
        }

        public string                                     TargetVideoSubfolderPath
        {
            set { _importerControlPanelModel.TargetVideoSubfolderPath = value; }
            get { return _importerControlPanelModel.TargetVideoSubfolderPath; }
        }

        public string                                     TargetAudioPath
        {
            set { _importerControlPanelModel.TargetAudioPath = value; }
            get { return _importerControlPanelModel.TargetAudioPath; }
        }

        public string                                     TargetAudioSubfolderPath
        {
            set { _importerControlPanelModel.TargetAudioSubfolderPath = value; }
            get { return _importerControlPanelModel.TargetAudioSubfolderPath; }
        }

        public string                                     TargetImagePath
        {
            set { _importerControlPanelModel.TargetImagePath = value; }
            get { return _importerControlPanelModel.TargetImagePath; }
        }
        public string                                     TargetImageSubfolderPath
        {
            set { _importerControlPanelModel.TargetImageSubfolderPath = value; }
            get { return _importerControlPanelModel.TargetImageSubfolderPath; }
        }

        public string                                     TargetProjectPath
        {
            set { _importerControlPanelModel.TargetProjectPath = value; }
            get { return _importerControlPanelModel.TargetProjectPath; }
        }

        /// <summary>
        /// Unlike the plain pass-throughs, the three stop-motion folder properties also raise the
        /// adapter's own notification after writing, besides anything the model raises and the
        /// adapter relays.
        /// </summary>
        public string                                     StopMotionTargetProjectPath
        {
            set
            {
                _importerControlPanelModel.StopMotionProjectFolder = value;
                this.OnPropertyChanged("StopMotionTargetProjectPath");
            }
            get { return _importerControlPanelModel.StopMotionProjectFolder; }
        }

        public string                                     StopMotionTargetProjectSubfolderPath
        {
            set
            {
                _importerControlPanelModel.StopMotionProjectSubFolderPath = value;
                this.OnPropertyChanged("StopMotionTargetProjectSubfolderPath");
            }
            get { return _importerControlPanelModel.StopMotionProjectSubFolderPath; }
        }

        public SubfolderType                              StopMotionTargetProjectSubfolderType
        {
            set 
            {
                _importerControlPanelModel.StopMotionProjectSubFolderType = value;
                this.OnPropertyChanged("StopMotionTargetProjectSubfolderType");
            }
            get { return _importerControlPanelModel.StopMotionProjectSubFolderType; }
        }

        public string                                     TargetProjectSubfolderPath
        {
            set { _importerControlPanelModel.TargetProjectSubfolderPath = value; }
            get { return _importerControlPanelModel.TargetProjectSubfolderPath; }
        }

        /// <summary>
        /// Per-mode file names. An empty value makes the matching Collect method fall back to a
        /// default, so empty means use the default rather than an empty file name.
        /// </summary>
        public string                                     DvdBdFileName
        {
            set { _importerInvisibleControlPanelModel.DvdBdFileName = value; }
            get { return _importerInvisibleControlPanelModel.DvdBdFileName; }
        }

        public string                                     StopMotionFileName
        {
            set { _importerInvisibleControlPanelModel.StopMotionFileName = value; }
            get { return _importerInvisibleControlPanelModel.StopMotionFileName; }
        }

        public string                                     SnapshotFileName
        {
            set { _importerInvisibleControlPanelModel.SnapshotFileName = value; }
            get { return _importerInvisibleControlPanelModel.SnapshotFileName; }
        }

        public string                                     CaptureFileName
        {
            set { _importerInvisibleControlPanelModel.CaptureFileName = value; }
            get { return _importerInvisibleControlPanelModel.CaptureFileName; }
        }

        public string                                     ImportFileName
        {
            set { _importerInvisibleControlPanelModel.ImportFileName = value; }
            get { return _importerInvisibleControlPanelModel.ImportFileName; }
        }

        public string                                     CurrentTag 
        { 
            set { _importerInvisibleControlPanelModel.CurrentTag = value; }
            get { return _importerInvisibleControlPanelModel.CurrentTag; }
        }

        /// <summary>
        /// Assigning the value already stored returns early, so a repeated assignment causes no
        /// model write and no notification. Otherwise the notification goes through the
        /// two-argument handler, whose sender argument is ignored and replaced by this adapter.
        /// </summary>
        public string                                     CurrentCollection
        {
            set
            {
                if (_importerInvisibleControlPanelModel.CurrentCollection == value)
                {
                    return;
                }
                _importerInvisibleControlPanelModel.CurrentCollection = value;
                OnPropertyChanged(this, new PropertyChangedEventArgs("CurrentCollection"));
            }
            get { return _importerInvisibleControlPanelModel.CurrentCollection; }
        }

        public SubfolderType                              TargetVideoSubfolderType
        {
            set { _importerControlPanelModel.TargetVideoSubfolderType = value; }
            get { return _importerControlPanelModel.TargetVideoSubfolderType; }
        }

        public SubfolderType                              TargetImageSubfolderType
        {
            set { _importerControlPanelModel.TargetImageSubfolderType = value; }
            get { return _importerControlPanelModel.TargetImageSubfolderType; }
        }

        public SubfolderType                              TargetAudioSubfolderType
        {
            set { _importerControlPanelModel.TargetAudioSubfolderType = value; }
            get { return _importerControlPanelModel.TargetAudioSubfolderType; }
        }

        public SubfolderType                              TargetProjectSubfolderType
        {
            set { _importerControlPanelModel.TargetProjectSubfolderType = value; }
            get { return _importerControlPanelModel.TargetProjectSubfolderType; }
        }

        /// <summary>
        /// Overwritten with 1 by the constructor each time the adapter is built, so any earlier
        /// value held by the model is replaced at startup.
        /// </summary>
        public int                                        CaptureFormatIndex
        {
            set { _importerInvisibleControlPanelModel.CaptureFormatIndex = value; }
            get { return _importerInvisibleControlPanelModel.CaptureFormatIndex; }
        }

        public SceneDetectMethod                          SceneDetectMethod
        {
            set { _importerControlPanelModel.SceneDetectMethod = value; }
            get { return _importerControlPanelModel.SceneDetectMethod; }
        }

        public ImportItemAssetType                        ItemAssetType
        {
            set { _importerControlPanelModel.ItemAssetType = value; }
            get { return _importerControlPanelModel.ItemAssetType; }
        }

        public bool                                       FirstTimeRunning
        {
            set { _importerInvisibleControlPanelModel.FirstTimeRunning = value; }
            get { return _importerInvisibleControlPanelModel.FirstTimeRunning; }
        }

        public bool                                       DeleteOriginalItemShowNextTimeFlag
        {
            set { _importerInvisibleControlPanelModel.DeleteOriginalItemShowNextTimeFlag = value; }
            get { return _importerInvisibleControlPanelModel.DeleteOriginalItemShowNextTimeFlag; }
        }

        public int                                        SceneDetectionInterval
        {
            set { _importerInvisibleControlPanelModel.SceneDetectionInterval = value; }
            get { return _importerInvisibleControlPanelModel.SceneDetectionInterval; }
        }

        /// <summary>
        /// Read-only; the adapter exposes the model's default interval but never copies it into
        /// SceneDetectionInterval itself.
        /// </summary>
        public int                                        DefaultSceneDetectionInterval
        {
            get { return _importerInvisibleControlPanelModel.DefaultSceneDetectionInterval; }
        }

        /// <summary>
        /// Stored as a mode enum; CollectFileSystemSettings turns it into a bool that is true only
        /// for ImportAsAnimationMode.Yes.
        /// </summary>
        public ImportAsAnimationMode                      ImportAsAnimation
        {
            set { _importerInvisibleControlPanelModel.ImportAsAnimation = value; }
            get { return _importerInvisibleControlPanelModel.ImportAsAnimation; }
        }

        public FrameRatePreset                            AnimationFrameRate
        {
            set { _importerInvisibleControlPanelModel.AnimationFrameRate = value; }
            get { return _importerInvisibleControlPanelModel.AnimationFrameRate; }
        }

        public CyriRel.Switcher                       StopCapturingOnSiganlEnds
        {
            set { _importerInvisibleControlPanelModel.StopCapturingOnSiganlEnds = value; }
            get { return (CyriRel.Switcher)_importerInvisibleControlPanelModel.StopCapturingOnSiganlEnds; }
        }

        public CaptureMode                                CaptureMode
        {
            set { _importerInvisibleControlPanelModel.CaptureMode = value; }
            get { return _importerInvisibleControlPanelModel.CaptureMode; }
        }

        /// <summary>
        /// Read-only default from the model; nothing in this adapter assigns it to CaptureMode.
        /// </summary>
        public CaptureMode                                DefaultCaptureMode
        {
            get { return _importerInvisibleControlPanelModel.DefaultCaptureMode; }
        }

        public IgnoreDuplicationMode                      IgnoreDuplication
        {
            set { _importerInvisibleControlPanelModel.IgnoreDuplication = value; }
            get { return _importerInvisibleControlPanelModel.IgnoreDuplication; }
        }

        public ItemActions                                ItemAction
        {
            set { _importerInvisibleControlPanelModel.ItemAction = value; }
            get { return _importerInvisibleControlPanelModel.ItemAction; }
        }

        public DeleteOriginalType                         DeleteOriginal
        {
            set { _importerInvisibleControlPanelModel.DeleteOriginal = value; }
            get { return _importerInvisibleControlPanelModel.DeleteOriginal; }
        }

        public DeviceType                                 LastDeviceType
        {
            set { _importerInvisibleControlPanelModel.LastDeviceType = value; }
            get { return _importerInvisibleControlPanelModel.LastDeviceType; }
        }

        public List<string>                               SelectedMediaTypesList
        {
            set { _importerInvisibleControlPanelModel.SelectedMediaTypesList = value; }
            get { return _importerInvisibleControlPanelModel.SelectedMediaTypesList; }
        }

        public Rect                                       ImportWindowLastRect
        {
            set { _importerInvisibleControlPanelModel.ImportWindowLastRect = value; }
            get { return _importerInvisibleControlPanelModel.ImportWindowLastRect; }
        }

        /// <summary>
        /// Returns the adapter's own dictionary rather than a copy, so callers edit it in place and
        /// those edits are serialized at Shutdown.
        /// </summary>
        public DeviceSettingsDictionary<VideoSettings>    VideoSettings
        {
            get { return _videoSettings; }
        }

        public DeviceSettingsDictionary<AudioSettings>    AudioSettings
        {
            get { return _audioSettings; }
        }

        /// <summary>
        /// Runs once, from the static initializer. Both models are fetched first. Their
        /// PropertyChanged events are hooked next, so later model changes reach adapter listeners.
        /// The per-device settings are then loaded through the invisible model.
        /// </summary>
        internal ImportControlPanelAdapter()
        {
            // Setup the model
            _importerControlPanelModel = PublicInterface.Get<IImporterControlPanelModel>();
            _importerInvisibleControlPanelModel = PublicInterface.Get<IImporterInvisibleControlPanelModel>();

            // Register changing event handler
            if ( null != _importerControlPanelModel )
            {
                (_importerControlPanelModel as InspectorControlPanelModel).PropertyChanged += this.OnPropertyChanged;
            }

            // CaptureFormatIndex is assigned before this adapter subscribes to the invisible
            // model, so that write is not relayed as an adapter notification.
            if ( null != _importerInvisibleControlPanelModel )
            {
                _importerInvisibleControlPanelModel.CaptureFormatIndex = 1;
                (_importerInvisibleControlPanelModel as InspectorControlPanelModel).PropertyChanged += this.OnPropertyChanged;
            }

            // Deserialization reads through the invisible model, so it must follow the model
            // lookup above.
            DeserializeVideoSettings();
            DeserializeAudioSettings();
        }

        /// <summary>
        /// Picks a stop-motion project name with no matching .axps file yet in the folder the
        /// project would go to, and stores it in StopMotionProjectName, raising its notification.
        /// The model is fetched again here instead of using the cached field. If none is found, the
        /// name becomes empty.
        /// </summary>
        public void ResetNewStopMotionProjectName()
        {
            IImporterControlPanelModel controlPanelModel = PublicInterface.Get<IImporterControlPanelModel>();
            if ( controlPanelModel == null )
            {
                this.StopMotionProjectName = string.Empty;
                return;
            }

            // The base stop-motion folder; the switch may append a subfolder, and subfolder types
            // not listed leave it unchanged.
            string folderPath = controlPanelModel.StopMotionProjectFolder;

            switch (controlPanelModel.StopMotionProjectSubFolderType)
            {
                case SubfolderType.Custom:
                    folderPath = Path.Combine(folderPath, controlPanelModel.StopMotionProjectSubFolderPath);
                    break;
                // Daily and BraverenConsumer both use a folder named from today's local date:
                // four-digit year, two-digit month and two-digit day joined by hyphens.
                case SubfolderType.DateDaily:
                case SubfolderType.BraverenConsumer:
                    DateTime dateTime = DateTime.Today;
                    string dateFolder = string.Format("{0:d4}-{1:d2}-{2:d2}", dateTime.Year, dateTime.Month, dateTime.Day);
                    folderPath = Path.Combine(folderPath, dateFolder);
                    break;
                case SubfolderType.DateMonthly:
                    DateTime dateTimeForMonth = DateTime.Today;
                    // The arguments are passed month first, but the placeholders take index 1, the
                    // year, first, so the folder reads four-digit year, hyphen, two-digit month.
                    string dateFolderOfMonth = string.Format("{1:d4}-{0:d2}", dateTimeForMonth.Month, dateTimeForMonth.Year);
                    folderPath = Path.Combine(folderPath, dateFolderOfMonth);
                    break;
            }

            // The base name is a localized string, so the file names probed depend on the UI
            // language.
            string projectNameWithoutExt = StringTranslator.GetString("ImportComponent.StopmotionProject.ProjectName");
            const string projectExt = ".axps";
            // File.Exists returns false when the folder itself does not exist, so a folder not yet
            // created yields the plain base name.
            if ( false == File.Exists(Path.Combine(folderPath, projectNameWithoutExt + projectExt)) )
            {
                this.StopMotionProjectName = projectNameWithoutExt;
                return;
            }

            // Numbering starts at 1 and climbs until a free name is found. If the plain file, (1)
            // and (2) all exist, the loop stops at 3 and the result is the base name followed by
            // (3). If the plain file and (2) exist but (1) does not, (1) is chosen.
            int fileNumber = 1;
            while ( true == File.Exists(Path.Combine(folderPath, projectNameWithoutExt + "(" + fileNumber.ToString() + ")" + projectExt)) )
            {
                fileNumber++;
            }

            // Only the name without the .axps extension is stored.
            this.StopMotionProjectName = projectNameWithoutExt + "(" + fileNumber.ToString() + ")";
        }


        /// <summary>
        /// Meant as the last call on the adapter. The settings dictionaries are serialized into the
        /// invisible model before either model's SaveChanges, so they are in that model when it
        /// saves. The event handlers are then removed so the models no longer reach this adapter.
        /// Returns true on every path.
        /// </summary>
        public bool Shutdown()
        {
            this.SerializeVideoSettings();
            this.SerializeAudioSettings();

            _importerControlPanelModel.SaveChanges();
            _importerInvisibleControlPanelModel.SaveChanges();

            if ( null != _importerControlPanelModel )
            {
                (_importerControlPanelModel as InspectorControlPanelModel).PropertyChanged -= this.OnPropertyChanged;
            }

            if ( null != _importerInvisibleControlPanelModel )
            {
                (_importerInvisibleControlPanelModel as InspectorControlPanelModel).PropertyChanged -= this.OnPropertyChanged;
            }

            return true;
        }

        /// <summary>
        /// File-name settings belong to the invisible model and target settings to the visible one,
        /// so these two resets touch different models.
        /// </summary>
        public void ResetFilenameSettings()
        {
            _importerInvisibleControlPanelModel.ResetFilenameSettings();
        }

        public void ResetTargetSettings()
        {
            _importerControlPanelModel.ResetTargetSettings();
        }

        /// <summary>
        /// Remembered device IDs can be keyed by device type or by import mode; each overload pair
        /// goes to its own model method and this adapter does not relate the two keys.
        /// </summary>
        public string GetLastDeviceID(DeviceType deviceType)
        {
            return _importerInvisibleControlPanelModel.GetLastDeviceID(deviceType);
        }

        public void SetLastDeviceID(DeviceType deviceType, string deviceID)
        {
            _importerInvisibleControlPanelModel.SetLastDeviceID(deviceType, deviceID);
        }

        public string GetLastDeviceID(ImportMode importMode)
        {
            return _importerInvisibleControlPanelModel.GetLastDeviceID(importMode);
        }

        public void SetLastDeviceID(ImportMode importMode, string deviceID)
        {
            _importerInvisibleControlPanelModel.SetLastDeviceID(importMode, deviceID);
        }

        /// <summary>
        /// Disc import uses the user's target folders, collection, tag and item action. It forces a
        /// custom file name with no prefix, never deletes originals and always ignores duplicates.
        /// An empty DvdBdFileName falls back to a localized default, while a null one differs from
        /// string.Empty and is passed through. No project folder is set.
        /// </summary>
        public ImportSettings CollectDVDBDSettings()
        {
            return new ImportSettings
            {
                VideoFolder                         = TargetVideoPath,
                VideoSubfolder                      = TargetVideoSubfolderPath,
                VideoSubfolderType                  = TargetVideoSubfolderType,

                AudioFolder                         = TargetAudioPath,
                AudioSubfolder                      = TargetAudioSubfolderPath,
                AudioSubfolderType                  = TargetAudioSubfolderType,

                PictureFolder                       = TargetImagePath,
                PictureSubfolder                    = TargetImageSubfolderPath,
                PictureSubfolderType                = TargetImageSubfolderType,

                Filename                            = (DvdBdFileName != string.Empty) ? DvdBdFileName : LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.ControlPanelAdpter.ImportFileNameDVD"),
                FilenameType                        = FilenameType.Custom,
                FilePrefixType                      = FilePrefixType.None,

                ItemAction                          = ItemAction,
                DeleteOriginal                      = DeleteOriginalType.No,

                CurrentCollection                   = CurrentCollection,
                CurrentTag                          = CurrentTag,

                ImportSubfolder                     = string.Empty,

                IgnoreDuplication                   = IgnoreDuplicationMode.IgnoreDuplication,
            };
        }

        /// <summary>
        /// The fullest settings set: it adds the project folder, subfolder and type plus the
        /// animation options. File naming, prefix, deletion and duplicate handling all come from
        /// the user's stored choices.
        /// </summary>
        public ImportSettings CollectFileSystemSettings()
        {
            return new ImportSettings
            {
                VideoFolder                         = TargetVideoPath,
                VideoSubfolder                      = TargetVideoSubfolderPath,
                VideoSubfolderType                  = TargetVideoSubfolderType,

                AudioFolder                         = TargetAudioPath,
                AudioSubfolder                      = TargetAudioSubfolderPath,
                AudioSubfolderType                  = TargetAudioSubfolderType,

                PictureFolder                       = TargetImagePath,
                PictureSubfolder                    = TargetImageSubfolderPath,
                PictureSubfolderType                = TargetImageSubfolderType,

                ProjectFolder                       = TargetProjectPath,
                ProjectSubfolder                    = TargetProjectSubfolderPath,
                ProjectSubfolderType                = TargetProjectSubfolderType,

                Filename                            = (ImportFileName != string.Empty) ? ImportFileName : LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.ControlPanelAdpter.ImportFileName"),
                FilenameType                        = FilenameType,
                FilePrefixType                      = FilePrefixType,

                ItemAction                          = ItemAction,
                DeleteOriginal                      = DeleteOriginal,

                CurrentCollection                   = CurrentCollection,
                CurrentTag                          = CurrentTag,

                ImportSubfolder                     = string.Empty,

                IgnoreDuplication                   = IgnoreDuplication,

                ImportAsAnimation                   = (ImportAsAnimation == ImportAsAnimationMode.Yes),
                AnimationFrameRate                  = AnimationFrameRate
            };
        }

        /// <summary>
        /// Same fields as CollectFileSystemSettings without the project folder and animation
        /// options, except that ItemAction is fixed to ItemActions.Import whatever ItemAction
        /// holds.
        /// </summary>
        public ImportSettings CollectImportSettings()
        {
            return new ImportSettings
            {
                VideoFolder                         = TargetVideoPath,
                VideoSubfolder                      = TargetVideoSubfolderPath,
                VideoSubfolderType                  = TargetVideoSubfolderType,

                AudioFolder                         = TargetAudioPath,
                AudioSubfolder                      = TargetAudioSubfolderPath,
                AudioSubfolderType                  = TargetAudioSubfolderType,

                PictureFolder                       = TargetImagePath,
                PictureSubfolder                    = TargetImageSubfolderPath,
                PictureSubfolderType                = TargetImageSubfolderType,

                Filename                            = (ImportFileName != string.Empty) ? ImportFileName : LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.ControlPanelAdpter.ImportFileName"),
                FilenameType                        = FilenameType,
                FilePrefixType                      = FilePrefixType,

                ItemAction                          = ItemActions.Import,
                DeleteOriginal                      = DeleteOriginal,

                CurrentCollection                   = CurrentCollection,
                CurrentTag                          = CurrentTag,

                ImportSubfolder                     = string.Empty,

                IgnoreDuplication                   = IgnoreDuplication,
            };
        }

        /// <summary>
        /// Stop-motion frames carry the current project name, are named by creation time stamp with
        /// no prefix and go under an import subfolder named StopMotion. They never delete originals
        /// and always ignore duplicates. An empty StopMotionFileName falls back to StopMotion. The
        /// stored project name is read as is, so ResetNewStopMotionProjectName must run first if a
        /// fresh name is wanted.
        /// </summary>
        public ImportSettings CollectStopMotionSettings()
        {
            return new ImportSettings
            {
                StopMotionProjectName               = StopMotionProjectName,

                VideoFolder                         = TargetVideoPath,
                VideoSubfolder                      = TargetVideoSubfolderPath,
                VideoSubfolderType                  = TargetVideoSubfolderType,

                AudioFolder                         = TargetAudioPath,
                AudioSubfolder                      = TargetAudioSubfolderPath,
                AudioSubfolderType                  = TargetAudioSubfolderType,

                PictureFolder                       = TargetImagePath,
                PictureSubfolder                    = TargetImageSubfolderPath,
                PictureSubfolderType                = TargetImageSubfolderType,

                Filename                            = (StopMotionFileName != string.Empty) ? StopMotionFileName : "StopMotion",
                FilenameType                        = FilenameType.CreationTimeStamp,
                FilePrefixType                      = FilePrefixType.None,

                ItemAction                          = ItemAction,
                DeleteOriginal                      = DeleteOriginalType.No,

                CurrentCollection                   = CurrentCollection,
                CurrentTag                          = CurrentTag,

                ImportSubfolder                     = "StopMotion",

                IgnoreDuplication                   = IgnoreDuplicationMode.IgnoreDuplication,
            };
        }

        /// <summary>
        /// Built from the stop-motion settings, so it inherits the project name, time-stamp naming
        /// and duplicate handling, and replaces only the file name (default Snapshot) and the
        /// import subfolder.
        /// </summary>
        public ImportSettings CollectSnapshotSettings()
        {
            ImportSettings importSettings           = this.CollectStopMotionSettings();
            importSettings.Filename                 = (SnapshotFileName != string.Empty) ? SnapshotFileName : "Snapshot";
            importSettings.ImportSubfolder          = "Snapshot";

            return importSettings;
        }

        /// <summary>
        /// Capture writes only to the video target, so only the video folder settings are copied.
        /// The scene detection method comes from the visible model and the interval from the
        /// invisible one. An empty CaptureFileName falls back to Capture.
        /// </summary>
        public CaptureSettings CollectCaptureSettings()
        {
            return new CaptureSettings
            {
                FolderPath                          = TargetVideoPath,
                SubfolderType                       = TargetVideoSubfolderType,
                Subfolder                           = TargetVideoSubfolderPath,
                CaptureFileName                     = (CaptureFileName != string.Empty) ? CaptureFileName : "Capture",
                CurrentTag                          = CurrentTag,
                CurrentCollection                   = CurrentCollection,
                StopCapturingOnSiganlEnds           = StopCapturingOnSiganlEnds,
                SceneDetectionSettings              = new SceneDetectionSettings
                {
                    Method                          = SceneDetectMethod,
                    Interval                        = SceneDetectionInterval,
                },
            };
        }

        /// <summary>
        /// Raises the notification for the adapter's own properties; the null check skips the raise
        /// when nobody is subscribed.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            if ( this.PropertyChanged != null )
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Converts the dictionary to a string list and hands it to the invisible model for
        /// storage; Shutdown calls this before SaveChanges.
        /// </summary>
        private void SerializeVideoSettings()
        {
            List<string> stringList = _videoSettings.Serialize();
            _importerInvisibleControlPanelModel.SerializeVideoSettings(stringList);
        }

        /// <summary>
        /// An empty stored list leaves the dictionary as constructed instead of deserializing
        /// nothing into it.
        /// </summary>
        private void DeserializeVideoSettings()
        {
            List<string> stringList = _importerInvisibleControlPanelModel.DeserializeVideoSettings();
            if ( stringList.Count > 0 )
            {
                _videoSettings.Deserialize(stringList);
            }
        }

        private void SerializeAudioSettings()
        {
            List<string> stringList = _audioSettings.Serialize();
            _importerInvisibleControlPanelModel.SerializeAudioSettings(stringList);
        }

        private void DeserializeAudioSettings()
        {
            List<string> stringList = _importerInvisibleControlPanelModel.DeserializeAudioSettings();
            if ( stringList.Count > 0 )
            {
                _audioSettings.Deserialize(stringList);
            }
        }

        /// <summary>
        /// Handler attached to both models. It re-raises their events with this adapter as sender
        /// and the same arguments, so a model property named X is reported as X on the adapter, and
        /// the model's own sender is dropped. The CurrentCollection setter also calls it directly.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ( this.PropertyChanged != null )
            {
                this.PropertyChanged(this, e);
            }
        }

        // Singleton ImportControlPanelAdapter
        private static readonly ImportControlPanelAdapter _instance = new ImportControlPanelAdapter();
    }
}
