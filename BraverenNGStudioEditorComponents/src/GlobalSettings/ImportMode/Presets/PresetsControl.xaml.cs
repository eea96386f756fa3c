/*
 * Lets the user edit a device's capture profile in the import presets panel. LoadDevice fills the
 * video codec, resolution and audio codec lists, sets the audio checkbox by fixed rules and sets
 * up the data-rate slider for the profile's capture format. The codec, audio and data-rate
 * handlers first call SwitchToCustom to store the profile as the custom one and select the custom
 * preset. They then change the shared _profile, redraw with LoadDevice or UpdateSlyder and save
 * the result with SetCustomProfile. LoadDevice detaches the handlers while it writes the controls
 * and reattaches them at the end, so its own writes don't re-enter them. UpdateSlyder ends by
 * raising PresetsChanged, so every LoadDevice with a profile and every data-rate edit raises it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Braveren;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.CaptureManagement;
using Braveren.NGStudio.EditorComponents.Import.Controls;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.JohanssonTools;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.Presets
{
    /// <summary>
    /// Interaction logic for PresetsControl.
    /// </summary>
    public partial class PresetsControl : UserControl, IResetSettings
    {
        /// <summary>
        /// Parent view whose preset list SwitchToCustom moves to the custom entry and whose
        /// ResetPresets runs on reset; it must be set before the first user edit or reset.
        /// </summary>
        public ImportModeView ImportModeView { get; set; }

        public PresetsControl()
        {
            InitializeComponent();
            // Leaves _isEventsConnected false, so the handlers are first attached by the
            // ConnectEvents at the end of LoadDevice and the control ignores user input until a
            // profile has been loaded.
            DisconnectEvents();
        }

        #region event handling
        /// <summary>
        /// True while the five handlers are attached; ConnectEvents checks it so a second call
        /// doesn't subscribe them twice, and SwitchToCustom only acts while it is true.
        /// </summary>
        private bool _isEventsConnected;

        private void ConnectEvents()
        {
            if (!_isEventsConnected)
            {
                _videoCodecCombo.SelectionChanged += OnVideoCodecChanged;
                _audioCodecCombo.SelectionChanged += OnAudioCodecChanged;
                _audioCheckbox.Click += OnAudioCheckboxChecked;
                _datarateSlyder.ValueChanged += OnDataRateChanged;
                _videoResolutionCombo.SelectionChanged += OnVideoResolutionChanged;

                _isEventsConnected = true;
            }
        }

        private void DisconnectEvents()
        {
            // Removing a handler that isn't attached is a no-op in .NET, so this runs without
            // checking _isEventsConnected.
            _videoCodecCombo.SelectionChanged -= OnVideoCodecChanged;
            _audioCodecCombo.SelectionChanged -= OnAudioCodecChanged;
            _audioCheckbox.Click -= OnAudioCheckboxChecked;
            _datarateSlyder.ValueChanged -= OnDataRateChanged;
            _videoResolutionCombo.SelectionChanged -= OnVideoResolutionChanged;
            _isEventsConnected = false;
        }
        #endregion

        #region public methods
        private CaptureProfile _profile;
        private PinnacleDevice _device;

        /// <summary>
        /// A null profile only writes a trace and leaves _profile, _device and all controls
        /// unchanged. The video codec and resolution lists are rebuilt only when a different device
        /// arrives; the audio list, selections, slider and checkbox are refreshed on every call,
        /// including the reentrant calls the handlers make.
        /// </summary>
        public void LoadDevice(PinnacleDevice device, CaptureProfile profile)
        {
            if (profile != null)
            {
                DisconnectEvents();

                if (device != null)
                {
                    Size captureSize = device.CaptureSize;
                    // Feeds the text block that UpdateSlyder shows instead of the combo for
                    // webcams; e.g. a 640 by 480 capture size reads 640x480 px.
                    _videoResolutionTextBlock.Text = captureSize.Width.ToString() + "x" + captureSize.Height.ToString() + " px";
                }

                if (_device != device)
                {
                    _device = device;

                    _videoCodecCombo.Items.Clear();
                    // Items are stored as strings, so the selection further down assigns
                    // CaptureFormat.ToString() and OnVideoCodecChanged parses the text back.
                    foreach (var key in _device.Profiles.Keys2(_device.VideoStandard))
                    {
                        _videoCodecCombo.Items.Add(key.ToString());
                    }

                    _videoResolutionCombo.Items.Clear();
                    _videoResolutionCombo.IsEnabled = true;
                    var captureSizeList = _device.GetCaptureSizeList();
                    var videoResolution = _device.CaptureSize;
                    // selectIndex ends as the position of the current capture size, or 0 if it
                    // isn't listed; e.g. 640x480, 1280x720 with current 1280x720 gives 1.
                    int selectIndex = 0, tempIndex = 0;
                    foreach (var size in captureSizeList)
                    {
                        if (videoResolution == size)
                        {
                            selectIndex = tempIndex;
                        }
                        tempIndex++;
                        string widthHeight = size.Width.ToString() + "x" + size.Height.ToString();
                        _videoResolutionCombo.Items.Add(widthHeight);
                    }
                    // An empty size list still gets one entry, the current size, with the combo
                    // disabled, so Items[selectIndex] below always has an item at index 0.
                    if (captureSizeList.Count == 0)
                    {
                        string widthHeightString = videoResolution.Width.ToString() + "x" + videoResolution.Height.ToString();
                        _videoResolutionCombo.Items.Add(widthHeightString);
                        _videoResolutionCombo.IsEnabled = false;
                    }
                    // Handlers are detached here, so this selection does not raise
                    // OnVideoResolutionChanged.
                    _videoResolutionCombo.SelectedItem = _videoResolutionCombo.Items[selectIndex];
                }

                _profile = profile;

                // The audio combo holds the enum values themselves, which OnAudioCodecChanged
                // casts back directly.
                _audioCodecCombo.Items.Clear();
                foreach (var key in _profile.AudioEncodingFormats)
                {
                    _audioCodecCombo.Items.Add(key);
                }

                _videoCodecCombo.SelectedItem = _profile.CaptureFormat.ToString();
                _audioCodecCombo.SelectedItem = _profile.AudioEncodingFormat;
                UpdateSlyder();

                // Reattached before the checkbox rules; those set IsChecked in code, which does
                // not raise Click, so OnAudioCheckboxChecked is not triggered by them.
                ConnectEvents();

                //
                //  UI state RULES:
                //
                if (_profile.AudioEncodingFormat == CyriRel.AudioEncodingFormat.MP2 ||
                    _profile.AudioEncodingFormat == CyriRel.AudioEncodingFormat.LPCM ||
                    _profile.AudioEncodingFormat == CyriRel.AudioEncodingFormat.ULAW ||
                    _profile.AudioEncodingFormat == CyriRel.AudioEncodingFormat.AC3)
                {
                    // These audio formats don't allow to turn audio on/off
                    _audioCheckbox.IsEnabled = false;
                    _audioCheckbox.IsChecked = true;
                }
                else if (!_device.CanUseCaptureFormat)
                {
                    // A device that can't use the capture format gets the same locked, checked box
                    // as the four fixed-audio formats.
                    _audioCheckbox.IsEnabled = false;
                    _audioCheckbox.IsChecked = true;
                }
                else if (ImportControlPanelAdapter.Instance.CaptureFormatIndex == 2)
                {
                    _audioCheckbox.IsEnabled = true;
                    // Only in this branch does the box reflect the profile: checked for
                    // VideoAndAudio, unchecked for Video.
                    _audioCheckbox.IsChecked = profile.CaptureMode == Api.CyriRel.CaptureMode.VideoAndAudio;
                }
                else
                {
                    _audioCheckbox.IsEnabled = true;
                    // Here the box is checked whatever CaptureMode holds.
                    _audioCheckbox.IsChecked = true;
                }

                // The checkbox brush follows its enabled state while the audio codec brush follows
                // its checked state, so a disabled but checked box keeps a white codec list.
                _audioCheckbox.Foreground = _audioCheckbox.IsEnabled
                                                ? Brushes.White
                                                : FindResource("SkinPanelTextInactiveBrush") as Brush;

                _audioCodecCombo.Foreground = _audioCheckbox.IsChecked == true
                                                ? Brushes.White
                                                : FindResource("SkinPanelTextInactiveBrush") as Brush;

            }
            else
            {
                CyriRel.DebugLog.Trace(CyriRel.DebugLog.UIUser, CyriRel.DebugLog.ErrorLevel,
                               "Presets Control: input profile is null.");
            }
        }
        #endregion
        #region private methods

        private void OnVideoCodecChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_videoCodecCombo.SelectedItem != null)
            {
                // The combo text is parsed back into a format; SwitchToCustom runs while _profile
                // still holds the old values.
                var captureFormat = CyriRel.CaptureFormat.Parse(_videoCodecCombo.SelectedItem.ToString());
                SwitchToCustom();

                _profile.CaptureFormat = captureFormat;
                // Load default values for select format
                CaptureProfile pf = _device.Profiles[_device.VideoStandard, captureFormat];
                // Without a stored profile for this standard and format only CaptureFormat
                // changes; otherwise its audio list, audio format, bitrate and quality are copied
                // in, the list into a new List so later edits don't alter the stored one.
                if (pf != null)
                {
                    _profile.AudioEncodingFormats = new List<CyriRel.AudioEncodingFormat>(pf.AudioEncodingFormats);
                    _profile.AudioEncodingFormat = pf.AudioEncodingFormat;
                    _profile.VideoBitrate = pf.VideoBitrate;
                    _profile.VideoEncodingQuality = pf.VideoEncodingQuality;
                }

                // Redrawing with the new format also re-evaluates Mode and the checkbox rules
                // before the edited profile is stored as custom.
                LoadDevice(_device, _profile);
                _device.Profiles.SetCustomProfile(_device.VideoStandard, _profile);
            }
        }

        private void OnVideoResolutionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_videoResolutionCombo.SelectedItem != null)
            {
                // The combo text has the form WxH, e.g. 1280x720; a parse giving a zero or
                // negative side is ignored.
                var newCaptureSize = Braveren.NGStudio.Api.CyriRel.Resolution.GetSizeBySting(_videoResolutionCombo.SelectedItem.ToString());
                if (newCaptureSize.Width > 0 && newCaptureSize.Height > 0)
                {
                    WebcamDevice wDevice = _device as WebcamDevice;
                    if (wDevice != null)
                    {
                        // A webcam is stopped, given the new resolution and restarted in preview
                        // before the device's CaptureSize is updated.
                        wDevice.Stop();
                        wDevice.Resolution = new Api.CyriRel.Resolution(newCaptureSize);
                        wDevice.StartPreview();
                    }
                    _device.CaptureSize = newCaptureSize;
                    // This edit goes through neither SwitchToCustom nor SetCustomProfile; since
                    // the device is unchanged, LoadDevice keeps the resolution list and only
                    // refreshes the px text.
                    LoadDevice(_device, _profile);
                }
            }
        }

        private void OnAudioCodecChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_audioCodecCombo.SelectedItem != null)
            {
                var audioFormat = (CyriRel.AudioEncodingFormat)_audioCodecCombo.SelectedItem;
                SwitchToCustom();

                _profile.AudioEncodingFormat = audioFormat;

                LoadDevice(_device, _profile);
                _device.Profiles.SetCustomProfile(_device.VideoStandard, _profile);
            }
        }

        private void OnAudioCheckboxChecked(object sender, RoutedEventArgs e)
        {
            // Reads the state the click produced; checked maps to VideoAndAudio and unchecked to
            // Video.
            var isAudioMode = _audioCheckbox.IsChecked == true;
            SwitchToCustom();
            _profile.CaptureMode = isAudioMode ? Api.CyriRel.CaptureMode.VideoAndAudio : Api.CyriRel.CaptureMode.Video;

            LoadDevice(_device, _profile);
            _device.Profiles.SetCustomProfile(_device.VideoStandard, _profile);
        }

        private void OnDataRateChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Mode 1 treats the slider as quality, Mode 2 as a bitrate count in the unit
            // UpdateSlyder last chose; Modes 0 and 3 hide the slider and are ignored here.
            if (Mode == 1)
            {
                // Truncating to int and writing back through UpdateSlyder snaps the slider to a
                // whole step; the write-back raises ValueChanged at most once more, and that pass
                // changes nothing.
                var quality = (int)_datarateSlyder.Value;
                SwitchToCustom();
                _profile.VideoEncodingQuality = quality;

                _device.Profiles.SetCustomProfile(_device.VideoStandard, _profile);
                UpdateSlyder();
            }
            if (Mode == 2)
            {
                int bitrate = (int)_datarateSlyder.Value;
                SwitchToCustom();
                // Scales by the unit shown: 6 on the slider in Mbit gives 6,000,000, 3 in Kbit
                // gives 3,000, and bit leaves the value as is.
                if (_datarateMode == DatarateMode.Mbit)
                {
                    bitrate = bitrate * 1000000;
                }
                if (_datarateMode == DatarateMode.Kbit)
                {
                    bitrate = bitrate * 1000;
                }
                _profile.VideoBitrate = bitrate;

                _device.Profiles.SetCustomProfile(_device.VideoStandard, _profile);
                UpdateSlyder();
            }
        }

        /// <summary>
        /// save _profile to custom,
        /// update pull down list index to custom,
        /// resume the value of _profile from custom.
        /// </summary>
        private void SwitchToCustom()
        {
            // Snapshots the four fields in CustomSettings before selecting the preset at index 2
            // and writes them back after. Whatever that selection change does to those fields is
            // undone, so the edit starts from the values the user saw.
            if (_isEventsConnected)
            {
                var customSettings = new CustomSettings();
                customSettings.LoadFromProfile(_profile);

                _device.Profiles.SetCustomProfile(_device.VideoStandard, _profile);

                ImportModeView._userControl.PresetsItemControl.SelectedIndex = 2;

                customSettings.SetToProfile(_profile);
            }
        }


        /// <summary>
        /// Picks the slider behaviour from the capture format: 1 for MJPEG, 2 for MPEG1 and MPEG2,
        /// 3 for MPEG_ES and MPEG_TS, and 0 for DV, any other format or no profile.
        /// </summary>
        private int Mode
        {
            get
            {
                if (_profile == null)
                {
                    return 0;
                }
                if (_profile.CaptureFormat == CyriRel.CaptureFormat.DV)
                {
                    return 0;
                }
                if (_profile.CaptureFormat == CyriRel.CaptureFormat.MJPEG)
                {
                    return 1;
                }
                if (_profile.CaptureFormat == CyriRel.CaptureFormat.MPEG1 ||
                    _profile.CaptureFormat == CyriRel.CaptureFormat.MPEG2)
                {
                    return 2;
                }
                if (_profile.CaptureFormat == CyriRel.CaptureFormat.MPEG_ES ||
                    _profile.CaptureFormat == CyriRel.CaptureFormat.MPEG_TS)
                {
                    return 3;
                }
                return 0;
            }
        }
        /// <summary>
        /// Unit chosen by the last Mode 2 UpdateSlyder; OnDataRateChanged multiplies back by it,
        /// and its enum name is printed after the number.
        /// </summary>
        DatarateMode _datarateMode;
        private void UpdateSlyder()
        {
            // Webcams show the fixed px text instead of the resolution combo.
            if (_device.Type == DeviceType.Webcam)
            {
                _videoResolutionCombo.Visibility = Visibility.Collapsed;
                _videoResolutionTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                _videoResolutionCombo.Visibility = Visibility.Visible;
                _videoResolutionTextBlock.Visibility = Visibility.Collapsed;
            }
            if (Mode == 0 || Mode == 3)
            {
                _datarateCountTextBlock.Visibility = Visibility.Hidden;
                _datarateTextBlock.Visibility = Visibility.Hidden;
                _datarateSlyder.Visibility = Visibility.Hidden;
            }
            else if (Mode == 1)
            {
                _datarateCountTextBlock.Visibility = Visibility.Visible;
                _datarateTextBlock.Visibility = Visibility.Visible;
                _datarateSlyder.Visibility = Visibility.Visible;

                _datarateSlyder.Minimum = 1;
                _datarateSlyder.Maximum = 19;
                _datarateSlyder.SmallChange = 1;

                // Quality 1 to 19 is shown as a percentage in steps of five, e.g. 10 reads 50% and
                // 19 reads 95%.
                var quality = _profile.VideoEncodingQuality;
                _datarateCountTextBlock.Text = string.Format("{0}%", quality * 5);
                _datarateSlyder.Value = quality;

                _datarateTextBlock.Text = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.Presets.PresetsControl.Quality");

                CustomToolTipService.SetCaption(_datarateSlyder, LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.Presets.PresetsControl.Slider._datarateSlyder_quality.Caption"));
                CustomToolTipService.SetContent(_datarateSlyder, LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.Presets.PresetsControl.Slider._datarateSlyder_quality"));
                _datarateSlyder.AttachToolTip();
            }
            else if (Mode == 2)
            {
                _datarateCountTextBlock.Visibility = Visibility.Visible;
                _datarateTextBlock.Visibility = Visibility.Visible;
                _datarateSlyder.Visibility = Visibility.Visible;
                _datarateSlyder.Minimum = 1;
                _datarateSlyder.Maximum = 8;
                _datarateSlyder.SmallChange = 1;

                // From 1,000,000 whole Mbit are shown (6,500,000 gives 6 Mbit, dropping the half).
                // From 1024 the value is divided by 1000 for whole Kbit (2,048 gives 2 Kbit).
                // Below that the raw value is shown in bit.
                var bitrate = _profile.VideoBitrate;
                if (bitrate >= 1000000)
                {
                    bitrate = bitrate / 1000000;
                    _datarateMode = DatarateMode.Mbit;
                }
                else if (bitrate >= 1024)
                {
                    bitrate = bitrate / 1000;
                    _datarateMode = DatarateMode.Kbit;
                }
                else
                {
                    _datarateMode = DatarateMode.bit;
                }

                _datarateCountTextBlock.Text = string.Format("{0} {1}", bitrate, _datarateMode);
                _datarateSlyder.Value = bitrate;

                _datarateTextBlock.Text = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.Presets.PresetsControl.Datarate");

                CustomToolTipService.SetCaption(_datarateSlyder, LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.Presets.PresetsControl.Slider._datarateSlyder_dataRate.Caption"));
                CustomToolTipService.SetContent(_datarateSlyder, LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.Presets.PresetsControl.Slider._datarateSlyder_dataRate"));
                _datarateSlyder.AttachToolTip();
            }

            // Raised on every call, even when nothing visible changed.
            FirePresetsChangedEvent();
        }
        #endregion

        #region event

        public event EventHandler PresetsChanged;

        private void FirePresetsChangedEvent()
        {
            // The null check skips raising the event when nothing is subscribed.
            if (PresetsChanged != null)
            {
                PresetsChanged(this, EventArgs.Empty);
            }
        }
        #endregion

        /// <summary>
        /// save the profile to custom,
        /// </summary>
        private struct CustomSettings
        {
            /// <summary>
            /// A value-type copy of four profile fields; CaptureMode and the AudioEncodingFormats
            /// list are not included, so SwitchToCustom does not restore them.
            /// </summary>
            public CyriRel.CaptureFormat CaptureFormat { get; set; }
            public CyriRel.AudioEncodingFormat AudioFormat { get; set; }
            public int VideoQuality { get; set; }
            public int VideoBitrate { get; set; }

            public void LoadFromProfile(CaptureProfile profile)
            {
                CaptureFormat = profile.CaptureFormat;
                AudioFormat = profile.AudioEncodingFormat;
                VideoBitrate = profile.VideoBitrate;
                VideoQuality = profile.VideoEncodingQuality;
            }

            public void SetToProfile(CaptureProfile profile)
            {
                profile.CaptureFormat = CaptureFormat;
                profile.AudioEncodingFormat = AudioFormat;
                profile.VideoBitrate = VideoBitrate;
                profile.VideoEncodingQuality = VideoQuality;
            }
        }

        private enum DatarateMode
        {
            Mbit,
            Kbit,
            bit,
        };

        /// <summary>
        /// Resets the parent's presets, redraws from the current _device and _profile, then clears
        /// the device's stored custom profiles; it needs ImportModeView set and a device and
        /// profile already loaded.
        /// </summary>
        public void ResetSettings()
        {
            ImportModeView.ResetPresets();

            LoadDevice(_device, _profile);
            _device.Profiles.ResetCustoms();
        }
    }
}
