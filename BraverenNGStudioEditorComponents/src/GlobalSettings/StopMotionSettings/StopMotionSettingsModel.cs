/*
 * Holds the stop-motion capture settings: aspect ratio, frame size and frame rate chosen from
 * VideoFormatPresets, the image duration, a speed value and three drawing-tool toggles. The three
 * selections cascade. Changing the aspect rebuilds the size list and sets SizeIndex to 0, which
 * rebuilds the frame-rate list and sets FrameRateIndex to 0, which then sets VideoFormat from that
 * item's preset. VideoFormat and ImageDuration changes are passed on to the sibling
 * StopMotionModel, which is found through the parent ImportModel. OnControlLoaded hooks
 * OnSequenceStore and OnSequenceRestore onto that model, so sequence saves write a metadata bag
 * and loads read it back and reselect the matching preset.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Threading;

using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion;
using Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools;
using System.Windows.Controls;
using System.Globalization;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.StopMotionSettings
{
    /// <summary>
    /// The index fields for aspect, size and frame rate are shared with RebuildSize and
    /// RebuildFrameRate. Those helpers read the current selections and can also overwrite the
    /// indices directly.
    /// </summary>
    public class StopMotionSettingsModel : CommandEnabledModel, IPublicInterface, IStopMotionSettingsModel
    {
        /// <summary>
        /// Used as the name of the root bag in CreateMetaDataBag and as the key read in
        /// OnSequenceRestore, so store and restore must agree on it.
        /// </summary>
        private const string STOPMOTIONMETADATATAG = "TimelineMetadata";
        /// <summary>
        /// Multiplier used by GetTimelineVisibleTimespan; an ImageDuration of 2 gives 6.0.
        /// </summary>
        private const double STOPMOTIONTIMESPAN = 3.0;
        private string _openProjectPath = String.Empty;
        private ICurrentDeviceChanger _currentDeviceChanger;
        /// <summary>
        /// Audio-ducking values are only carried through the AudioDucking metadata bag: they are
        /// written on store and overwritten on restore.
        /// </summary>
        private int _AudioDuckingLastMasterTrack;
        private int _duckingLevel = 70;
        private int _sensitivity = 10;
        private double _Attack = 0.5;
        private double _Decay = 0.5;
        private double _StartShift = 0.1;
        private double _EndShift = -0.1;
        private bool _IsApplyToSelectedClips = false;
        /// <summary>
        /// Timeline view state is round-tripped through the TimelineModel bag. On store,
        /// VisibleTimespan is written from GetTimelineVisibleTimespan(ImageDuration) rather than
        /// from this field.
        /// </summary>
        private double VisibleStartTime = 0d;
        private double VisibleTimespan = 0d;
        private double ScrubberTime = 0d;
        bool IsMagneticToolMode = true;
        bool IsVolumeKeyFrameMode = false;
        bool IsAudioScrubbing = false;
        bool IsDynamicTransitionToolMode = false;
        private SmartButtonModes SmartEditingMode = SmartButtonModes.Overwrite;
        private bool _rulerState = false;
        private bool _toolArrowState = false;
        private bool _concentricCirclesState = false;
        /// <summary>
        /// Position in _sizeList; RebuildFrameRate indexes _sizeList with it, so it must be valid
        /// whenever frame rates are rebuilt.
        /// </summary>
        private int _SizeIndex = 0;
        /// <summary>
        /// Position in _frameRateList, whose item Tags hold the VideoFormatPresets.Preset that
        /// VideoFormat is taken from.
        /// </summary>
        private int _frameRateIndex = 0;

        /// <summary>
        /// Converts between SpeedProperty's stored value and the speed value used by GetSpeed,
        /// IncreaceSpeed and DecreaceSpeed; the constructor gives it a StopMotionSpeedParam.
        /// </summary>
        private ValuePropertyDoubleConverter _conv = new ValuePropertyDoubleConverter();
        private ValuePropertyDouble _speedProperty = new ValuePropertyDouble("SpeedProperty",
            string.Empty, 0, 100, 50, 0.1, true, true, false, null, null);

        /// <summary>
        /// Changes to this property are re-raised as a "Speed" property change by OnChangeEvent
        /// once the constructor has subscribed.
        /// </summary>
        public ValuePropertyDouble SpeedProperty { get { return _speedProperty; } }
        /// <summary>
        /// Ruler, arrow and concentric-circle toggles decide the text from GetSpeedLabel and
        /// GetSpeedTooltip. Each setter raises a notification only when the value actually changes.
        /// </summary>
        public bool RulerState
        {
            get => _rulerState;
            set
            {
                if(_rulerState != value)
                {
                    _rulerState = value;
                    OnPropertyChanged(nameof(RulerState));
                }
            }
        }
        public bool ToolArrowState
        {
            get => _toolArrowState;
            set
            {
                if (_toolArrowState != value)
                {
                    _toolArrowState = value;
                    OnPropertyChanged(nameof(ToolArrowState));
                }
            }
        }

        public bool ConcentricCirclesState
        {
            get => _concentricCirclesState;
            set
            {
                if (_concentricCirclesState != value)
                {
                    _concentricCirclesState = value;
                    OnPropertyChanged(nameof(ConcentricCirclesState));
                }
            }
        }

        /// <summary>
        /// View reference; after a restore it is only used to call FreshImageDuration, and it is
        /// skipped when null.
        /// </summary>
        public StopMotionSettingsControl control
        {
            get;
            set;
        }

        /// <summary>
        /// The order matters. RebuildSize(false) matches the default aspect index of 1
        /// (non-standard). RebuildFrameRate then filters by _sizeList[0]. After that, the first
        /// frame-rate item's preset supplies the initial VideoFormat.
        /// </summary>
        public StopMotionSettingsModel()
        {
            _currentDeviceChanger = PublicInterface.Get<ICurrentDeviceChanger>();

            _speedProperty.TextConverterParam = new StopMotionSpeedParam();
            _conv.Param = new StopMotionSpeedParam();

            InitAspect();

            RebuildSize(false);
            RebuildFrameRate();

            // Both early returns also skip the ChangeEvent subscription below, so the Speed
            // notification is wired only when a preset was found.
            if (_frameRateList.Count < 1)
                return;
            VideoFormatPresets.Preset preset = _frameRateList[_frameRateIndex].Tag as VideoFormatPresets.Preset;
            if (preset == null)
                return;
            // Goes through the private setter, which also forwards the format to a StopMotionModel
            // if one can be reached.
            VideoFormat = preset.VideoSourceInfo.VideoFormat;

            _speedProperty.ChangeEvent += OnChangeEvent;
        }

        /// <summary>
        /// Index 0 selects standard presets and index 1 non-standard ones, matching the order
        /// InitAspect adds its two entries.
        /// </summary>
        private int _aspectSelectIndex = 1;
        public int AspectSelectIndex
        {
            get => _aspectSelectIndex;
            set
            {
                if (_aspectSelectIndex != value)
                {
                    _aspectSelectIndex = value;

                    // A value of -1 (no selection) is stored, but the size list is not rebuilt and
                    // no notification is raised.
                    if (_aspectSelectIndex != -1)
                    {
                        // value == 0 asks RebuildSize for standard sizes. For example, choosing
                        // index 0 lists only sizes whose presets pass
                        // VideoFormatPresets.IsStandard.
                        RebuildSize(value == 0);
                        SizeIndex = 0;

                        OnPropertyChanged(nameof(AspectSelectIndex));
                    }
                }
            }
        }

        private List<string> _AspectRatioList = new List<string>();
        public IList<string> AspectRatioList
        {
            get
            {
                return _AspectRatioList;
            }
            set
            {
                // The check compares references only; any different list instance is copied into a
                // new List and announced.
                if(_AspectRatioList != value)
                {
                    _AspectRatioList = new List<string>(value);
                    OnPropertyChanged(nameof(AspectRatioList));
                }
            }
        }

        private List<string> _sizeList = new List<string>();
        public int SizeIndex
        {
            get => _SizeIndex;
            set
            {
                if (_SizeIndex != value)
                {
                    _SizeIndex = value;
                    // As with the aspect index, -1 is stored without rebuilding or notifying. Any
                    // other value rebuilds the frame rates for the new size and selects the first
                    // one.
                    if (_SizeIndex != -1)
                    {
                        RebuildFrameRate();
                        FrameRateIndex = 0;

                        OnPropertyChanged(nameof(SizeIndex));
                    }
                }
            }
        }
        public IList<string> SizeList
        {
            get
            {
                return _sizeList;
            }
            set
            {
                if (_sizeList != value)
                {
                    _sizeList = new List<string>(value);
                    OnPropertyChanged(nameof(SizeList));
                }
            }
        }

        private List<ComboBoxItem> _frameRateList = new List<ComboBoxItem>();
        public int FrameRateIndex
        {
            get => _frameRateIndex;
            set
            {
                if (_frameRateIndex != value)
                {
                    _frameRateIndex = value;
                    if (_frameRateIndex != -1)
                    {
                        // If the selected item's Tag is not a Preset, the setter returns before
                        // updating VideoFormat or raising FrameRateIndex.
                        VideoFormatPresets.Preset preset = _frameRateList[_frameRateIndex].Tag as VideoFormatPresets.Preset;
                        if (preset == null)
                            return;

                        VideoFormat = preset.VideoSourceInfo.VideoFormat;

                        OnPropertyChanged(nameof(FrameRateIndex));
                    }
                }
            }
        }

        public IList<ComboBoxItem> FrameRateList
        {
            get
            {
                return _frameRateList;
            }
            set
            {
                if (_frameRateList != value)
                {
                    _frameRateList = new List<ComboBoxItem>(value);
                    OnPropertyChanged(nameof(FrameRateList));
                }
            }
        }

        /// <summary>
        /// Counted in frames: it is multiplied by VideoFormat.FrameLength before being passed to
        /// StopMotionModel. A restore that finds no sequence object resets it to 2.
        /// </summary>
        private int _imageDuration = 2;

        public int ImageDuration
        {
            get { return _imageDuration; }
            set 
            {
                if (_imageDuration != value)
                {
                    int oldDuration = _imageDuration;
                    _imageDuration = value;
                    StopMotionModel stopMotionModel = GetStopMotionModel();
                    if (stopMotionModel != null)
                    {
                        // Both durations are converted with the current format. For example,
                        // changing 2 to 4 passes 4 × FrameLength as the new value and 2 ×
                        // FrameLength as the old one.
                        stopMotionModel.OnImageDurationChanged(_imageDuration * VideoFormat.FrameLength, oldDuration * VideoFormat.FrameLength);
                    }
                    OnPropertyChanged("ImageDuration");
                }

            }
        }

        private VideoFormat _videoFormat;

        public VideoFormat VideoFormat
        {
            get
            {
                return _videoFormat;
            }
            // There is no equality check, so every assignment forwards the new and previous
            // formats to StopMotionModel and raises VideoFormat.
            private set
            {
                VideoFormat oldVideoFormat = _videoFormat;
                _videoFormat = value;
                StopMotionModel stopMotionModel = GetStopMotionModel();
                if (stopMotionModel != null)
                {
                    stopMotionModel.OnVideoFormatChanged(_videoFormat, oldVideoFormat);
                }
                OnPropertyChanged("VideoFormat");
            }
        }

        public ICurrentDeviceChanger CurrentDeviceChanger
        {
            get { return _currentDeviceChanger; }
        }

        public string Description
        {
            get
            {
                return "StopMotionSettings Model";
            }
        }

        /// <summary>
        /// Turns SpeedProperty changes into a "Speed" notification; changes from any other sender
        /// are ignored.
        /// </summary>
        private void OnChangeEvent(ValuePropertyBase sender, string propertyName)
        {
            if (sender.Name == "SpeedProperty")
                this.OnPropertyChanged("Speed");
        }

        /// <summary>
        /// Handler for StopMotionModel.OnSequenceStore. It builds a fresh bag from the current
        /// fields and runs a set-metadata command on the sequence object inside the caller's
        /// command sequence.
        /// </summary>
        void OnSequenceStore(IDocument document, ISequence sequence, ICommandSequence CommandSequence)
        {
            ValuePropertyBag bag = this.CreateMetaDataBag();
            IObjectSetMetadataCommand objectSetMetadataCommand = this.CreateCommand<IObjectSetMetadataCommand>();
            objectSetMetadataCommand.Metadata = bag.XMLValueTree;
            objectSetMetadataCommand.SetObject(sequence.ObjectId);
            CommandSequence.Execute(objectSetMetadataCommand);

        }
        /// <summary>
        /// Handler for StopMotionModel.OnSequenceRestore. It reads the stored bag back into the
        /// fields and then reselects aspect, size and frame rate to match the sequence's own video
        /// format.
        /// </summary>
        void OnSequenceRestore(IDocument document, ISequence sequence)
        {
            IObjectSnapshot metadataObject = document.GetObject(sequence.ObjectId);
            if (metadataObject != null)
            {
                string metadata = metadataObject.GetMetadata(STOPMOTIONMETADATATAG);
                if (metadata != null)
                {

                    // The bag is first built from the current values and the stored XML is merged
                    // into it. The lookups below then read by name, so each name and property type
                    // must match CreateMetaDataBag.
                    ValuePropertyBag bag = this.CreateMetaDataBag();
                    bag.XMLMerge(metadata);
                    VisibleStartTime = ((bag.GetProperty("VisibleStartTime") as ValuePropertyDouble).Value);
                    VisibleTimespan = ((bag.GetProperty("VisibleTimespan") as ValuePropertyDouble).Value);
                    ScrubberTime = ((bag.GetProperty("ScrubberTime") as ValuePropertyDouble).Value);
                    IsMagneticToolMode = ((bag.GetProperty("IsMagneticToolMode") as ValuePropertyBool).Value);
                    IsVolumeKeyFrameMode = ((bag.GetProperty("IsVolumeKeyFrameMode") as ValuePropertyBool).Value);
                    IsAudioScrubbing = ((bag.GetProperty("IsAudioScrubbing") as ValuePropertyBool).Value);
                    IsDynamicTransitionToolMode = ((bag.GetProperty("IsDynamicTransitionToolMode") as ValuePropertyBool).Value);
                    // The editing mode is stored as an int and cast back to SmartButtonModes.
                    SmartEditingMode = (SmartButtonModes)((bag.GetProperty("EditingMode") as ValuePropertyInt).Value);

                    _AudioDuckingLastMasterTrack = ((bag.GetProperty("MasterTrackIndex") as ValuePropertyInt).Value);
                    _duckingLevel = ((bag.GetProperty("DuckingLevel") as ValuePropertyInt).Value);
                    _sensitivity = ((bag.GetProperty("Sensitivity") as ValuePropertyInt).Value);
                    _Attack = ((bag.GetProperty("Attack") as ValuePropertyDouble).Value);
                    _Decay = ((bag.GetProperty("Decay") as ValuePropertyDouble).Value);
                    _StartShift = ((bag.GetProperty("StartShift") as ValuePropertyDouble).Value);
                    _EndShift = ((bag.GetProperty("EndShift") as ValuePropertyDouble).Value);
                    _IsApplyToSelectedClips = ((bag.GetProperty("IsApplyToSelectedClips") as ValuePropertyBool).Value);

                    // Assigned to the field directly, so StopMotionModel gets no
                    // OnImageDurationChanged call here. The view is refreshed through
                    // control.FreshImageDuration at the end.
                    _imageDuration = (bag.GetProperty("ImageDuration") as ValuePropertyInt).Value;

                    StopMotionModel stopMotionModel = GetStopMotionModel();
                    if (stopMotionModel != null)
                    {
                        stopMotionModel.SmoothMotionProperty.Value = (bag.GetProperty("SmoothValue") as ValuePropertyDouble).Value;
                        stopMotionModel.IsSmoothMode = (bag.GetProperty("IsStopMotionSmooth") as ValuePropertyBool).Value;
                    }

                    // fpIndex stays -1 if the sequence reports no video format or no preset's
                    // format equals it.
                    VideoFormat sequenceVFormat = new VideoFormat();
                    int fpIndex = -1;

                    if (sequence.GetVideoFormat(ref sequenceVFormat))
                    {
                        for (int i = 0; i < VideoFormatPresets.Presets.Count; i++)
                        {
                            VideoFormat format = VideoFormatPresets.Presets[i].VideoSourceInfo.VideoFormat;
                            if (format.Equals(sequenceVFormat))
                            {
                                fpIndex = i;
                                break;
                            }
                        }
                    }
                    // The lists are rebuilt only when the matched preset differs from the one
                    // currently selected. When nothing matched (-1), the currently selected preset
                    // is used as the fallback below.
                    if (fpIndex != VideoFormatPresets.Presets.IndexOf(FrameRateList[FrameRateIndex].Tag as VideoFormatPresets.Preset))
                    {
                        VideoFormatPresets.Preset preset = fpIndex != -1 ?
                                VideoFormatPresets.Presets[fpIndex] :
                                _frameRateList[_frameRateIndex].Tag as VideoFormatPresets.Preset;

                        // Set on the field rather than through AspectSelectIndex, which avoids the
                        // setter's cascade. RebuildFrameRate below reads this value, so it must be
                        // set first.
                        _aspectSelectIndex = VideoFormatPresets.IsStandard(preset.VideoSourceInfo.VideoFormat) ? 0 : 1;

                        // Passing the preset makes RebuildSize set _SizeIndex to that preset's
                        // size and fill _sizeList silently. RebuildFrameRate then filters by that
                        // size and sets _frameRateIndex to the preset's position.
                        RebuildSize(VideoFormatPresets.IsStandard(preset.VideoSourceInfo.VideoFormat), preset);
                        RebuildFrameRate(preset);

                        VideoFormat = preset.VideoSourceInfo.VideoFormat;

                        // Raising the list notifications can lead bound selectors to write back
                        // SizeIndex or FrameRateIndex. The saved indices are put back directly
                        // before the index notifications are raised.
                        int oldSizeIndex = _SizeIndex;
                        int oldFrameRateIndex = _frameRateIndex;

                        OnPropertyChanged(nameof(SizeList));
                        OnPropertyChanged(nameof(FrameRateList));

                        _SizeIndex = oldSizeIndex;
                        _frameRateIndex = oldFrameRateIndex;

                        OnPropertyChanged(nameof(AspectSelectIndex));
                        OnPropertyChanged(nameof(SizeIndex));
                        OnPropertyChanged(nameof(FrameRateIndex));
                    }
                }

            }
            else
            {
                // This runs only when the sequence has no object snapshot. It uses the setter, so
                // StopMotionModel is told about the reset; a snapshot without stored metadata
                // changes nothing.
                ImageDuration = 2;
            }
            if (control != null)
            {
                control.FreshImageDuration();
            }
        }

        /// <summary>
        /// The span grows linearly with duration and is halved from 15 upward: 4 gives 12.0, 14
        /// gives 42.0, 15 gives 22.5 and 20 gives 30.0.
        /// </summary>
        double GetTimelineVisibleTimespan(int imageDuration)
        {
            double timeSpan = imageDuration * STOPMOTIONTIMESPAN;
            if (imageDuration >= 15)
                timeSpan = timeSpan / 2;
            return timeSpan;
        }

        /// <summary>
        /// Builds a root bag named STOPMOTIONMETADATATAG with three child bags, TimelineModel,
        /// AudioDucking and StopMotionSettings, each filled from the current fields.
        /// OnSequenceRestore reads the same names back.
        /// </summary>
        private ValuePropertyBag CreateMetaDataBag()
        {
            ValuePropertyDouble ScrubberTimeProperty = new ValuePropertyDouble("ScrubberTime", string.Empty, 0, double.MaxValue, 0, 0.01, true, true, false, null, null);
            ScrubberTimeProperty.Value = ScrubberTime;
            ValuePropertyDouble VisibleStartTimeProperty = new ValuePropertyDouble("VisibleStartTime", string.Empty, 0, double.MaxValue, 0, 0.01, true, true, false, null, null);
            VisibleStartTimeProperty.Value = VisibleStartTime;
            ValuePropertyDouble VisibleTimespanProperty = new ValuePropertyDouble("VisibleTimespan", string.Empty, 0, double.MaxValue, 0, 0.01, true, true, false, null, null);
            VisibleTimespanProperty.Value = GetTimelineVisibleTimespan(ImageDuration);
            ValuePropertyBool IsMagneticToolModeProperty = new ValuePropertyBool("IsMagneticToolMode", string.Empty, false, true, true, false, null, null);
            IsMagneticToolModeProperty.Value = IsMagneticToolMode;
            ValuePropertyBool IsVolumeKeyFrameModeProperty = new ValuePropertyBool("IsVolumeKeyFrameMode", string.Empty, false, true, true, false, null, null);
            IsVolumeKeyFrameModeProperty.Value = IsVolumeKeyFrameMode;
            ValuePropertyBool IsAudioScrubbingProperty = new ValuePropertyBool("IsAudioScrubbing", string.Empty, false, true, true, false, null, null);
            IsAudioScrubbingProperty.Value = IsAudioScrubbing;
            ValuePropertyBool IsDynamicTransitionToolModeProperty = new ValuePropertyBool("IsDynamicTransitionToolMode", string.Empty, false, true, true, false, null, null);
            IsDynamicTransitionToolModeProperty.Value = IsDynamicTransitionToolMode;
            ValuePropertyInt EditingModeProperty = new ValuePropertyInt("EditingMode", string.Empty, 0, (int)SmartButtonModes.Ripple, 0);
            EditingModeProperty.Value = (int)SmartEditingMode;
            // ExportSettings is written with its initial value only; no field feeds it and restore
            // does not read it.
            ValuePropertyString ExportSettingsProperty = new ValuePropertyString("ExportSettings", "Export Settings", "Hint", string.Empty, false, true, false, false, String.Empty, null);
            ValuePropertyBag TimelinePropertyBag = new ValuePropertyBag("TimelineModel");
            TimelinePropertyBag.AddProperty(ScrubberTimeProperty);
            TimelinePropertyBag.AddProperty(VisibleStartTimeProperty);
            TimelinePropertyBag.AddProperty(VisibleTimespanProperty);
            TimelinePropertyBag.AddProperty(ExportSettingsProperty);
            TimelinePropertyBag.AddProperty(IsMagneticToolModeProperty);
            TimelinePropertyBag.AddProperty(IsVolumeKeyFrameModeProperty);
            TimelinePropertyBag.AddProperty(IsAudioScrubbingProperty);
            TimelinePropertyBag.AddProperty(IsDynamicTransitionToolModeProperty);
            TimelinePropertyBag.AddProperty(EditingModeProperty);

            ValuePropertyBag AudioDuckingBag = new ValuePropertyBag("AudioDucking");
            ValuePropertyInt MasterTrackIndexProperty = new ValuePropertyInt("MasterTrackIndex", -1, Int32.MaxValue, _AudioDuckingLastMasterTrack);
            AudioDuckingBag.AddProperty(MasterTrackIndexProperty);
            ValuePropertyInt DuckingLevelProperty = new ValuePropertyInt("DuckingLevel", -1, Int32.MaxValue, _duckingLevel);
            AudioDuckingBag.AddProperty(DuckingLevelProperty);
            ValuePropertyInt SensitivityProperty = new ValuePropertyInt("Sensitivity", -1, Int32.MaxValue, _sensitivity);
            AudioDuckingBag.AddProperty(SensitivityProperty);
            ValuePropertyDouble AttackProperty = new ValuePropertyDouble("Attack", string.Empty, 0, 6, 1, true, true, false, null, null);
            AttackProperty.Value = _Attack;
            AudioDuckingBag.AddProperty(AttackProperty);
            ValuePropertyDouble DecayProperty = new ValuePropertyDouble("Decay", string.Empty, 0, 6, 1, true, true, false, null, null);
            DecayProperty.Value = _Decay;
            AudioDuckingBag.AddProperty(DecayProperty);
            ValuePropertyDouble StartShiftProperty = new ValuePropertyDouble("StartShift", string.Empty, -1, 1, 0, true, true, false, null, null);
            StartShiftProperty.Value = _StartShift;
            AudioDuckingBag.AddProperty(StartShiftProperty);
            ValuePropertyDouble EndShiftProperty = new ValuePropertyDouble("EndShift", string.Empty, -1, 1, 0, true, true, false, null, null);
            EndShiftProperty.Value = _EndShift;
            AudioDuckingBag.AddProperty(EndShiftProperty);
            ValuePropertyBool IsApplyToSelectedClipsProperty = new ValuePropertyBool("IsApplyToSelectedClips", string.Empty, true, true, true, false, null, null);
            IsApplyToSelectedClipsProperty.Value = _IsApplyToSelectedClips;
            AudioDuckingBag.AddProperty(IsApplyToSelectedClipsProperty);

            ValuePropertyBag StopMotionSetingBag = new ValuePropertyBag("StopMotionSettings");
            ValuePropertyInt ImageDurationProperty = new ValuePropertyInt("ImageDuration", -1, Int32.MaxValue, _imageDuration);
            ValuePropertyBool IsStopMotionSmoothProperty = new ValuePropertyBool("IsStopMotionSmooth", string.Empty, false, true, true, false, null, null);
            // If no StopMotionModel is reachable, the smooth flag and smooth value keep these
            // constructor values in the stored bag.
            ValuePropertyDouble SmoothValueProperty = new ValuePropertyDouble("SmoothValue", string.Empty, 50, 100, 50, 0.01, true, true, false, null, null);

            StopMotionModel stopMotionModel = GetStopMotionModel();
            if (stopMotionModel != null)
            {
                IsStopMotionSmoothProperty.Value = stopMotionModel.IsSmoothMode;
                SmoothValueProperty.Value = stopMotionModel.SmoothMotionProperty.Value;
            }
            StopMotionSetingBag.AddProperty(ImageDurationProperty);
            StopMotionSetingBag.AddProperty(IsStopMotionSmoothProperty);
            StopMotionSetingBag.AddProperty(SmoothValueProperty);
            ValuePropertyBag metaDataBag = new ValuePropertyBag(STOPMOTIONMETADATATAG);
            metaDataBag.AddProperty(TimelinePropertyBag);
            metaDataBag.Add(AudioDuckingBag);
            metaDataBag.Add(StopMotionSetingBag);
            return metaDataBag;
        }

        /// <summary>
        /// Localized aspect entries. The first entry becomes index 0 (standard) and the second
        /// becomes index 1, which is the meaning AspectSelectIndex relies on.
        /// </summary>
        private void InitAspect()
        {
            string build_in_4_3 = StringTranslator.GetString("ResolutionControl.AspectCBItem");
            string build_in_16_9 = StringTranslator.GetString("ResolutionControl.WidescreenCBItem");

            List<string> aspectRatioList = new List<string>();
            aspectRatioList.Add(build_in_4_3);
            aspectRatioList.Add(build_in_16_9);

            AspectRatioList = aspectRatioList;
        }

        /// <summary>
        /// Collects each distinct Size string from mono presets whose standard flag matches
        /// IsStandart. Ultra-high-definition sizes are added only on a 64-bit OS. Without a preset
        /// the list is published through SizeList; with one, the list and _SizeIndex are set
        /// silently, and _SizeIndex is -1 if that size is absent.
        /// </summary>
        private void RebuildSize(bool IsStandart, VideoFormatPresets.Preset selectpreset = null)
        {
            List<string> sizeList = new List<string>();
            for (int count = 0; count < VideoFormatPresets.Presets.Count; count++)
            {
                VideoFormat vFormat = VideoFormatPresets.Presets[count].VideoSourceInfo.VideoFormat;
                if (!sizeList.Contains(VideoFormatPresets.Presets[count].Size))
                {
                    if (VideoFormatPresets.Presets[count].VideoSourceInfo.VideoFormat.StereoscopicType == StereoscopicType.Mono)
                    {
                        // Equivalent to IsStandard(vFormat) == IsStandart.
                        if (VideoFormatPresets.IsStandard(vFormat) && IsStandart || !VideoFormatPresets.IsStandard(vFormat) && !IsStandart)
                        {
                            if (OSVersionUtil.Is64BitOS || !VideoFormatPresets.IsUltraHighDefinition(vFormat))
                                sizeList.Add(VideoFormatPresets.Presets[count].Size);
                        }
                    }
                }
            }
            if (selectpreset == null)
                SizeList = sizeList;
            else
            {
                _SizeIndex = sizeList.IndexOf(selectpreset.Size);
                _sizeList = new List<string>(sizeList);
            }
        }

        /// <summary>
        /// Keeps the mono presets with the selected size and the aspect's standard flag. Each
        /// becomes a ComboBoxItem showing the Framerate text, with the preset as its Tag. With a
        /// preset given, the list and _frameRateIndex are set without notifications.
        /// </summary>
        private void RebuildFrameRate(VideoFormatPresets.Preset selectpreset = null)
        {
            List<ComboBoxItem> frameRateList = new List<ComboBoxItem>();
            for (int count = 0; count < VideoFormatPresets.Presets.Count; count++)
            {
                VideoFormat vFormat = VideoFormatPresets.Presets[count].VideoSourceInfo.VideoFormat;
                if (VideoFormatPresets.Presets[count].Size != _sizeList[_SizeIndex] ||
                    !VideoFormatPresets.IsStandard(vFormat) != (AspectSelectIndex == 1))
                    continue;

                if (vFormat.StereoscopicType != StereoscopicType.Mono)
                    continue;
                ComboBoxItem item = new ComboBoxItem();
                item.Content = VideoFormatPresets.Presets[count].Framerate;
                item.Tag = VideoFormatPresets.Presets[count];
                frameRateList.Add(item);
                // _frameRateIndex becomes the preset's position in the filtered list, not in
                // VideoFormatPresets.Presets. It is left unchanged if the preset is filtered out.
                if (selectpreset != null && count == VideoFormatPresets.Presets.IndexOf(selectpreset))
                    _frameRateIndex = frameRateList.Count - 1;
            }
            if (selectpreset == null)
                FrameRateList = frameRateList;
            else
            {
                _frameRateList = new List<ComboBoxItem>(frameRateList);
            }
        }
        /// <summary>
        /// Returns null unless the parent model is an ImportModel; the other lookups in this class
        /// go through this method.
        /// </summary>
        private ImportModel GetImportModel()
        {
            if (ParentModel == null || !(ParentModel is ImportModel))
                return null;

            return ParentModel as ImportModel;
        }

        /// <summary>
        /// Searches the import model for a VideoDeviceModel, passing true as FindModel's second
        /// argument. It returns null when there is no import model or no match.
        /// </summary>
        private VideoDeviceModel GetVideoDeviceModel()
        {
            ImportModel importModel = GetImportModel();
            if (importModel != null)
            {
                IModel model = importModel.FindModel(typeof(VideoDeviceModel), true);
                if (model != null)
                {
                    return model as VideoDeviceModel;
                }
            }

            return null;
        }

        /// <summary>
        /// If the StopMotionModel is not reachable yet, the call queues itself again on the current
        /// thread's dispatcher. Each queued retry passes true and first sleeps 300 ms on that
        /// thread. Handlers are attached only while the model's OnSequenceRestore is empty, so
        /// repeated loads don't add duplicates.
        /// </summary>
        public void OnControlLoaded(bool bInvoke = false)
        {
            if (bInvoke)
                System.Threading.Thread.Sleep(300);
            StopMotionModel model = GetStopMotionModel();
            if (model == null)
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<bool>(OnControlLoaded), true);
            else
            {
                if (model.OnSequenceRestore == null)
                {
                    model.OnSequenceRestore += OnSequenceRestore;
                    model.OnSequenceStore += OnSequenceStore;
                }
            }
        }

        /// <summary>
        /// Opens a pending project path held by ImportModel and then clears it, so each path is
        /// opened once. Nothing happens if either model is missing or the path is empty.
        /// </summary>
        public void OpenStopMotionProject()
        {
            StopMotionModel model = GetStopMotionModel();
            ImportModel importModel = GetImportModel();
            if (model != null && importModel != null && !string.IsNullOrEmpty(importModel.StopMotionProjectFilePath))
            {
                model.OpenProject(importModel.StopMotionProjectFilePath, true);
                importModel.StopMotionProjectFilePath = string.Empty;
            }
        }

        public void InitDrawingBoard()
        {
            // Writes the field directly, so no ShapeType notification is raised.
            _shapeType = ToolType.Pointer;
        }

        private ToolType _shapeType;
        public ToolType ShapeType
        {
            get
            {
                return _shapeType;
            }
            set
            {
                if (_shapeType != value)
                {
                    _shapeType = value;
                    OnPropertyChanged("ShapeType");
                }
            }
        }

        /// <summary>
        /// Converts the stored SpeedProperty value into the speed value through _conv, using the
        /// current culture.
        /// </summary>
        public double GetSpeed()
        {
            return Convert.ToDouble(_conv.Convert(SpeedProperty.Value, typeof(double), null, CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// The step is applied to the converted speed and the result is converted back before being
        /// stored. The same applies to DecreaceSpeed with the step subtracted.
        /// </summary>
        public void IncreaceSpeed()
        {
            SpeedProperty.Value = Convert.ToDouble(_conv.ConvertBack(GetSpeed() + SpeedProperty.Granularity, typeof(double), null, CultureInfo.CurrentCulture));
        }

        public void DecreaceSpeed()
        {
            SpeedProperty.Value = Convert.ToDouble(_conv.ConvertBack(GetSpeed() - SpeedProperty.Granularity, typeof(double), null, CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Non-recursive lookup (false) of the sibling StopMotionModel under the ImportModel. It
        /// returns null when either model is missing, and callers check for that.
        /// </summary>
        public StopMotionModel GetStopMotionModel()
        {
            ImportModel importModel = GetImportModel();
            if (importModel == null)
                return null;
            return importModel.FindModel(typeof(StopMotionModel), false) as StopMotionModel;
        }
        public string GetSpeedLabel()
        {
            // The ruler or concentric-circle toggle selects the speed label; otherwise the null
            // label is returned.
            if (_rulerState || _concentricCirclesState)
            {
                return StringTranslator.GetString("ImportComponent.StopmotionSettings.SpeedLabel");
            }
            return StringTranslator.GetString("ImportComponent.StopmotionSettings.SpeedLabelNull");
        }

        public string GetSpeedTooltip()
        {
            // Precedence is ruler or circles first, then the arrow, then the null tooltip.
            if (_rulerState || _concentricCirclesState)
            {
                return string.Format(StringTranslator.GetString("ImportComponent.StopmotionSettings.SpeedTooltip"));
            }

            if (_toolArrowState)
            {
                return string.Format(StringTranslator.GetString("ImportComponent.StopmotionSettings.SpeedTooltipArrow"));
            }
            return string.Format(StringTranslator.GetString("ImportComponent.StopmotionSettings.SpeedTooltipNull"));
        }

        /// <summary>
        /// Clears all three tool toggles; each setter raises a notification only for a toggle that
        /// was on.
        /// </summary>
        public void ResetValue()
        {
            RulerState = false;
            ConcentricCirclesState = false;
            ToolArrowState = false;
        }
    }
}
