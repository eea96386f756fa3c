/*
 * Wraps one capture device, described by a GalrozaDeviceInfo, around a CyriRel capture control and
 * the video, audio, preview and scene-detector controls obtained from it. Create picks the
 * subclass, Activate creates the capture control through CaptureManager2, builds the profile set
 * and fetches the sub-controls, and Deactivate or Dispose releases them in reverse order. Activate
 * must run before previewing or capturing. StartPreview, StartCapture and Stop move _deviceState
 * between Inactive, Previewing, Capturing and Failed. Nearly every property forwards to
 * _captureControl under _lockObj and returns a fixed default while no control exists. ProfileSet
 * caches capture profiles per video standard and format, keeping editable copies under separate
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Threading;

using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Import.CaptureManagement;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.Api.CyriRel;

using CyriRel;
using TimeCode = CyriRel.TimeCode;
using VideoStandard = Braveren.NGStudio.ElromexTools.VideoStandard;
using Braveren.NGStudio.ElromexTools;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
    /// <summary>
    /// Public members may run before Activate or after Deactivate, so each one checks the control
    /// it needs for null and falls back to a default instead of failing.
    /// </summary>
    public class PinnacleDevice : CaptureDevice, IDisposable
    {
        /// <summary>
        /// Inactive is the initial state and the state after Stop. Previewing and Capturing are set
        /// only after the driver reports a successful start. Failed is set when a start fails, and
        /// StartPreview accepts it as a state to retry from.
        /// </summary>
        public enum DeviceState
        {
            Inactive,
            Previewing,
            Capturing,
            Failed
        };

        private static class ProfileHelper
        {
            public static bool IsNtscProfile(Profile profile)
            {
                // UpdateProfileSet uses these two predicates to split the driver's profiles: a
                // VideoStandard field of 0 files a profile under NTSC, 1 files it under PAL, and
                // any other value lands in neither list.
                return profile.VideoStandard == 0;
            }

            public static bool IsPalProfile(Profile profile)
            {
                return profile.VideoStandard == 1;
            }

            public static int GetProfileIndex(CaptureFormat format)
            {
                // Splits formats into two groups: 0 for the four formats in customFormats, 1 for
                // every other format. For example, DV gives 0 and a format missing from the array
                // gives 1. GetProfile and _lastAccessed work in these group numbers, not in
                // formats.
                return customFormats.Contains(format) ? 0 : 1;
            }

            /// <summary>
            /// Static field initializers run before the first call into the class, so
            /// GetProfileIndex always sees the filled array.
            /// </summary>
            static CaptureFormat[] customFormats =
                { CaptureFormat.DV,
                  CaptureFormat.DIVX,
                  CaptureFormat.MJPEG,
                  CaptureFormat.MPEG4  };
        }

        /// <summary>
        /// Capture profiles keyed by video standard and capture format.
        /// </summary>
        public class ProfileSet :
            Dictionary2<VideoStandard, CaptureFormat,
                        CaptureProfile>
        {
            /// <value>
            /// Returns profile with localized custom from list of profiles
            /// </value>
            /// <param name="key">The key.</param>
            /// <param name="index">The index.</param>
            public CaptureProfile GetProfile(VideoStandard key, int index)
            {
                //Temporary hack while we don't have support of secam format
                if (key == VideoStandard.SECAM && !ContainsKey(key))
                {
                    // Registers the PAL entry under the SECAM key the first time SECAM is
                    // requested. The key then exists, so later calls skip this step and read the
                    // PAL profiles.
                    Add(key, this[VideoStandard.PAL]);
                }

                CaptureProfile profile = null;
                if (ContainsKey(key))
                {
                    // Returns the first stored profile, in the inner map's enumeration order,
                    // whose format falls in the requested group. With index 0 this is the first of
                    // DV, DIVX, MJPEG or MPEG4 that is present.
                    foreach (KeyValuePair<CaptureFormat, CaptureProfile> item in this[key])
                    {
                        if (index == ProfileHelper.GetProfileIndex(item.Key))
                        {
                            profile = item.Value;

                            // A null entry in the matching slot ends the search at once and leaves
                            // _lastAccessed unchanged, so the caller gets null.
                            if (profile == null)
                            {
                                break;
                            }

                            // Remembers the group that resolved, so a later GetCustomProfile with
                            // no stored custom copy starts from the same group.
                            _lastAccessed = index;
                            break;
                        }
                    }
                }
                // Null when the standard is missing, when no format matches the group, or when the
                // matching slot holds null.
                return profile;
            }

            public CaptureProfile GetCustomProfile(VideoStandard key)
            {
                // Custom copies live in the same dictionary under the standard's integer value
                // plus 10, next to the driver profiles. SetCustomProfile and ResetCustoms compute
                // the key the same way.
                VideoStandard customKey = (VideoStandard)((int)key + 10);

                // First tries the custom copy for the format last passed to SetCustomProfile. If
                // that copy is gone, it clones the driver profile from the last accessed group.
                // That path returns null when GetProfile finds nothing.
                if (ContainsKey(customKey) &&
                    _lastUsedFormats.ContainsKey(customKey))
                {
                    CaptureFormat format = _lastUsedFormats[customKey];
                    if (this[customKey].ContainsKey(format))
                    {
                        return this[customKey][format];
                    }
                }

                return SetCustomProfile(key, GetProfile(key, _lastAccessed));
            }

            public CaptureProfile SetCustomProfile(VideoStandard key,
                                                   CaptureProfile profile)
            {
                // A null input is logged and returns null without touching _lastUsedFormats or the
                // stored entries.
                if (profile == null)
                {
                    DebugLog.Trace(DebugLog.GalrozaDeviceUser, CyriRel.DebugLog.ErrorLevel,
                                   "Profile set: input profile is null.");
                    return null;
                }

                VideoStandard customKey = (VideoStandard)((int)key + 10);
                // The new copy gets its own BaseProfile from BaseProfile.Clone() and then takes
                // the remaining settings from the input through ApplyFromProfile.
                CaptureProfile cloned = new CaptureProfile();

                // The format is recorded before storing so that GetCustomProfile can find this
                // copy again by format.
                _lastUsedFormats[customKey] = profile.CaptureFormat;
                cloned.BaseProfile = profile.BaseProfile.Clone();
                cloned.ApplyFromProfile(profile);

                // If the custom slot already exists and holds a different object, that object is
                // replaced by the new copy, but the caller gets back the profile it passed in. If
                // the slot already holds the input, nothing changes. A new slot receives the copy,
                // and the copy is returned.
                if (Contains(customKey, profile.CaptureFormat))
                {
                    if (profile != this[customKey][profile.CaptureFormat])
                    {
                        this[customKey][profile.CaptureFormat] = cloned;
                    }
                }
                else
                {
                    Add(customKey, cloned.CaptureFormat, cloned);
                    profile = cloned;
                }

                return profile;
            }

            /// <summary>
            /// Lists the formats stored for one standard; the set is filled per format by
            /// SetupProfileSet.
            /// </summary>
            public IEnumerable<CaptureFormat> Keys2(VideoStandard key1)
            {
                return this[key1].Keys;
            }

            /// <summary>
            /// Drops the three custom keys and the format memory. Driver profiles stay, so
            /// GetCustomProfile will start again from a fresh copy.
            /// </summary>
            public void ResetCustoms()
            {
                Remove((VideoStandard)((int)VideoStandard.NTSC + 10));
                Remove((VideoStandard)((int)VideoStandard.PAL + 10));
                Remove((VideoStandard)((int)VideoStandard.SECAM + 10));
                _lastUsedFormats.Clear();
            }
            /// <summary>
            /// Keyed by the custom key (standard plus 10), not by the plain standard.
            /// </summary>
            internal Dictionary<VideoStandard, CaptureFormat> _lastUsedFormats =
                new Dictionary<VideoStandard, CaptureFormat>();
            /// <summary>
            /// Holds a group number from GetProfileIndex, either 0 or 1. GetProfile sets it, and
            /// SetupProfileSet sets it to the group of the driver's current format.
            /// </summary>
            internal int _lastAccessed = 0;
        }

        /// <summary>
        /// PInitializes this instance.
        /// </summary>
        protected PinnacleDevice(GalrozaDeviceInfo device) : base(device.Name, device.Id.ToString())
        {
            // Setup events of ICollectionView wrapped object
            SelectedItemChanging += OnVideoSourceChanging;
            // Both handlers are hooked before the sources are added. OnVideoSourceChanging stops a
            // running preview, and OnVideoSourceChanged pushes the new source to the video control
            // once the device is activated.
            SelectedItemChanged += OnVideoSourceChanged;

            foreach (VideoSourceInfo videoSource in device.VideoSources)
            {
                // The position of each source in _items becomes the VideoSourceIndex and
                // AudioSourceIndex stored in saved settings, and the VideoSettings setter maps
                // that index back to a source.
                _items.Add(videoSource);
            }

            // Shortens the name before the creation trace, so the trace already shows the
            // shortened name.
            MakeDeviceNameShort();
            TraceEvent(string.Format("created - {0}\n", device.Name));
        }

        /// <summary>
        /// Creates the specified device info.
        /// </summary>
        /// <param name="deviceInfo">The device info.</param>
        /// <returns></returns>
        public static PinnacleDevice Create(GalrozaDeviceInfo deviceInfo)
        {
            // The constructor is protected, so callers outside the hierarchy get devices from
            // here. DV and DVTS device GUIDs yield ControllableDevice, the webcam GUID yields
            // WebcamDevice, and any other GUID yields the base class.
            PinnacleDevice device = null;
            if (deviceInfo.DeviceId == DeviceGuids.DV ||
                deviceInfo.DeviceId == DeviceGuids.DVTS)
            {
                device = new ControllableDevice(deviceInfo);
            }
            else if (deviceInfo.DeviceId == DeviceGuids.WEBCAM)
            {
                device = new WebcamDevice(deviceInfo);
            }
            else
            {
                device = new PinnacleDevice(deviceInfo);
            }

            return device;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the aspect ratio.
        /// </summary>
        /// <value>The aspect ratio.</value>
        public AspectRatio AspectRatio
        {
            get
            {
                // Normal is reported while there is no capture control.
                AspectRatio ratio = AspectRatio.Normal;

                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        ratio = (AspectRatio)_captureControl.AspectRatio;
                    }
                }

                return ratio;
            }

            set
            {
                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        // The value is also kept in _customAspectRatio so that Activate and
                        // SetProfile can apply it again after a new control or profile. Without a
                        // control, the value is dropped and not remembered.
                        _customAspectRatio = _captureControl.AspectRatio = (int)value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the audio level left.
        /// </summary>
        /// <value>The audio level left.</value>
        public virtual DeviceParameter AudioLevelLeft
        {
            get
            {
                DeviceParameter devParam = null;

                lock (_lockObj)
                {
                    if (_audioControl != null)
                    {
                        // Null before Activate and after Deactivate, when no audio control exists.
                        devParam = _audioControl.LevelLeftParam;
                    }
                }

                return devParam;
            }
        }

        /// <summary>
        /// Gets the audio level right.
        /// </summary>
        /// <value>The audio level right.</value>
        public virtual DeviceParameter AudioLevelRight
        {
            get
            {
                DeviceParameter devParam = null;

                lock (_lockObj)
                {
                    if (_audioControl != null)
                    {
                        devParam = _audioControl.LevelRightParam;
                    }
                }
                return devParam;
            }
        }

        /// <summary>
        /// Gets or sets the audio settings.
        /// </summary>
        public AudioSettings AudioSettings
        {
            get
            {
                AudioSettings audioSettings = null;
                lock (_lockObj)
                {
                    if (_audioControl != null)
                    {
                        // Null without an audio control. The audio source index is the position of
                        // the selected video source in _items, because audio follows the video
                        // input choice.
                        audioSettings = new AudioSettings
                        {
                            DeviceName = Name,
                            AudioSourceIndex = _items.IndexOf(SelectedVideoSource),
                            IsMono = _audioControl.IsMono,
                            Balance = _audioControl.Balance,
                            Volume = _audioControl.Volume
                        };
                    }
                }
                return audioSettings;
            }
            set
            {
                lock (_lockObj)
                {
                    if (_audioControl != null)
                    {
                        // Only Balance and Volume are written back. IsMono and the source index in
                        // the incoming settings are ignored. A null value is dereferenced whenever
                        // an audio control exists.
                        _audioControl.Balance.Value = value.Balance.Value;
                        _audioControl.Volume.Value = value.Volume.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can detect scenes.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can detect scenes; otherwise, <c>false</c>.
        /// </value>
        public bool CanDetectScenes
        {
            get
            {
                // Reflects the list that UpdateSceneDetect fills. The list stays empty until that
                // method runs with a capture control present.
                return _sceneDetectionMethods.Count != 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether scene icon is available.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance; otherwise, <c>false</c>.
        /// </value>
        public bool IsScenePiconAvailable
        {
            get
            {
                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        // True only when the driver supports scene pictures and at least one scene
                        // detection method other than None is known.
                        return _captureControl.IsScenePiconAvailable &&
                               CanDetectScenes;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether SECAM is supported.
        /// </summary>
        /// <value><c>true</c> if this instance is SECAM supported; otherwise, <c>false</c>.</value>
        public bool IsSecamSupported
        {
            get
            {
                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        return _captureControl.IsSecamSupported;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the name of the capture file.
        /// </summary>
        public string CaptureFileName
        {
            get
            {
                string fileName = string.Empty;

                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        fileName = _captureControl.CaptureFileName;
                    }
                }
                return fileName;
            }
            set
            {
                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        _captureControl.CaptureFileName = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can use capture format.
        /// If the value is <b>true</b> the <b>CaptureFormat</b> adjustment is enabled, otherwise is disabled.
        /// </summary>
        public bool CanUseCaptureFormat
        {
            get
            {
                bool canUse = false;

                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        canUse = _captureControl.CanUseCaptureMode;
                    }
                }

                return canUse;
            }
        }

        /// <summary>
        /// Gets or sets the capture format.
        /// </summary>
        public CaptureFormat CaptureFormat
        {
            get
            {
                // DV is reported while there is no capture control.
                CaptureFormat format = CaptureFormat.DV;

                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        format = (CaptureFormat)_captureControl.CaptureFormat;
                    }
                }
                return format;
            }
            set
            {
                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        _captureControl.CaptureFormat = (int)value;
                    }
                }
            }
        }

        /// <summary>
        /// The values the camera's driver offers for a camera setting (the Nikon settings of a
        /// DSLR), with the index of the current value and whether the setting can be changed;
        /// none without a capture control.
        /// </summary>
        public string[] GetCameraSetting(int setting, ref int valueDefault, ref int enable)
        {
            // Without a capture control, both ref arguments are left as the caller passed them and
            // the result is an empty array.
            lock (_lockObj)
            {
                if (_captureControl != null)
                {
                    return _captureControl.GetCameraSetting(setting, ref valueDefault, ref enable);
                }
            }
            return new string[0];
        }

        public void SetCameraSetting(int setting, string value)
        {
            lock (_lockObj)
            {
                if (_captureControl != null)
                {
                    _captureControl.SetCameraSetting(setting, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of the capture.
        /// </summary>
        /// <value>The size of the capture.</value>
        public System.Windows.Size CaptureSize
        {
            get
            {
                System.Windows.Size captureSize = System.Windows.Size.Empty;

                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        captureSize = _captureControl.CaptureSize;
                    }
                }
                return captureSize;
            }
            set
            {
                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        _captureControl.CaptureSize = value;
                    }
                }
            }
        }

        /// <summary>
        /// The frame sizes the device captures in; none without a capture control.
        /// </summary>
        public List<System.Windows.Size> GetCaptureSizeList()
        {
            lock (_lockObj)
            {
                if (_captureControl != null)
                {
                    // The sizes are copied into a new list, so the caller may change it without
                    // affecting the driver's collection.
                    return new List<System.Windows.Size>(_captureControl.GetCaptureSizes());
                }
            }
            return new List<System.Windows.Size>();
        }

        public virtual TimeCodeVisual CapturedTime
        {
            // Returns the same shared _capturedTime instance each time and refreshes its Timecode
            // from the driver's captured frame count. Only OnFramerateChanged and StartCapture
            // create that instance.
            get
            {
                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        _capturedTime.Timecode = _captureControl.CapturedFrames;
                    }
                }

                return _capturedTime;
            }
        }

        /// <summary>
        /// Gets the dropped frames count.
        /// </summary>
        /// <value>The dropped frames count.</value>
        public int DroppedFramesCount
        {
            get
            {
                int count = 0;

                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        count = _captureControl.DroppedFrames;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <value>The duration.</value>
        public virtual TimeCode Duration { get; set; }

        /// <summary>
        /// Gets the framerate.
        /// </summary>
        public double Framerate
        {
            get
            {
                // The C# lock is reentrant, so the fallback may read VideoStandard, which locks
                // _lockObj again on the same thread. Without a control, that fallback yields the
                // default rate for VideoStandard.Default.
                double frameRate = 1;

                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        frameRate = CyriRel.Util.ConvertFrameRateToDouble(_captureControl.Framerate);
                    }
                    else
                    {
                        frameRate = CaptureFramerate.GetDefaultFramerate(VideoStandard);
                    }
                }

                return frameRate;
            }
        }

        /// <summary>
        /// Gets the device group.
        /// </summary>
        /// <value>The device group.</value>
        public override DeviceGroup Group
        {
            get
            {
                // Every instance reports the same group regardless of device kind.
                return DeviceGroup.DeviceGroup;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is capturing.
        /// </summary>
        /// <value><c>true</c> if this instance is capturing; otherwise, <c>false</c>.</value>
        public bool IsCapturing
        {
            get
            {
                // Reads _deviceState without taking the lock.
                return _deviceState == DeviceState.Capturing;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is signal detected.
        /// </summary>
        /// <value><c>true</c> if this instance is signal detected; otherwise, <c>false</c>.</value>
        public virtual bool IsSignalDetected
        {
            get
            {
                // A positive result is reused for up to one second, while a negative result is
                // rechecked on every read. Example: a positive read at time t is returned as
                // cached at t+0.5 s and rechecked at t+1.2 s. When the device is inactive and
                // either the video or audio control is missing, the last stored value is returned
                // unchanged.
                TimeSpan timeSpan = DateTime.Now.Subtract(_signalDetectedCheckTime);

                if (!_isSignalDetected || timeSpan.TotalSeconds > 1)
                {
                    lock (_lockObj)
                    {
                        // If we are in Capturing or Previewing 
                        // then we get signal state from FG.
                        if (_deviceState == DeviceState.Capturing ||
                            _deviceState == DeviceState.Previewing)
                        {
                            _isSignalDetected = _captureControl.CheckSignal();
                            _signalDetectedCheckTime = DateTime.Now;
                        }
                        // If there is no capturing or previewing at time 
                        // then we set some properties and then get signal state
                        else if (_audioControl != null && _videoControl != null)
                        {
                            // The selected source is pushed to the video control before probing,
                            // so the check measures the input the user picked rather than
                            // whichever source the driver last had.
                            if (!object.Equals(_videoControl.CurrentVideoSource, SelectedVideoSource))
                            {
                                _videoControl.CurrentVideoSource = SelectedVideoSource;
                            }

                            _isSignalDetected = _captureControl.CheckSignal();
                            _signalDetectedCheckTime = DateTime.Now;
                        }
                    }
                }

                return _isSignalDetected;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is frame grabbed.
        /// </summary>
        /// <value><c>true</c> if this instance is frame grabbed; otherwise, <c>false</c>.</value>
        public bool IsGrabFrameEnabled
        {
            set
            {
                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        _captureControl.IsFrameGrabberEnabled = value;
                    }
                }
            }
            get
            {
                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        return _captureControl.IsFrameGrabberEnabled;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets/sets a value instance is used for Use Audio Preview.
        /// </summary>
        /// <value><c>true</c> if this instance is used for Audio Preview; otherwise, <c>false</c>.</value>
        public bool UseAudioPreview
        {
            set
            {
                lock (_lockObj)
                {
                    if (_previewControl != null)
                    {
                        _previewControl.UseAudioPreview = value;
                    }
                }
            }
            get
            {
                // Reports true when no preview control exists, which matches the value Activate
                // sets on a new preview control.
                bool usePreview = true;

                lock (_lockObj)
                {
                    if (_previewControl != null)
                    {
                        usePreview = _previewControl.UseAudioPreview;
                    }
                }

                return usePreview;
            }
        }

        /// <summary>
        /// Gets or sets the size of the preview.
        /// </summary>
        /// <value>The size of the preview.</value>
        public virtual Size PreviewSize
        {
            get
            {
                return _previewSize;
            }
            set
            {
                lock (_lockObj)
                {
                    // Sizes set before Activate are ignored. Otherwise the size is stored already
                    // fitted to the current aspect ratio.
                    if (_isActivated)
                    {
                        _previewSize = FitPeview(value);
                    }
                }
            }
        }

        /// <summary>
        /// Shrinks one side so that the size matches 4:3, or 16:9 when the driver reports a wide
        /// aspect ratio. Example at 4:3: 1000x500 has a ratio of 2, which is above 1.333, so the
        /// width becomes 500*4/3 = 666.7. A 600x800 size has a ratio of 0.75, so the height becomes
        /// 600/(4/3) = 450. The method takes no lock itself; PreviewSize calls it while holding
        /// _lockObj. Without a control, the size comes back unchanged.
        /// </summary>
        public Size FitPeview(Size someSize)
        {
            if (_captureControl != null)
            {
                double coef = 4d / 3;
                if (_captureControl.AspectRatio == (int)AspectRatio.Wide)
                {
                    coef = 16d / 9;
                }

                if (someSize.Width / someSize.Height > coef)
                {
                    someSize.Width = someSize.Height * coef; 
                }
                else
                {
                    someSize.Height = someSize.Width / coef;
                }
            }
            return someSize;
        }

        /// <summary>
        /// Gets the profiles.
        /// </summary>
        public ProfileSet Profiles
        {
            get
            {
                return _profileSet;
            }
        }

        /// <summary>
        /// Gets or sets the scene detection settings.
        /// </summary>
        /// <value>
        /// The scene detection settings.
        /// </value>
        public SceneDetectionSettings SceneDetectionSettings
        {
            get
            {
                // Refreshes the supported methods before building the result and returns null
                // without a control. SupportedMethods holds a reference to the
                // _sceneDetectionMethods list itself, so later refreshes clear and refill the list
                // that callers hold.
                UpdateSceneDetect();
                SceneDetectionSettings settings = null;

                if (_captureControl != null)
                {
                    lock (_lockObj)
                    {
                        settings = new SceneDetectionSettings()
                        {
                            SupportedMethods = _sceneDetectionMethods,
                            Method = (SceneDetectMethod)_captureControl.SceneDetectionMethod,
                            Interval = _sceneDetectionInterval
                        };
                    }
                }
                return settings;
            }
            set
            {
                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        _captureControl.SceneDetectionMethod = (int)value.Method;
                        // Converts the interval to a frame count by multiplying it by the frame
                        // rate and rounding half up. Example: 2 × 25 + 0.5 = 50.5 becomes 50; 1.5
                        // × 29.97 + 0.5 = 45.455 becomes 45. While the device is Inactive, only
                        // the stored interval changes and the driver is not told.
                        _sceneDetectionInterval = value.Interval;

                        if (_deviceState != DeviceState.Inactive)
                        {
                            _captureControl.SceneDetectionInterval = 
                                ((int)(_sceneDetectionInterval * Framerate + 0.5));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected video source.
        /// </summary>
        public VideoSourceInfo SelectedVideoSource
        {
            // The cast assumes every item in the base selection is a VideoSourceInfo, which the
            // constructor guarantees for the items it adds.
            get { return (VideoSourceInfo)SelectedItem; }
            set { SelectedItem = value; }
        }

        /// <summary>
        /// Gets the state of the device.
        /// </summary>
        public DeviceState State
        {
            get
            {
                return _deviceState;
            }
        }

        /// <summary>
        /// Gets or sets the video setting.
        /// </summary>
        public VideoSettings VideoSettings
        {
            get
            {
                // Null without a video control. VideoStandard and AspectRatio are read through
                // this class's own properties, which lock _lockObj again on the same thread.
                if (_videoControl == null)
                {
                    return null;
                }

                VideoSettings settings = null;

                lock (_lockObj)
                {
                    settings = new VideoSettings
                    {
                        DeviceName = Name,
                        Brightness = _videoControl.Brightness,
                        ColorSaturation = _videoControl.ColorSaturation,
                        Contrast = _videoControl.Contrast,
                        Hue = _videoControl.Hue,
                        Sharpness = _videoControl.Sharpness,
                        CropTop = _videoControl.CropTop,
                        CropBottom = _videoControl.CropBottom,
                        CropLeft = _videoControl.CropLeft,
                        CropRight = _videoControl.CropRight,
                        VideoStandard = this.VideoStandard,
                        VideoSourceIndex = _items.IndexOf(SelectedVideoSource),
                        AspectRatio = this.AspectRatio
                    };
                }

                return settings;
            }
            set
            {
                lock (_lockObj)
                {
                    if (_videoControl == null)
                    {
                        return;
                    }

                    _videoControl.Brightness.Value = value.Brightness.Value;
                    _videoControl.Contrast.Value = value.Contrast.Value;
                    _videoControl.Hue.Value = value.Hue.Value;
                    _videoControl.ColorSaturation.Value = value.ColorSaturation.Value;
                    _videoControl.Sharpness.Value = value.Sharpness.Value;

                    // Indexes outside _items are ignored. Assigning SelectedItem raises the
                    // changing and changed events, which may stop a running preview.
                    if (value.VideoSourceIndex >= 0 && _items.Count > value.VideoSourceIndex)
                    {
                        SelectedItem = _items[value.VideoSourceIndex];
                    }

                    // A ControllableDevice keeps its current video standard, and the saved
                    // standard is not applied to it.
                    if (!(this is ControllableDevice))
                    {
                        VideoStandard = value.VideoStandard;
                    }
                    // Goes through the AspectRatio setter, so the value also becomes the
                    // remembered custom ratio.
                    AspectRatio = value.AspectRatio;
                }
            }
        }

        /// <summary>
        /// Gets or sets the video standard.
        /// </summary>
        /// <value>The video standard.</value>
        public VideoStandard VideoStandard
        {
            get
            {
                VideoStandard standard;

                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        standard = (VideoStandard)_captureControl.VideoStandard;
                    }
                    else
                    {
                        // Used whenever no capture control exists, so callers always get a value.
                        standard = VideoStandard.Default;
                    }
                }
                return standard;
            }

            set
            {
                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        _captureControl.VideoStandard = (int)value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the VMR9 allocator surface.
        /// </summary>
        /// <value>The VMR9 allocator surface.</value>
        public IntPtr Vmr9Allocator
        {
            get
            {
                IntPtr surface = IntPtr.Zero;

                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        surface = _captureControl.GetVmr9AllocatorSurface();
                    }
                }

                return surface;
            }
        }

        /// <summary>
        /// Gets the VMR9 allocator frame number.
        /// </summary>
        /// <value>The VMR9 allocator frame number.</value>
        public uint Vmr9AllocatorFrameNumber
        {
            get
            {
                uint frameNumber = 0;

                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        frameNumber = _captureControl.GetVmr9AllocatorFrameNumber();
                    }
                }

                return frameNumber;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to is VMR9 allocator used.
        /// </summary>
        public bool UseVmr9Allocator
        {
            get
            {
                bool useAllocator = false;

                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        // The driver reports the allocator as an integer, and only 1 counts as in
                        // use; the setter writes 1 or 0 back.
                        useAllocator = (_captureControl.Vmr9Allocator == 1);
                    }
                }
                return useAllocator;
            }

            set
            {
                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        _captureControl.Vmr9Allocator = value ? 1 : 0;
                    }
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when aspect ratio is changed.
        /// </summary>
        public event EventHandler AspectRatioChanged
        {
            // Handlers are attached to the current capture control. Handlers added before Activate
            // are dropped, and those attached are not carried over to a control created by a later
            // Activate.
            add
            {
                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        _captureControl.AspectRatioChanged += value;
                    }
                }
            }

            remove
            {
                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        _captureControl.AspectRatioChanged -= value;
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when signal is stoped.
        /// </summary>
        public event EventHandler CapturingStopped { add { if (_captureControl != null) _captureControl.CapturingStopped += value; } remove { if (_captureControl != null) _captureControl.CapturingStopped -= value; } }

        /// <summary>
        /// Occurs when device is disconnecting.
        /// </summary>
        public event EventHandler Disconnecting;

        /// <summary>
        /// Occurs when device framerate is changed.
        /// </summary>
        public event EventHandler FramerateChanged { add { if (_captureControl != null) _captureControl.FramerateChanged += value; } remove { if (_captureControl != null) _captureControl.FramerateChanged -= value; } }

        /// <summary>
        /// Occurs when video source allocator is begin to changed.
        /// </summary>
        public event EventHandler VmrAllocatorSurfaceBeginChanged;

        /// <summary>
        /// Occurs when video source allocator is changed.
        /// </summary>
        public event EventHandler VmrAllocatorSurfaceChanged;

        /// <summary>
        /// Occurs when video source is changing.
        /// </summary>
        public event EventHandler SelectedVideoSourceChanging { add { SelectedItemChanging += value; } remove { SelectedItemChanging -= value; } }

        /// <summary>
        /// Occurs when video source is changed.
        /// </summary>
        public event EventHandler SelectedVideoSourceChanged { add { SelectedItemChanged += value; } remove { SelectedItemChanged -= value; } }

        /// <summary>
        /// Occurs when video standard is changed.
        /// </summary>
        public event EventHandler VideoStandardChanged
        {
            // Same forwarding as AspectRatioChanged: the subscription lives only as long as the
            // current capture control.
            add
            {
                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        _captureControl.VideoStandardChanged += value;
                    }
                }
            }

            remove
            {
                lock (_lockObj)
                {
                    if (_captureControl != null)
                    {
                        _captureControl.VideoStandardChanged -= value;
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when signal gone.
        /// </summary>
        public event EventHandler SignalGone;

        #endregion

        #region IDevice implementation

        /// <summary>
        /// Gets the type of the device.
        /// </summary>
        /// <value>The type of the device.</value>
        public override DeviceType Type
        {
            // AutoDetectVideoSignal uses this value to decide whether each source must actually be
            // probed for a signal.
            get { return DeviceType.SDigital; }
        }

        /// <summary>
        /// Gets the type of the capture device.
        /// </summary>
        public override CaptureDeviceType CaptureType
        {
            get
            {
                // Goes through the overridable GetCaptureType so that subclasses can report their
                // own kind.
                return GetCaptureType();
            }
        }

        /// <summary>
        /// Gets a value indicating whether only selected items should be added to the work folders.
        /// </summary>
        /// <value>Always <b>true</b></value>
        public override bool OnlyItemsWorkable
        {
            get
            {
                // Always true for this class and its subclasses unless they override it.
                return true;
            }
        }

        /// <summary>
        /// Acivates this the instance.
        /// </summary>
        public override void Activate()
        {
            // Does nothing when already activated. A capture control that already exists is
            // reused. _isActivated becomes true only when a capture control exists, even if some
            // sub-controls could not be created. If CreateCapturer returns null, the device stays
            // inactive and Activate can be called again.
            if (!_isActivated)
            {
                TraceEvent("-> Activate.\n");
                lock (_lockObj)
                {
                    // Device could still be initialized
                    if (_captureControl == null)
                    {
                        _captureControl = CaptureManager2.CreateCapturer(new Guid(Identifier));
                    }

                    if (_captureControl != null)
                    {
                        _captureControl.IsFrameGrabberEnabled = false;
                        _captureControl.FramerateChanged += OnFramerateChanged;

                        // The profile set is rebuilt on every activation, before the remembered
                        // aspect ratio and the sub-controls are applied.
                        UpdateProfileSet();

                        if (_customAspectRatio.HasValue)
                        {
                            // Restores a ratio chosen through the AspectRatio setter on an earlier
                            // control.
                            _captureControl.AspectRatio = _customAspectRatio.Value;
                        }

                        if (_videoControl == null)
                        {
                            _videoControl = _captureControl.GetVideoControl();
                        }

                        if (_videoControl == null)
                        {
                            TraceError("Can't create Video Control.\n");
                        }

                        if (_audioControl == null)
                        {
                            _audioControl = _captureControl.GetAudioControl();
                        }

                        if (_audioControl != null)
                        {
                            _audioControl.SetDefaultAudioSource();
                        }
                        else
                        {
                            TraceError("Can't create Audio Control.\n");
                        }

                        // A preview control is requested only when CaptureManager2 reports a
                        // current capture control; otherwise preview stays unavailable and an
                        // error is traced.
                        if (CaptureManager2.CurrentCaptureControl != null)
                        {
                            _previewControl = _captureControl.GetPreviewControl();
                        }

                        if (_previewControl != null)
                        {
                            _previewControl.UseAudioPreview = true;
                        }
                        else
                        {
                            TraceError("Can't create Preview Control.\n");
                        }
                        // Runs after the video control is fetched, because it switches sources
                        // through that control and may change SelectedVideoSource.
                        AutoDetectVideoSignal();

                        // Scene support is read before the detector is requested, so the detector
                        // is created only for devices that report detection methods.
                        UpdateSceneDetect();
                        if (CanDetectScenes)
                        {
                            if (_sceneDetector == null)
                            {
                                _sceneDetector = _captureControl.GetSceneDetector();
                            }

                            if (_sceneDetector == null)
                            {
                                TraceError("Can't create Scene Detector.\n");
                            }
                        }

                        _isActivated = true;
                    }
                    else
                    {
                        TraceError("Can't create Capture Control.\n");
                    }
                }
            }
        }

        /// <summary>
        /// Deactivates this the instance.
        /// </summary>
        public override void Deactivate()
        {
            // Does nothing when not activated. Any running preview or capture is stopped first.
            // The sub-controls obtained from the capture control are disposed before it. The
            // capture control is unhooked from OnFramerateChanged and handed back to
            // CaptureManager2 before its own Dispose.
            if (_isActivated)
            {
                if (_deviceState == DeviceState.Previewing ||
                    _deviceState == DeviceState.Capturing)
                {
                    Stop();
                }

                _isActivated = false;

                lock (_lockObj)
                {
                    if (_previewControl != null)
                    {
                        _previewControl.Dispose();
                        _previewControl = null;
                    }

                    if (_sceneDetector != null)
                    {
                        _sceneDetector.Dispose();
                        _sceneDetector = null;
                    }

                    if (_videoControl != null)
                    {
                        _videoControl.Dispose();
                        _videoControl = null;
                    }

                    if (_audioControl != null)
                    {
                        _audioControl.Dispose();
                        _audioControl = null;
                    }

                    if (_captureControl != null)
                    {
                        _captureControl.FramerateChanged -= OnFramerateChanged;
                        CaptureManager2.ReleaseCapturer(_captureControl);
                        _captureControl.Dispose();
                        _captureControl = null;
                    }
                }
                TraceEvent("-> Deactivate.\n");
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Falls back to the base class text when _name is null or empty.
            if (!string.IsNullOrEmpty(_name))
            {
                return _name;
            }

            return base.ToString();
        }
        #endregion

        /// <summary>
        /// Automatics the detect video signal.
        /// </summary>
        private bool AutoDetectVideoSignal()
        {
            // Leaves the setup untouched when a selected source already has a signal. Otherwise it
            // makes each source current in turn, waits 200 ms, and checks for a signal; a device
            // whose Type is not SDigital accepts the first source without checking. The lock is
            // held during the sleeps, so three sources without a signal block other callers for at
            // least 600 ms.
            bool signalDetected = false;
            if (_captureControl != null)
            {
                if (SelectedVideoSource != null && IsSignalDetected)
                {
                    signalDetected = true;
                }
                else
                {
                    lock (_lockObj)
                    {
                        // Only DV has automatic detection of video signal
                        for (int i = 0; i < _videoControl.VideoSourceCount; i++)
                        {
                            VideoSourceInfo info = (VideoSourceInfo)_items[i];
                            _videoControl.CurrentVideoSource = info;
                            Thread.Sleep(200);

                            if (Type != DeviceType.SDigital ||
                                _captureControl.CheckSignal())
                            {
                                signalDetected = true;
                                break;
                            }
                        }

                        // A found source becomes the selection, which raises the selection events.
                        // When no source has a signal, the driver is put back on the first source
                        // while SelectedVideoSource stays unchanged.
                        if (signalDetected)
                        {
                            SelectedVideoSource = _videoControl.CurrentVideoSource;
                        }
                        else if (_videoControl.VideoSourceCount > 0)
                        {
                            _videoControl.CurrentVideoSource = (VideoSourceInfo)_items[0];
                        }
                    }
                }
            }

            return signalDetected;
        }

        /// <summary>
        /// Gets the type of the driver.
        /// </summary>
        protected virtual CaptureDeviceType GetCaptureType()
        {
            // Camera only when the capture control's device GUID is the webcam GUID; every other
            // case, including having no control, reports Unknown.
            CaptureDeviceType captureType = CaptureDeviceType.Unknown;
            lock (_lockObj)
            {
                if (_captureControl != null &&
                    _captureControl.DeviceId == DeviceGuids.WEBCAM)
                {
                    captureType = CaptureDeviceType.Camera;
                }
            }

            return captureType;
        }

        /// <summary>
        /// Starts the scene detection.
        /// </summary>
        protected void StartSceneDetection()
        {
            lock (_lockObj)
            {
                if (_sceneDetector != null)
                {
                    // The scene list file is named after the capture file, so "clip.avi" gives
                    // "clip.avi.scn.xml". The capture file name must therefore be set before
                    // capture starts, since StartCapture calls this method after a successful
                    // start.
                    string clipFileName = _captureControl.CaptureFileName;
                    _sceneDetector.EnableSceneListFile(clipFileName + ".scn.xml");
                    _sceneDetector.IsEnabled = true;
                    TraceEvent("--> Scene detector " + (_sceneDetector.IsEnabled ? "enabled.\n" : "disabled.\n"));
                    TraceEvent("--> Scenes file name " + clipFileName + ".scn.xml\n");
                }
            }
        }

        /// <summary>
        /// Stops the scene detection.
        /// </summary>
        protected void StopSceneDetection()
        {
            lock (_lockObj)
            {
                // Does nothing when the detector is missing or already disabled, so Stop may call
                // it in any state.
                if (_sceneDetector != null && _sceneDetector.IsEnabled)
                {
                    _sceneDetector.IsEnabled = false;
                    TraceEvent("--> Scene detector " + (_sceneDetector.IsEnabled ? "enabled.\n" : "disabled.\n"));
                }
            }
        }

        /// <summary>
        /// Updates the profile set that is going to be used during capture.
        /// </summary>
        protected void UpdateProfileSet()
        {
            lock (_lockObj)
            {
                // Requires a capture control and is only called from Activate. Selecting profiles
                // in SetupProfileSet changes driver state, so the standard read here is restored
                // at the end.
                int currentStandard = _captureControl.VideoStandard;

                List<Profile> profiles = new List<Profile>();
                ProfileEnumerator profileEnum = _captureControl.GetProfileEnumerator();
                profiles.AddRange(profileEnum.GetProfiles());
                profileEnum.Dispose();

                // Clear drops every entry, including custom copies, while _lastUsedFormats keeps
                // its old entries.
                _profileSet.Clear();

                SetupProfileSet(VideoStandard.NTSC, profiles.FindAll(ProfileHelper.IsNtscProfile));
                SetupProfileSet(VideoStandard.PAL, profiles.FindAll(ProfileHelper.IsPalProfile));

                _captureControl.VideoStandard = currentStandard;
            }
        }

        /// <summary>
        /// For each profile, selects it on the driver and reads its current format. It then fills
        /// one entry for every format the driver offers: the matching format wraps the profile
        /// object itself, and every other format gets a clone with that format set. The driver is
        /// left on the last format enumerated, and _lastAccessed ends as the group of the last
        /// profile's current format.
        /// </summary>
        private void SetupProfileSet(VideoStandard videoStandard,
                                     List<Profile> profileList)
        {
            lock (_lockObj)
            {
                ProfileEnumerator profileEnum = _captureControl.GetProfileEnumerator();
                foreach (Profile profile in profileList)
                {
                    profileEnum.SetProfile(profile.Id);
                    profile.CaptureFormat = _captureControl.CaptureFormat;
                    foreach (int fmt in _captureControl.CaptureFormats)
                    {
                        CaptureFormat format = (CaptureFormat)fmt;
                        if (profile.CaptureFormat == fmt)
                        {
                            _profileSet[videoStandard, format] =
                                new CaptureProfile { BaseProfile = profile };
                            _profileSet._lastAccessed =
                                ProfileHelper.GetProfileIndex(format);
                        }
                        else
                        {
                            _profileSet.Add(
                                videoStandard,
                                format,
                                new CaptureProfile()
                                {
                                    CaptureFormat = format,
                                    BaseProfile = profile.Clone()
                                });
                        }
                        // Switches the driver to the format because the audio encoding list and
                        // the current audio encoding are read from the driver for whatever format
                        // it currently has.
                        _captureControl.CaptureFormat = fmt;
                        _profileSet[videoStandard, format].SetAudioEncodingFormats(
                            _captureControl.AudioEncodingFormats);
                        _profileSet[videoStandard, format].AudioEncodingFormat =
                            (AudioEncodingFormat)_captureControl.AudioEncodingFormat;
                    }
                }
                profileEnum.Dispose();
            }
        }

        /// <summary>
        /// Updates the scene detect.
        /// </summary>
        public void UpdateSceneDetect()
        {
            // The list is cleared before the null check, so without a control it ends empty and
            // CanDetectScenes reports false. None is never added as a supported method.
            _sceneDetectionMethods.Clear();
            if (_captureControl == null)
            {
                return;
            }

            lock (_lockObj)
            {
                if (_captureControl.CanDetectScenes)
                {
                    foreach (int value in _captureControl.SceneDetectionMethods)
                    {
                        SceneDetectMethod method = (SceneDetectMethod)value;
                        if (method != SceneDetectMethod.None)
                        {
                            _sceneDetectionMethods.Add(method);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when VideoSource source is changing.
        /// </summary>
        private void OnVideoSourceChanging(object sender, EventArgs e)
        {
            // Only a preview is stopped; a running capture continues through a source change.
            if (_deviceState == DeviceState.Previewing)
            {
                Stop();
            }
        }

        /// <summary>
        /// Called when VideoSourceIndex is changed.
        /// </summary>
        private void OnVideoSourceChanged(object sender, EventArgs e)
        {
            // Before activation, the new source is only recorded; StartPreview and
            // IsSignalDetected push it to the video control later.
            if (_isActivated)
            {
                lock (_lockObj)
                {
                    _videoControl.CurrentVideoSource = SelectedVideoSource;
                    TraceEvent("Video Source changed.\n");
                }
            }
        }
        /// <summary>
        /// Makes the device name short.
        /// </summary>
        private void MakeDeviceNameShort()
        {
            // Only this exact name is replaced; any other name is kept as given.
            if (Name == "AVC Compliant DV Device")
            {
                Name = "DV Device";
            }
        }

        /// <summary>
        /// Called when FrameRate is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnFramerateChanged(object sender, EventArgs e)
        {
            // Replaces the shared counter with a new instance at the rounded frame rate, for
            // example 29.97 + 0.5 becomes 30 and 25 + 0.5 becomes 25. The CapturedTime getter then
            // updates this new instance.
            _capturedTime = new TimeCodeVisual((int)(Framerate + 0.5));
        }

        /// <summary>
        /// Starts the preview.
        /// </summary>
        public void StartPreview()
        {
            // Starts without an owner window, so the preview control keeps whatever OwnerWnd it
            // already had.
            StartPreview(IntPtr.Zero);
        }

        /// <summary>
        /// Starts the preview.
        /// </summary>
        /// <param name="hwnd">The window handle.</param>
        /// <returns></returns>
        public virtual bool StartPreview(IntPtr hwnd)
        {
            // Acts only when activated and the state is Inactive or Failed; in any other case it
            // does nothing. The result is false only when the state is Failed, so a call while
            // capturing returns true. The owner window is replaced only by a non-zero handle.
            if (_isActivated && (_deviceState == DeviceState.Inactive ||
                _deviceState == DeviceState.Failed))
            {
                lock (_lockObj)
                {
                    if (_previewControl != null && hwnd != IntPtr.Zero)
                    {
                        _previewControl.OwnerWnd = hwnd;
                    }

                    TraceEvent(string.Format("Selected video standard {0}.\n", VideoStandard.ToString()));
                    // Listeners are told the surface is about to change before the driver starts.
                    // The matching changed event follows only on success.
                    RaiseVmrAllocatorSurfaceBeginChanged();

                    AutoDetectVideoSignal();

                    if (_videoControl != null)
                    {
                        _videoControl.CurrentVideoSource = SelectedVideoSource;
                        TraceEvent("Selected Video source is " + (SelectedVideoSource == null ? "null" : SelectedVideoSource.ToString()) + ".\n");
                    }

                    if (_captureControl.StartPreview())
                    {
                        _deviceState = DeviceState.Previewing;
                        TraceEvent("-> Preview started.\n");
                        RaiseVmrAllocatorSurfaceChanged();
                    }
                    else
                    {
                        TraceError("Can't start preview.\n");
                        _deviceState = DeviceState.Failed;
                    }
                }
            }

            return (_deviceState != DeviceState.Failed);
        }

        /// <summary>
        /// Stops this the isntance.
        /// </summary>
        public virtual void Stop()
        {
            // Does nothing in Inactive or Failed, so a Failed state survives Stop. Scene detection
            // is stopped before the driver so that no scene is read from a stopped graph. The
            // state is reset after the lock is released.
            if (_deviceState == DeviceState.Capturing ||
                _deviceState == DeviceState.Previewing)
            {
                lock (_lockObj)
                {
                    StopSceneDetection();
                    RaiseVmrAllocatorSurfaceBeginChanged();
                    _captureControl.Stop();
                    TraceEvent("-> " + _deviceState.ToString() + " stoped.\n");
                }
                _deviceState = DeviceState.Inactive;
            }
        }

        /// <summary>
        /// Starts the capture.
        /// </summary>
        public virtual bool StartCapture()
        {
            // Requires a signal, which may cause a fresh driver check. The method does not check
            // activation or the current state.
            if (IsSignalDetected)
            {
                RaiseVmrAllocatorSurfaceBeginChanged();
                lock (_lockObj)
                {
                    bool started;

                    // A positive Duration starts a timed capture: its frame rate is set to the
                    // driver's integer rate first, so its timecode value matches the driver's
                    // frames.
                    if (Duration != null && Duration.Timecode > 0)
                    {
                        TimeCode tc = Duration;
                        tc.Framerate = CyriRel.Util.ConvertFrameRateToInt(_captureControl.Framerate);
                        started = _captureControl.StartCaptureDuration(tc.Timecode);
                    }
                    else
                    {
                        started = _captureControl.StartCapture();
                    }

                    if (started)
                    {
                        TraceEvent("-> Capture started.\n");
                        RaiseVmrAllocatorSurfaceChanged();

                        // Do not start scene detection if it is not needed.
                        var model = PublicInterface.Get<IImporterControlPanelModel>();
                        // Scene detection starts only when the application's importer control
                        // panel model is registered and its chosen method is not None.
                        if (model != null &&
                            (model.SceneDetectMethod != Api.CyriRel.SceneDetectMethod.None))
                        {
                            StartSceneDetection();
                        }

                        // The captured-time counter is recreated at the current rounded frame rate
                        // for each new capture.
                        _capturedTime = new TimeCodeVisual((int)(Framerate + 0.5));
                        _deviceState = DeviceState.Capturing;
                    }
                    else
                    {
                        TraceError("Can't start capture.\n");
                        _deviceState = DeviceState.Failed;
                    }
                }
            }
            else
            {
                TraceError("Can't start capture - no signal.\n");

                // In this branch the stored flag is false, so SignalGone is raised whenever it has
                // subscribers, and any preview is then stopped.
                if (!_isSignalDetected && SignalGone != null)
                {
                    SignalGone(this, EventArgs.Empty);
                }
                Stop();
            }

            // True only when capture actually started.
            return (_deviceState == DeviceState.Capturing);
        }

        /// <summary>
        /// Updates the settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public virtual void UpdateSettings(CaptureSettings settings)
        {
            // The profile is applied first, so the scene interval set last is converted with the
            // frame rate of the new profile. A null profile only traces an error, and the
            // remaining settings are still applied.
            SetProfile(settings.Profile);

            lock (_lockObj)
            {
                if (_captureControl != null)
                {
                    _captureControl.IsStopOnSignalEnds = settings.StopCapturingOnSiganlEnds;
                }
            }
            SceneDetectionSettings = settings.SceneDetectionSettings;
        }

        /// <summary>
        /// Forces the next scene.
        /// </summary>
        public void ForceNextScene()
        {
            lock (_lockObj)
            {
                // Only while capturing with the Manual method; any other method or state ignores
                // the request.
                if (_deviceState == DeviceState.Capturing &&
                    _captureControl.SceneDetectionMethod == (int)SceneDetectMethod.Manual)
                {
                    _sceneDetector.ForceNextScene();
                }
            }
        }

        /// <summary>
        /// Gets the next scene.
        /// </summary>
        public DetectedScene GetNextScene()
        {
            DetectedScene scene = null;
            lock (_lockObj)
            {
                // Null when no enabled detector exists or no scene is waiting. For widescreen, the
                // picture is rescaled to height = width × 9/16, rounded, so a width of 720 gives
                // 720 × 9/16 + 0.5 = 405.5, which becomes 405.
                if (_sceneDetector != null && _sceneDetector.IsEnabled)
                {
                    scene = _sceneDetector.GetNextScene();

                    if (scene != null)
                    {
                        TraceEvent("Scene detected.\n");
                        if (AspectRatio == AspectRatio.Wide)
                        {
                            Size size = new Size();
                            size.Width = scene.Bitmap.Width;
                            size.Height = scene.Bitmap.Width * 9d / 16 + 0.5;
                            scene = new DetectedScene(
                                new System.Drawing.Bitmap(
                                    scene.Bitmap,
                                    new System.Drawing.Size(
                                        (int)size.Width,
                                        (int)size.Height)),
                                scene.TimeStamp
                                );
                        }
                    }
                }
            }
            return scene;
        }

        /// <summary>
        /// Raises the disconnecting event.
        /// </summary>
        public void RaiseDisconnectingEvent()
        {
            // Raised only when someone is subscribed; the event carries no data.
            if (Disconnecting != null)
            {
                Disconnecting(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Set  modifications.
        /// </summary>
        /// <param name="profile">The profile.</param>
        public virtual void SetProfile(CaptureProfile profile)
        {
            // Selects the base profile on the driver while keeping the current video standard. The
            // standard is restored with SetVideoStandardWithoutEvent, so VideoStandardChanged
            // subscribers are not notified. A custom profile then applies its own values, and the
            // remembered aspect ratio is applied last so that it wins over anything the profile
            // set. Without a profile or a control, only an error is traced.
            if (profile != null && _captureControl != null)
            {
                lock(_lockObj)
                {
                    ProfileEnumerator pEnum;
                    pEnum = _captureControl.GetProfileEnumerator();
                    if (profile.BaseProfile != null)
                    {
                        int savedVideoStandard = _captureControl.VideoStandard;
                        pEnum.SetProfile(profile.BaseProfile.Id);
                        TraceEvent("Selected profile " + profile.BaseProfile.Name + ".\n");
                        _captureControl.SetVideoStandardWithoutEvent(savedVideoStandard);
                    }
                    pEnum.Dispose();

                    if (profile.IsCustom)
                    {
                        profile.ApplyProfile(_captureControl);
                    }

                    _captureControl.CaptureMode = (int)profile.CaptureMode;
                    if (_customAspectRatio.HasValue)
                    {
                        _captureControl.SetAspectRatio(_customAspectRatio.Value);
                    }
                }           
            }
            else
            {
                TraceError("Selected profile is null.\n");
            }
        }

        /// <summary>
        /// Raises the VMR allocator surface begin changed.
        /// </summary>
        internal void RaiseVmrAllocatorSurfaceBeginChanged()
        {
            // Announced before the driver starts or stops, while the matching changed event is
            // raised only after a successful start.
            if (VmrAllocatorSurfaceBeginChanged != null)
            {
                VmrAllocatorSurfaceBeginChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the VMR allocator surface changed.
        /// </summary>
        internal void RaiseVmrAllocatorSurfaceChanged()
        {
            if (VmrAllocatorSurfaceChanged != null)
            {
                VmrAllocatorSurfaceChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Resets the VMR allocator surface.
        /// </summary>
        public void ResetVmrAllocatorSurface()
        {
            _captureControl.ResetVmr9AllocatorSurface();
        }

        /// <summary>
        /// Grabs the frame.
        /// </summary>
        public virtual System.Drawing.Bitmap GrabFrame()
        {
            // Null, with an error trace, when there is no control or the driver returns no frame.
            // Widescreen frames are rescaled the same way as in GetNextScene, so 720x576 becomes
            // 720x405.
            System.Drawing.Bitmap bitmap = null;
            lock (_lockObj)
            {
                if (_captureControl != null)
                {
                    bitmap = _captureControl.GrabFrame();
                }

                if (bitmap != null)
                {
                    TraceEvent("Frame grabbed.\n");
                    if (AspectRatio == AspectRatio.Wide)
                    {
                        System.Drawing.Size size = bitmap.Size;
                        size.Height = (int)(size.Width * 9d / 16 + 0.5);
                        bitmap = new System.Drawing.Bitmap(bitmap, size);
                    }
                }
                else
                {
                    TraceError("Can't grab frame.\n");
                }
            }

            return bitmap;
        }

        /// <summary>
        /// Frees all resources of a Pinnacle device.
        /// </summary>
        public virtual void Dispose()
        {
            // Deactivate already releases every control, so the second pass only covers controls
            // still held and does nothing when the fields are null. Calling Dispose twice
            // therefore only writes the trace again.
            if (_isActivated)
            {
                Deactivate();
            }

            lock (_lockObj)
            {
                if (_sceneDetector != null)
                {
                    _sceneDetector.Dispose();
                    _sceneDetector = null;
                }

                if (_videoControl != null)
                {
                    _videoControl.Dispose();
                    _videoControl = null;
                }

                if (_audioControl != null)
                {
                    _audioControl.Dispose();
                    _audioControl = null;
                }

                if (_captureControl != null)
                {
                    CaptureManager2.ReleaseCapturer(_captureControl);
                    _captureControl.Dispose();
                    _captureControl = null;
                }
            }

            TraceEvent(string.Format(" disposed - {0}\n", Name));
        }

        /// <summary>
        /// Every message goes to the same debug log channel with a fixed class prefix; subclasses
        /// may override this to change the prefix.
        /// </summary>
        protected virtual void Trace(uint level, string message)
        {
            DebugLog.Trace(DebugLog.GalrozaDeviceUser,
                           level, "PinnacleDevice: " + message);
        }

        protected virtual void TraceEvent(string message)
        {
            Trace(CyriRel.DebugLog.EventLevel, message);
        }

        protected virtual void TraceError(string message)
        {
            // Errors get an extra " (!) " marker so that they stand out among event traces at the
            // same prefix.
            Trace(CyriRel.DebugLog.ErrorLevel, " (!) " + message);
        }

        #region Fields

        /// <summary>
        /// Created by Activate and released by Deactivate or Dispose. While it is null, the device
        /// counts as unusable and most members return defaults.
        /// </summary>
        protected CyriRel.CaptureControl _captureControl;
        /// <summary>
        /// These four controls are obtained from _captureControl in Activate and must be disposed
        /// before it.
        /// </summary>
        protected CyriRel.PreviewControl _previewControl;
        protected CyriRel.VideoControl _videoControl;
        protected CyriRel.SceneDetector _sceneDetector;
        protected CyriRel.AudioControl _audioControl;

        /// <summary>
        /// Filled by UpdateSceneDetect and exposed as a shared reference through
        /// SceneDetectionSettings.
        /// </summary>
        protected List<SceneDetectMethod> _sceneDetectionMethods =
            new List<SceneDetectMethod>();
        /// <summary>
        /// Kept in the caller's time units and converted to frames only when sent to the driver.
        /// </summary>
        protected int _sceneDetectionInterval;
        protected ProfileSet _profileSet = new ProfileSet();
        protected DeviceState _deviceState = DeviceState.Inactive;
        /// <summary>
        /// Set only by the AspectRatio setter while a control exists, and reapplied by Activate and
        /// SetProfile.
        /// </summary>
        private int? _customAspectRatio = null;
        
        /// <summary>
        /// Together with _signalDetectedCheckTime, forms the one-second cache used by
        /// IsSignalDetected.
        /// </summary>
        protected bool _isSignalDetected = false;
        /// <summary>
        /// Guards every driver call. The C# lock is reentrant, so properties read under it may call
        /// other locked properties on the same thread.
        /// </summary>
        protected object _lockObj = new object();
        /// <summary>
        /// Empty until PreviewSize is set on an activated device.
        /// </summary>
        protected Size _previewSize = new Size();
        protected TimeCodeVisual _capturedTime;
        protected DateTime _signalDetectedCheckTime = DateTime.Now;
        #endregion
    }
}
