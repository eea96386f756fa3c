/*
 * Shows a modal dialog that reads a tethered DSLR's exposure settings into combo boxes, writes
 * each change straight back to the camera, and restores the starting values when the dialog is
 * cancelled. The static _cameraType, set by ShowWindow from the device name, picks one of two
 * paths: Canon, through EDSDK property IDs and static code-to-text tables, or Nikon, through the
 * device's GetCameraSetting/SetCameraSetting with option arrays and indices. ShowWindow fills the
 * Canon tables once, builds the dialog and shows it. InitializeData then loads the controls and
 * starts a thread that polls the exposure mode every 10 ms and refreshes dependent controls on the
 * UI thread. OnClickOK and Undo both stop that thread through _isAEModeThreadEnd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using EDSDKLib;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.DSLRSettings
{
    /// <summary>
    /// Interaction logic for DSLRSettings.xaml
    /// </summary>
    public partial class DSLRSettings : BraverenWindow
    {
        /// <summary>
        /// Camera family chosen in ShowWindow; every branch in this class tests it, and UNKNOW
        /// matches no branch, so the dialog then shows its XAML defaults and writes nothing.
        /// </summary>
        private enum CameraType
        {
            UNKNOW = 0,
            CANON = 1,
            NIKON = 2
        }

        /// <summary>
        /// Setting IDs passed as int to the device's GetCameraSetting and SetCameraSetting on the
        /// Nikon path; the values are handed through unchanged.
        /// </summary>
        private enum NikonSettings : int
        {
            ExposureMode = 0x8111,
            Aperture = 0x8113,
            ShutterSpeed = 0x8112,
            ISO = 0x8117,
            WhiteBalance = 0x8118,
            EV = 0x8100,
            ImageQuality = 0x8110,
            MeteringMode = 0x8116
        }

        /// <summary>
        /// NikonのAPIEx用の定義値
        /// </summary>
        enum eNkMAIDMeteringMode : int
        {
            kNkMAIDMeteringMode_Matrix = 0,
            kNkMAIDMeteringMode_CenterWeighted,
            kNkMAIDMeteringMode_Spot,
            kNkMAIDMeteringMode_AfSpot,
        }

        enum eNkMAIDMovieImageQuality : int
        {
            kNkMAIDMovieImageQuality_Normal = 0,
            kNkMAIDMovieImageQuality_Fine,
        }

        /// <summary>
        /// Set once InitializePropTable has run, so the static tables below are filled at most once
        /// per process; a second fill would throw, because SortedList.Add rejects duplicate keys.
        /// </summary>
        private static bool _isPropTableInitialized = false;
        /// <summary>
        /// Static Canon tables that map a raw EDSDK property code to display text. They are shared
        /// by every dialog instance and read only after ShowWindow has filled them.
        /// </summary>
        private static SortedList<uint, String> _aeModePropTable = new SortedList<uint, string>();
        private static SortedList<uint, string> _aperturePropTable = new SortedList<uint, string>();
        private static SortedList<uint, String> _shutterSpeedPropTable = new SortedList<uint, string>();
        private static SortedList<uint, String> _isoPropTable = new SortedList<uint, string>();
        private static SortedList<uint, string> _whiteBalancePropTable = new SortedList<uint, string>();
        private static SortedList<uint, string> _meteringModePropTable = new SortedList<uint, string>();
        private static SortedList<uint, string> _imageQualityPropTable = new SortedList<uint, string>();
        private static SortedList<uint, string> _evPropTable = new SortedList<uint, string>();


        /// <summary>
        /// Used only to look up the EDSDK camera reference for this device in the constructor.
        /// </summary>
        private CanonGrabFrameModel _canonGrabFrameModel = new CanonGrabFrameModel(false);
        private PinnacleDevice _device;
        /// <summary>
        /// EDSDK camera reference passed to every EdsGet/EdsSet call; it stays IntPtr.Zero on the
        /// Nikon path.
        /// </summary>
        private IntPtr _currentCamera = System.IntPtr.Zero;
        /// <summary>
        /// Last exposure-mode code read from the camera. The Canon polling thread compares each new
        /// reading against it and overwrites it when they differ.
        /// </summary>
        private uint _aeModeLastProp = 0xFFFFFFFF;
        /// <summary>
        /// Starting values captured at load time, which Undo writes back. 0xFFFFFFFF means "never
        /// captured", and SetProperty(uint, uint) skips it. On the Nikon path these hold combo
        /// indices rather than codes.
        /// </summary>
        private uint _isoDefaultProp = 0xFFFFFFFF;
        private uint _whitebalanceDefaultProp = 0xFFFFFFFF;
        private uint _meteringModeDefaultProp = 0xFFFFFFFF;
        private uint _imageQualityDefaultProp = 0xFFFFFFFF;
        private uint _evDefaultProp = 0xFFFFFFFF;
        private uint _apertureDefaultProp = 0xFFFFFFFF;
        private uint _shutterSpeedDefaultProp = 0xFFFFFFFF;
        /// <summary>
        /// Static, so it must be set by ShowWindow before the constructor and InitializeData read
        /// it; a later dialog for another device overwrites it.
        /// </summary>
        private static CameraType _cameraType = CameraType.UNKNOW;
        /// <summary>
        /// Per-instance subsets of the static tables, holding only the codes the camera reports as
        /// allowed. They are allocated only on the Canon path and bound directly as combo
        /// ItemsSource.
        /// </summary>
        private SortedList<uint, String> _aperturePropList;
        private SortedList<uint, String> _shutterSpeedPropList;
        private SortedList<uint, String> _isoPropList;
        private SortedList<uint, String> _meteringModePropList;
        private SortedList<uint, String> _whiteBalancePropList;
        private SortedList<uint, String> _imageQualityPropList;
        private SortedList<uint, String> _evPropList;
        /// <summary>
        /// Polling thread started from InitializeData. It runs until _isAEModeThreadEnd is set by
        /// OnClickOK or Undo.
        /// </summary>
        private Thread _aeModeThread;
        private bool _isAEModeThreadEnd = false;

        /// <summary>
        /// Builds the window for one device. On the Canon path it resolves the camera reference and
        /// creates the empty per-instance lists that GetProperty fills later; on the Nikon path
        /// those lists stay null, and only Canon branches touch them.
        /// </summary>
        public DSLRSettings(PinnacleDevice device)
        {
            InitializeComponent();
            _device = device;
            if (CameraType.CANON == _cameraType)
            {
                // Must run before any EDSDK call, since every GetProperty/SetProperty overload
                // uses _currentCamera.
                _canonGrabFrameModel.GetCurrentCamera(_device.Name, out _currentCamera);
                _aperturePropList = new SortedList<uint, string>();
                _shutterSpeedPropList = new SortedList<uint, string>();
                _isoPropList = new SortedList<uint, string>();
                _whiteBalancePropList = new SortedList<uint, string>();
                _evPropList = new SortedList<uint, string>();
                _meteringModePropList = new SortedList<uint, string>();
                _imageQualityPropList = new SortedList<uint, string>();
            }
        }

        /// <summary>
        /// Handler wired from the XAML that fills all controls from the camera and then starts the
        /// matching exposure-mode polling thread.
        /// </summary>
        private void InitializeData(object sender, RoutedEventArgs e)
        {
            if (CameraType.CANON == _cameraType)
            {
                // The exposure mode is read first so that _aeModeLastProp is current for the
                // enable/disable checks below and for the polling thread's first comparison.
                InitializeAEMode();
                InitializeAperture();
                InitializeShutterSpeed();
                InitializeISO();
                InitializeWhiteBalance();
                InitializeEv();
                InitializeMeteringMode();
                InitializeImageQuality();
                // Code 0 ("P" in the mode table) locks both aperture and shutter speed, 1 ("Tv")
                // locks aperture, and 2 ("Av") locks shutter speed; every other mode leaves both
                // editable. For example, mode 2 gives an enabled Aperture and a disabled
                // ShutterSpeed.
                if (_aeModeLastProp == 0u
                    || _aeModeLastProp == 1u)
                {
                    Aperture.IsEnabled = false;
                    Aperture.SelectedValue = "Auto";
                }
                else
                {
                   Aperture.IsEnabled = true;
                }
                if (_aeModeLastProp == 0u
                    || _aeModeLastProp == 2u)
                {
                    ShutterSpeed.IsEnabled = false;
                    ShutterSpeed.SelectedValue = "Auto";
                }
                else
                {
                   ShutterSpeed.IsEnabled = true;
                }
                // The polling thread gets this instance as its argument because CanonAEModeChanged
                // is static; all its UI work goes back through Dispatcher.Invoke.
                _aeModeThread = new Thread(new ParameterizedThreadStart(CanonAEModeChanged));
                _aeModeThread.Start(this);
            }
            else if (CameraType.NIKON == _cameraType)
            {
                InitNikonSettings(true);
                _aeModeThread = new Thread(new ParameterizedThreadStart(NikonAEModeChanged));
                _aeModeThread.Start(this);
            }
        }

        /// <summary>
        /// Fills every Nikon control from the device. Each GetCameraSetting call returns the option
        /// texts, sets valueDefault to the current index and sets enable to 0x01 when the camera
        /// allows changing that setting. With isSetDefaultValue true (first load) the indices are
        /// also kept for Undo; the polling thread passes false so the values from before the dialog
        /// opened are kept.
        /// </summary>
        private void InitNikonSettings(bool isSetDefaultValue)
        {
            // Shared by every GetCameraSetting call below and overwritten by each one, so each
            // block must use them before the next call.
            Int32 valueDefault = 0;
            Int32 enable = 0;
            String[] AutoStr = { StringTranslator.GetString("Desktop.RuntimeSettings.Auto") };
            String[] ExposureModes = _device.GetCameraSetting((int)NikonSettings.ExposureMode, ref valueDefault, ref enable);
            // Only the first returned text is shown, as the read-only mode label, which
            // NikonAEModeChanged later compares against to detect a mode change.
            if (ExposureModes.Length != 0)
            {
                AEMode.Content = ExposureModes[0];
            }

            // An empty array means the setting is unavailable; the control then shows a single
            // disabled translated "Auto" item, and the same pattern repeats for each setting
            // below.
            String[] Apertures = _device.GetCameraSetting((int)NikonSettings.Aperture, ref valueDefault, ref enable);
            if (Apertures.Length != 0)
            {
                Aperture.ItemsSource = Apertures;
                Aperture.SelectedIndex = valueDefault;
                Aperture.IsEnabled = (0x01 == enable) ? true : false;
                // The value stored is the combo index, not a camera code; Undo sends it back as a
                // string.
                if (isSetDefaultValue)   _apertureDefaultProp = (uint)valueDefault;
            }
            else
            {
                Aperture.ItemsSource = AutoStr;
                Aperture.SelectedIndex = 0;
                Aperture.IsEnabled = false;
            }

            String[] ShutterSpeeds = _device.GetCameraSetting((int)NikonSettings.ShutterSpeed, ref valueDefault, ref enable);
            if (ShutterSpeeds.Length != 0)
            {
                ShutterSpeed.ItemsSource = ShutterSpeeds;
                ShutterSpeed.SelectedIndex = valueDefault;
                ShutterSpeed.IsEnabled = (0x01 == enable) ? true : false;
                if (isSetDefaultValue) _shutterSpeedDefaultProp = (uint)valueDefault;
            }
            else
            {
                ShutterSpeed.ItemsSource = AutoStr;
                ShutterSpeed.SelectedIndex = 0;
                ShutterSpeed.IsEnabled = false;
            }

            String[] ISOs = _device.GetCameraSetting((int)NikonSettings.ISO, ref valueDefault, ref enable);
            if (ISOs.Length != 0)
            {
                ISO.ItemsSource = ISOs;
                ISO.SelectedIndex = valueDefault;
                ISO.IsEnabled = (0x01 == enable) ? true : false;
                if (isSetDefaultValue) _isoDefaultProp = (uint)valueDefault;
            }
            else
            {
                ISO.ItemsSource = AutoStr;
                ISO.SelectedIndex = 0;
                ISO.IsEnabled = false;
            }

            String[] WhiteBalances = _device.GetCameraSetting((int)NikonSettings.WhiteBalance, ref valueDefault, ref enable);
            if (WhiteBalances.Length != 0)
            {
                WhiteBalance.ItemsSource = WhiteBalances;
                WhiteBalance.SelectedIndex = valueDefault;
                WhiteBalance.IsEnabled = (0x01 == enable) ? true : false;
                if (isSetDefaultValue)  _whitebalanceDefaultProp = (uint)valueDefault;
            }
            else
            {
                WhiteBalance.ItemsSource = AutoStr;
                WhiteBalance.SelectedIndex = 0;
                WhiteBalance.IsEnabled = false;
            }

            String[] EVs = _device.GetCameraSetting((int)NikonSettings.EV, ref valueDefault, ref enable);
            if (EVs.Length != 0)
            {
                EV.ItemsSource = EVs;
                EV.SelectedIndex = valueDefault;
                EV.IsEnabled = (0x01 == enable) ? true : false;
                if (isSetDefaultValue) _evDefaultProp = (uint)valueDefault;
            }
            else
            {
                EV.ItemsSource = AutoStr;
                EV.SelectedIndex = 0;
                EV.IsEnabled = false;
            }

            String[] ImageQualities = _device.GetCameraSetting((int)NikonSettings.ImageQuality, ref valueDefault, ref enable);
            if (ImageQualities.Length != 0)
            {
                // Options whose text contains "raw" in any letter case are dropped, so only
                // non-RAW qualities can be chosen here. For example, 6 options with 2 RAW ones
                // leave 4 entries.
                var Quality = new List<string>();
                foreach (String s in ImageQualities)
                {
                    if (!s.ToLower().Contains("raw"))
                    {
                        Quality.Add(s);
                    }
                }

                // The camera's index refers to the unfiltered array and is checked only against
                // the filtered count. For example, index 5 with 4 kept entries resets to 0 and
                // writes the first kept entry to the camera, so the display and the camera agree.
                if((Quality.Count > 0) && (valueDefault >= Quality.Count))
                {
                    valueDefault = 0;
                    _device.SetCameraSetting((int)NikonSettings.ImageQuality, Quality[0]);
                }
                ImageQuality.ItemsSource = Quality.ToArray();
                ImageQuality.SelectedIndex = valueDefault;
                ImageQuality.IsEnabled = (0x01 == enable) ? true : false;
                if (isSetDefaultValue) _imageQualityDefaultProp = (uint)valueDefault;
            }
            else
            {
                ImageQuality.ItemsSource = AutoStr;
                ImageQuality.SelectedIndex = 0;
                ImageQuality.IsEnabled = false;
            }

            String[] MeteringModes = _device.GetCameraSetting((int)NikonSettings.MeteringMode, ref valueDefault, ref enable);
            if (MeteringModes.Length != 0)
            {
                MeteringMode.ItemsSource = MeteringModes;
                MeteringMode.SelectedIndex = valueDefault;
                MeteringMode.IsEnabled = (0x01 == enable) ? true : false;
                if (isSetDefaultValue) _meteringModeDefaultProp = (uint)valueDefault;
            }
            else
            {
                MeteringMode.ItemsSource = AutoStr;
                MeteringMode.SelectedIndex = 0;
                MeteringMode.IsEnabled = false;
            }


        }

        /// <summary>
        /// Confirms the dialog. On the Canon path it writes every current selection to the camera
        /// once more before closing; on the Nikon path the selection handlers have already sent
        /// each change.
        /// </summary>
        private void OnClickOK(object sender, RoutedEventArgs e)
        {
            // Set first so the polling thread stops and does not refresh the controls while they
            // are being read.
            _isAEModeThreadEnd = true;
            if (CameraType.CANON == _cameraType)
            {
                // Each call turns the combo's displayed text back into its code through the
                // per-instance list; texts not in the list, such as the placeholder, are skipped.
                SetProperty(Aperture, EDSDK.PropID_Av, _aperturePropList);
                SetProperty(ShutterSpeed, EDSDK.PropID_Tv, _shutterSpeedPropList);
                SetProperty(ISO, EDSDK.PropID_ISOSpeed, _isoPropList);
                SetProperty(WhiteBalance, EDSDK.PropID_WhiteBalance, _whiteBalancePropList);
                SetProperty(EV, EDSDK.PropID_ExposureCompensation, _evPropList);
                SetProperty(MeteringMode, EDSDK.PropID_MeteringMode, _meteringModePropList);
                SetProperty(ImageQuality, EDSDK.PropID_ImageQuality, _imageQualityPropList);
            }
           
            // Setting DialogResult makes ShowDialog return true, so ShowWindow does not call Undo.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Runs after the dialog closes without confirmation and writes back the values captured
        /// when it loaded. Changes made through the selection handlers are live on the camera, so
        /// this is the only step that reverts them.
        /// </summary>
        public void Undo()
        {
            _isAEModeThreadEnd = true;
            if (CameraType.CANON == _cameraType)
            {
                // Entries still at 0xFFFFFFFF are skipped inside SetProperty, so settings that
                // were never read are not written.
                SetProperty(EDSDK.PropID_Av, _apertureDefaultProp);
                SetProperty(EDSDK.PropID_Tv, _shutterSpeedDefaultProp);
                SetProperty(EDSDK.PropID_ISOSpeed, _isoDefaultProp);
                SetProperty(EDSDK.PropID_WhiteBalance, _whitebalanceDefaultProp);
                SetProperty(EDSDK.PropID_ExposureCompensation, _evDefaultProp);
                SetProperty(EDSDK.PropID_MeteringMode, _meteringModeDefaultProp);
                SetProperty(EDSDK.PropID_ImageQuality, _imageQualityDefaultProp);
            }
            else if (CameraType.NIKON == _cameraType)
            {
                // Restores the indices kept by InitNikonSettings(true), as strings, the same form
                // the selection handlers send.
                _device.SetCameraSetting((int)NikonSettings.Aperture, _apertureDefaultProp.ToString());
                _device.SetCameraSetting((int)NikonSettings.ShutterSpeed, _shutterSpeedDefaultProp.ToString());
                _device.SetCameraSetting((int)NikonSettings.ISO, _isoDefaultProp.ToString());
                _device.SetCameraSetting((int)NikonSettings.WhiteBalance, _whitebalanceDefaultProp.ToString());
                _device.SetCameraSetting((int)NikonSettings.EV, _evDefaultProp.ToString());
                _device.SetCameraSetting((int)NikonSettings.MeteringMode, _meteringModeDefaultProp.ToString());
                _device.SetCameraSetting((int)NikonSettings.ImageQuality, _imageQualityDefaultProp.ToString());
            }
        }

        /// <summary>
        /// Entry point. It decides the camera family from the device name, fills the Canon tables
        /// on first use, shows the dialog modally over the main window and reverts the camera when
        /// the dialog is not confirmed.
        /// </summary>
        public static void ShowWindow(PinnacleDevice device)
        {
            // Canon matches when the device name contains the Canon marker, while Nikon matches
            // when the Nikon marker string contains the device name. If neither matches,
            // _cameraType keeps its earlier value, which is UNKNOW on first use.
            if (device.Name.Contains(DSLRDevice._canonDevie))
            {
                _cameraType = CameraType.CANON;
            }
            else if (DSLRDevice._nikonDevice.Contains(device.Name))
            {
                _cameraType = CameraType.NIKON;
            }
            // The tables are needed only by the Canon path and are filled before the dialog is
            // built, because InitializeData filters camera codes through them.
            if (CameraType.CANON == _cameraType && false == _isPropTableInitialized)
            {
                InitializePropTable();
                _isPropTableInitialized = true;
            }
            DSLRSettings dslrSettingsDialog = new DSLRSettings(device);
            dslrSettingsDialog.Owner = Application.Current.MainWindow;
            // A window closed without setting DialogResult also yields false here, so closing it
            // any way other than OK reverts the settings.
            if (dslrSettingsDialog.ShowDialog().Value == false)
            {
                dslrSettingsDialog.Undo();
            }
        }

        /// <summary>
        /// Fills all static Canon tables. The guard in ShowWindow ensures a single run, since each
        /// table uses Add and would throw on a second fill.
        /// </summary>
        private static void InitializePropTable()
        {
            if (CameraType.CANON == _cameraType)
            {
                InitializeAEModePropTable();
                InitializeAperturePropTable();
                InitializeShutterSpeedPropTable();
                InitializeISOPropTable();
                InitializeWhiteBalancePropTable();
                InitializeEvPropTable();
                InitializeMeteringModePropTable();
                InitializeImageQualityPropTable();
            }
        }

        /// <summary>
        /// Each Initialize* wrapper below pairs one combo with its EDSDK property ID, static table
        /// and per-instance list, and stores the camera's current code as that setting's Undo
        /// value.
        /// </summary>
        private void InitializeISO()
        {
            GetProperty(ISO, EDSDK.PropID_ISOSpeed, _isoPropTable, _isoPropList, out _isoDefaultProp);
        }

        private void InitializeMeteringMode()
        {
            GetProperty(MeteringMode, EDSDK.PropID_MeteringMode, _meteringModePropTable, _meteringModePropList, out _meteringModeDefaultProp);
        }

        private void InitializeWhiteBalance()
        {
            GetProperty(WhiteBalance, EDSDK.PropID_WhiteBalance, _whiteBalancePropTable, _whiteBalancePropList, out _whitebalanceDefaultProp);
        }

        private void InitializeImageQuality()
        {
            GetProperty(ImageQuality, EDSDK.PropID_ImageQuality, _imageQualityPropTable, _imageQualityPropList, out _imageQualityDefaultProp);
        }

        private void InitializeEv()
        {
            GetProperty(EV, EDSDK.PropID_ExposureCompensation, _evPropTable, _evPropList, out _evDefaultProp);
        }

        private void InitializeAperture()
        {
            GetProperty(Aperture, EDSDK.PropID_Av, _aperturePropTable, _aperturePropList, out _apertureDefaultProp);
        }

        private void InitializeShutterSpeed()
        {
            GetProperty(ShutterSpeed, EDSDK.PropID_Tv, _shutterSpeedPropTable, _shutterSpeedPropList, out _shutterSpeedDefaultProp);
        }

        /// <summary>
        /// The mode is resolved against the full static table rather than a filtered list, because
        /// it is shown in a label and is never offered as a choice.
        /// </summary>
        private void InitializeAEMode()
        {
            AEMode.Content = GetProperty(EDSDK.PropID_AEModeSelect, _aeModePropTable, out _aeModeLastProp);
        }

        /// <summary>
        /// Selection handlers apply a change at once. Canon maps the selected text back to a code;
        /// Nikon sends the selected index as a string.
        /// </summary>
        private void ISOSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (CameraType.CANON == _cameraType)
            {
                SetProperty(ISO, EDSDK.PropID_ISOSpeed, _isoPropList);
            }
            else if (CameraType.NIKON == _cameraType)
            {
                _device.SetCameraSetting((int)NikonSettings.ISO, ISO.SelectedIndex.ToString());
            }
        }

        private void WhiteBalanceSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (CameraType.CANON == _cameraType)
            {
                SetProperty(WhiteBalance, EDSDK.PropID_WhiteBalance, _whiteBalancePropList);
            }
            else if (CameraType.NIKON == _cameraType)
            {
                _device.SetCameraSetting((int)NikonSettings.WhiteBalance, WhiteBalance.SelectedIndex.ToString());
            }
        }

        private void MeteringModeSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (CameraType.CANON == _cameraType)
            {
                SetProperty(MeteringMode, EDSDK.PropID_MeteringMode, _meteringModePropList);
            }
            else if (CameraType.NIKON == _cameraType)
            {
                _device.SetCameraSetting((int)NikonSettings.MeteringMode, MeteringMode.SelectedIndex.ToString());
            }
        }

        private void ImageQualitySelectionChanged(object sender, RoutedEventArgs e)
        {
            if (CameraType.CANON == _cameraType)
            {
                SetProperty(ImageQuality, EDSDK.PropID_ImageQuality, _imageQualityPropList);
            }
            else if (CameraType.NIKON == _cameraType)
            {
                _device.SetCameraSetting((int)NikonSettings.ImageQuality, ImageQuality.SelectedIndex.ToString());
            }
        }

        private void EvSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (CameraType.CANON == _cameraType)
            {
                SetProperty(EV, EDSDK.PropID_ExposureCompensation, _evPropList);
            }
            else if (CameraType.NIKON == _cameraType)
            {
                _device.SetCameraSetting((int)NikonSettings.EV, EV.SelectedIndex.ToString());
            }
        }

        private void ApertureSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (CameraType.CANON == _cameraType)
            {
                SetProperty(Aperture, EDSDK.PropID_Av, _aperturePropList);
            }
            else if (CameraType.NIKON == _cameraType)
            {
                _device.SetCameraSetting((int)NikonSettings.Aperture, Aperture.SelectedIndex.ToString());
            }
        }

        private void ShutterSpeedSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (CameraType.CANON == _cameraType)
            {
                SetProperty(ShutterSpeed, EDSDK.PropID_Tv, _shutterSpeedPropList);
            }
            else if (CameraType.NIKON == _cameraType)
            {
                _device.SetCameraSetting((int)NikonSettings.ShutterSpeed, ShutterSpeed.SelectedIndex.ToString());
            }
        }

        /// <summary>
        /// Canon polling loop run on a worker thread. Every 10 ms it reads the exposure mode off
        /// the UI thread, and when the mode or its text changes it rebuilds the aperture and
        /// shutter lists on the UI thread, then locks or unlocks them for the new mode.
        /// </summary>
        private static void CanonAEModeChanged(object obj)
        {
            DSLRSettings dslrSettings = obj as DSLRSettings;
            String content;
            String lastContent = String.Empty;
            uint aeMode;

            // The flag is written by OnClickOK or Undo on the UI thread; the loop exits at the
            // next check.
            while (!dslrSettings._isAEModeThreadEnd)
            {
                // The EDSDK read happens on this thread; only the UI updates below are marshalled
                // through the Dispatcher.
                content = dslrSettings.GetProperty(EDSDK.PropID_AEModeSelect, _aeModePropTable, out aeMode);
                // On the first pass lastContent is empty, so any non-empty mode text triggers one
                // refresh even when the code equals the value read in InitializeData. That pass
                // replaces locked controls with the single translated "Auto" item.
                if (aeMode != dslrSettings._aeModeLastProp || content != lastContent)
                {
                    dslrSettings._aeModeLastProp = aeMode;
                    // Invoke is synchronous, so lastContent is updated before the next poll
                    // compares it.
                    dslrSettings.Dispatcher.Invoke(new Action(() => 
                        {
                            lastContent = content;
                            dslrSettings.AEMode.Content = content;
                            // Both lists must be cleared before refilling, because SortedList.Add
                            // throws on a key already present; the allowed values can differ per
                            // mode.
                            dslrSettings._aperturePropList.Clear();
                            dslrSettings._shutterSpeedPropList.Clear();
                            dslrSettings.InitializeAperture();
                            dslrSettings.InitializeShutterSpeed();
                            // Same mode rule as in InitializeData: 0 locks both controls, 1 locks
                            // aperture, 2 locks shutter speed. Here a locked control's list is
                            // also replaced by the translated "Auto" item.
                            if (aeMode == 0u
                                || aeMode == 1u)
                            {
                                dslrSettings.Aperture.ItemsSource = new String[] { StringTranslator.GetString("Desktop.RuntimeSettings.Auto") };
                                dslrSettings.Aperture.SelectedIndex = 0;
                                dslrSettings.Aperture.IsEnabled = false;
                            }
                            else
                            {
                                dslrSettings.Aperture.IsEnabled = true;
                            }
                            if (aeMode == 0u
                                || aeMode == 2u)
                            {
                                dslrSettings.ShutterSpeed.ItemsSource = new String[] { StringTranslator.GetString("Desktop.RuntimeSettings.Auto") };
                                dslrSettings.ShutterSpeed.SelectedIndex = 0;
                                dslrSettings.ShutterSpeed.IsEnabled = false;
                            }
                            else
                            {
                                dslrSettings.ShutterSpeed.IsEnabled = true;
                            }
                        }));
                }
                // Sets the polling interval. Each pass makes one EDSDK read plus, on change, a
                // blocking UI update.
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Nikon polling loop. It reads the exposure-mode options every 10 ms and, when the first
        /// text differs from the label, reloads all controls without touching the Undo values.
        /// </summary>
        private void NikonAEModeChanged(object obj)
        {
            DSLRSettings dslrSettings = obj as DSLRSettings;
            Int32 valueDefault = 0;
            Int32 enable = 0;
            while (!_isAEModeThreadEnd)
            {
                // The array is read on this thread and captured by the lambda, so the UI thread
                // compares against this poll's result.
                String[] ExposureModes = _device.GetCameraSetting((int)NikonSettings.ExposureMode, ref valueDefault, ref enable);
                dslrSettings.Dispatcher.Invoke(new Action(() => 
                    {
                        // The comparison uses the label text, so a change is detected only when
                        // the text reported for the mode changes.
                        string content = dslrSettings.AEMode.Content.ToString();
                        if (ExposureModes.Length != 0 && content != ExposureModes[0])
                        {
                            AEMode.Content = ExposureModes[0];
                            // Passing false keeps the values captured when the dialog opened, so
                            // Undo still restores the state from before the dialog.
                            InitNikonSettings(false);
                        }
                    }));
                
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Finds the combo's selected text in the per-instance list and writes the matching code. A
        /// text not in the list gives -1 and nothing is sent; if two codes share a text,
        /// IndexOfValue picks the lower key.
        /// </summary>
        private void SetProperty(ComboBox box, uint propID, SortedList<uint, string> propList)
        {
            int index = propList.IndexOfValue((string)box.SelectedValue);
            if (index != -1)
            {
                uint prop = propList.Keys[index];
                // 4 is the byte size of the uint code, and the parameter argument is 0.
                EDSDK.EdsSetPropertyData(this._currentCamera, propID, 0, 4, (object)prop);
            }
        }

        /// <summary>
        /// Same mapping as the combo overload, but the text comes from a label's Content.
        /// </summary>
        private void SetProperty(Label label, uint propID, SortedList<uint, string> propList)
        {
            int index = propList.IndexOfValue((string)label.Content);
            if (index != -1)
            {
                uint prop = propList.Keys[index];
                EDSDK.EdsSetPropertyData(this._currentCamera, propID, 0, 4, (object)prop);
            }
        }

        /// <summary>
        /// Writes a raw code. 0xFFFFFFFF, the "not captured" sentinel of the default fields, is
        /// skipped.
        /// </summary>
        private void SetProperty(uint propID, uint prop)
        {
            if (0xFFFFFFFF != prop)
            {
                EDSDK.EdsSetPropertyData(this._currentCamera, propID, 0, 4, (object)prop);
            }
        }

        /// <summary>
        /// Fills one combo for a Canon setting. It collects the codes the camera allows that also
        /// appear in the static table, binds their texts, then reads the current code into
        /// defaultProp and selects it. Because ItemsSource is the SortedList's Values, a combo
        /// index equals a list index, and items appear in ascending code order.
        /// </summary>
        private void GetProperty(ComboBox box, uint propID, SortedList<uint, String> propTable, SortedList<uint, String> propList, out UInt32 defaultProp)
        {
            GetProperty(propID, propTable, propList);
            // No known allowed code: the combo gets a disabled translated "Auto" placeholder, and
            // the index lookup below returns -1, so index 0 selects that placeholder.
            if (0 == propList.Count)
            {
                box.ItemsSource = new String[] { StringTranslator.GetString("Desktop.RuntimeSettings.Auto") };
                box.SelectedIndex = 0;
                box.IsEnabled = false;
            }
            else
            {
                box.IsEnabled = true;
                box.ItemsSource = propList.Values;
            }
            // The current code is read even when the list is empty, so defaultProp always holds
            // what the camera reported, which Undo later writes back.
            EDSDK.EdsGetPropertyData(_currentCamera, propID, 0, out defaultProp);
            int index = propList.IndexOfKey(defaultProp);
            // A current code that is not among the allowed known codes falls back to the first,
            // lowest code. For example, allowed codes 72 and 80 with current 75 select the item
            // for 72.
            if (-1 != index)
            {                
                box.SelectedIndex = index;
            }
            else
            {
                box.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Label variant of the combo loader. It fills the list, reads the current code and shows
        /// its text, or the first list entry if the code is unknown; with an empty list the label
        /// is left unchanged.
        /// </summary>
        private void GetProperty(Label label, uint propID, SortedList<uint, String> propTable, SortedList<uint, String> propList, out UInt32 defaultProp)
        {
            GetProperty(propID, propTable, propList);

            EDSDK.EdsGetPropertyData(_currentCamera, propID, 0, out defaultProp);
            int index = propList.IndexOfKey(defaultProp);
            if (-1 != index)
            {
                label.Content = propList.Values[index];
            }
            else
            {
                if(0 < propList.Values.Count)
                    label.Content = propList.Values[0];
            }
        }

        /// <summary>
        /// Reads the current code into prop and returns its text from the given table. An unknown
        /// code returns the text of the lowest key, and an empty table returns an empty string.
        /// </summary>
        private String GetProperty(uint propID, SortedList<uint, String> propList, out uint prop)
        {
            EDSDK.EdsGetPropertyData(_currentCamera, propID, 0, out prop);
            int index = propList.IndexOfKey(prop);
            if (-1 != index)
            {
                return propList.Values[index];
            }
            else
            {
                // With the full mode table, an unlisted code such as 18 returns Values[0], the
                // text for key 0.
                if (0 < propList.Values.Count)
                    return propList.Values[0];
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds the allowed-value list. EdsGetPropertyDesc reports the codes the camera accepts
        /// now, and only those present in the static table are added. The target list must not
        /// already hold any of them, because Add throws on a duplicate key.
        /// </summary>
        private void GetProperty(uint propID, SortedList<uint, String> propTable, SortedList<uint, String> propList)
        {
            String tempStr;
            EDSDK.EdsPropertyDesc desc;
            // The returned error code is not checked; the loop relies on desc.NumElements to bound
            // the entries read.
            EDSDK.EdsGetPropertyDesc(_currentCamera, propID, out desc);
            for (int i = 0; i < desc.NumElements; i++)
            {
                // Codes missing from the table are dropped here, so a value the camera accepts but
                // the table lacks never appears in the combo.
                if ((propTable.ContainsKey((uint)(desc.PropDesc[i]))) && (propTable.TryGetValue((uint)(desc.PropDesc[i]), out tempStr)))
                {
                    propList.Add((uint)(desc.PropDesc[i]), tempStr);
                }
            }
        }

        /// <summary>
        /// Exposure-mode codes mapped to a mode abbreviation plus a translated suffix. Insertion
        /// order does not matter, since SortedList keeps keys ascending.
        /// </summary>
        private static void InitializeAEModePropTable()
        {
            String AEMode = StringTranslator.GetString("MNS.MovieEditor.DSLRSettingsMode");
            _aeModePropTable.Add(0, "P " + AEMode);
            _aeModePropTable.Add(1, "Tv " + AEMode);
            _aeModePropTable.Add(2, "Av " + AEMode);
            _aeModePropTable.Add(3, "M " + AEMode);
            _aeModePropTable.Add(4, "Bulb " + AEMode);
            _aeModePropTable.Add(5, "A-DEP " + AEMode);
            _aeModePropTable.Add(6, "DEP " + AEMode);
            _aeModePropTable.Add(7, "C1 " + AEMode);
            _aeModePropTable.Add(16, "C2 " + AEMode);
            _aeModePropTable.Add(17, "C3 " + AEMode);
            _aeModePropTable.Add(8, "Lock " + AEMode);
            _aeModePropTable.Add(9, "GreenMode " + AEMode);
            _aeModePropTable.Add(10, "Night Portrait " + AEMode);
            _aeModePropTable.Add(11, "Sports " + AEMode);
            _aeModePropTable.Add(13, "LandScape " + AEMode);
            _aeModePropTable.Add(14, "Close Up " + AEMode);
            _aeModePropTable.Add(15, "No Strobo " + AEMode);
            _aeModePropTable.Add(12, "Portrait " + AEMode);
            _aeModePropTable.Add(19, "Creative Auto " + AEMode);
            _aeModePropTable.Add(20, "Movies " + AEMode);
            _aeModePropTable.Add(25, "SCN " + AEMode);
            _aeModePropTable.Add(22, "SceneIntelligentAuto " + AEMode);
            _aeModePropTable.Add(0xFFFFFFFF,    "unknown");
        }

        /// <summary>
        /// Shutter-speed codes mapped to display text, shown exactly as written. Combo order
        /// follows the numeric code, not the order of these lines.
        /// </summary>
        private static void InitializeShutterSpeedPropTable()
        {
            _shutterSpeedPropTable.Add(12, "Bulb");
            _shutterSpeedPropTable.Add(16, "30\u0081\"");
            _shutterSpeedPropTable.Add(19, "25\u0081\"");
            _shutterSpeedPropTable.Add(20, "20\u0081\"");
            _shutterSpeedPropTable.Add(21, "20\u0081\"(1/3)");
            _shutterSpeedPropTable.Add(24, "15\u0081\"");
            _shutterSpeedPropTable.Add(27, "13\u0081\"");
            _shutterSpeedPropTable.Add(28, "10\u0081\"");
            _shutterSpeedPropTable.Add(29, "10\u0081\"(1/3)");
            _shutterSpeedPropTable.Add(32, "8\u0081\"");
            _shutterSpeedPropTable.Add(35, "6\u0081\"(1/3)");
            _shutterSpeedPropTable.Add(36, "6\u0081\"");
            _shutterSpeedPropTable.Add(37, "5\u0081\"");
            _shutterSpeedPropTable.Add(40, "4\u0081\"");
            _shutterSpeedPropTable.Add(43, "3\u0081\"2");
            _shutterSpeedPropTable.Add(44, "3\u0081\"");
            _shutterSpeedPropTable.Add(45, "2\u0081\"5");
            _shutterSpeedPropTable.Add(48, "2\u0081\"");
            _shutterSpeedPropTable.Add(51, "1\u0081\"6");
            _shutterSpeedPropTable.Add(52, "1\u0081\"5");
            _shutterSpeedPropTable.Add(53, "1\u0081\"3");
            _shutterSpeedPropTable.Add(56, "1\u0081\"");
            _shutterSpeedPropTable.Add(59, "0\"8");
            _shutterSpeedPropTable.Add(60, "0\u0081\"7");
            _shutterSpeedPropTable.Add(61, "0\u0081\"6");
            _shutterSpeedPropTable.Add(64, "0\u0081\"5");
            _shutterSpeedPropTable.Add(67, "0\u0081\"4");
            _shutterSpeedPropTable.Add(68, "0\u0081\"3");
            _shutterSpeedPropTable.Add(69, "0\u0081\"3(1/3)");
            _shutterSpeedPropTable.Add(72, "1/4");
            _shutterSpeedPropTable.Add(75, "1/5");
            _shutterSpeedPropTable.Add(76, "1/6");
            _shutterSpeedPropTable.Add(77, "1/6(1/3)");
            _shutterSpeedPropTable.Add(80, "1/8");
            _shutterSpeedPropTable.Add(83, "1/10(1/3)");
            _shutterSpeedPropTable.Add(84, "1/10");
            _shutterSpeedPropTable.Add(85, "1/13");
            _shutterSpeedPropTable.Add(88, "1/15");
            _shutterSpeedPropTable.Add(91, "1/20");
            _shutterSpeedPropTable.Add(92, "1/20");
            _shutterSpeedPropTable.Add(93, "1/25");
            _shutterSpeedPropTable.Add(96, "1/30");
            _shutterSpeedPropTable.Add(99, "1/40");
            _shutterSpeedPropTable.Add(100, "1/45");
            _shutterSpeedPropTable.Add(101, "1/50");
            _shutterSpeedPropTable.Add(104, "1/60");
            _shutterSpeedPropTable.Add(107, "1/80");
            _shutterSpeedPropTable.Add(108, "1/90");
            _shutterSpeedPropTable.Add(109, "1/100");
            _shutterSpeedPropTable.Add(112, "1/125");
            _shutterSpeedPropTable.Add(115, "1/160");
            _shutterSpeedPropTable.Add(116, "1/180");
            _shutterSpeedPropTable.Add(117, "1/200");
            _shutterSpeedPropTable.Add(120, "1/250");
            _shutterSpeedPropTable.Add(123, "1/320");
            _shutterSpeedPropTable.Add(124, "1/350");
            _shutterSpeedPropTable.Add(125, "1/400");
            _shutterSpeedPropTable.Add(128, "1/500");
            _shutterSpeedPropTable.Add(131, "1/640");
            _shutterSpeedPropTable.Add(132, "1/750");
            _shutterSpeedPropTable.Add(133, "1/800");
            _shutterSpeedPropTable.Add(136, "1/1000");
            _shutterSpeedPropTable.Add(139, "1/1250");
            _shutterSpeedPropTable.Add(140, "1/1500");
            _shutterSpeedPropTable.Add(141, "1/1600");
            _shutterSpeedPropTable.Add(144, "1/2000");
            _shutterSpeedPropTable.Add(147, "1/2500");
            _shutterSpeedPropTable.Add(148, "1/3000");
            _shutterSpeedPropTable.Add(149, "1/3200");
            _shutterSpeedPropTable.Add(152, "1/4000");
            _shutterSpeedPropTable.Add(155, "1/5000");
            _shutterSpeedPropTable.Add(156, "1/6000");
            _shutterSpeedPropTable.Add(157, "1/6400");
            _shutterSpeedPropTable.Add(160, "1/8000");
            _shutterSpeedPropTable.Add(0xFFFFFFFF, "unknown");
        }

        /// <summary>
        /// Aperture codes mapped to the displayed f-number text; only codes the camera lists as
        /// allowed are shown.
        /// </summary>
        private static void InitializeAperturePropTable()
        {
            _aperturePropTable.Add(0, "00");
            _aperturePropTable.Add(8, "1");
            _aperturePropTable.Add(11, "1.1");
            _aperturePropTable.Add(12, "1.2");
            _aperturePropTable.Add(13, "1.2(1/3)");
            _aperturePropTable.Add(16, "1.4");
            _aperturePropTable.Add(19, "1.6");
            _aperturePropTable.Add(20, "1.8");
            _aperturePropTable.Add(21, "1.8(1/3)");
            _aperturePropTable.Add(24, "2");
            _aperturePropTable.Add(27, "2.2");
            _aperturePropTable.Add(28, "2.5");
            _aperturePropTable.Add(29, "2.5(1/3)");
            _aperturePropTable.Add(32, "2.8");
            _aperturePropTable.Add(35, "3.2");
            _aperturePropTable.Add(36, "3.5");
            _aperturePropTable.Add(37, "3.5(1/3)");
            _aperturePropTable.Add(40, "4");
            _aperturePropTable.Add(43, "4.5");
            _aperturePropTable.Add(44, "4.5");
            _aperturePropTable.Add(45, "5.0");
            _aperturePropTable.Add(48, "5.6");
            _aperturePropTable.Add(51, "6.3");
            _aperturePropTable.Add(52, "6.7");
            _aperturePropTable.Add(53, "7.1");
            _aperturePropTable.Add(56, "8");
            _aperturePropTable.Add(59, "9");
            _aperturePropTable.Add(60, "9.5");
            _aperturePropTable.Add(61, "10");
            _aperturePropTable.Add(64, "11");
            _aperturePropTable.Add(67, "13(1/3)");
            _aperturePropTable.Add(68, "13");
            _aperturePropTable.Add(69, "14");
            _aperturePropTable.Add(72, "16");
            _aperturePropTable.Add(75, "18");
            _aperturePropTable.Add(76, "19");
            _aperturePropTable.Add(77, "20");
            _aperturePropTable.Add(80, "22");
            _aperturePropTable.Add(83, "25");
            _aperturePropTable.Add(84, "27");
            _aperturePropTable.Add(85, "29");
            _aperturePropTable.Add(88, "32");
            _aperturePropTable.Add(91, "36");
            _aperturePropTable.Add(92, "38");
            _aperturePropTable.Add(93, "40");
            _aperturePropTable.Add(96, "45");
            _aperturePropTable.Add(99, "51");
            _aperturePropTable.Add(100, "54");
            _aperturePropTable.Add(101, "57");
            _aperturePropTable.Add(104, "64");
            _aperturePropTable.Add(107, "72");
            _aperturePropTable.Add(108, "76");
            _aperturePropTable.Add(109, "80");
            _aperturePropTable.Add(112, "91");
            _aperturePropTable.Add(0xFFFFFFFF, "unknown");
        }
        /// <summary>
        /// Exposure-compensation codes. Because the list sorts by code, the combo shows 0, +1/3 …
        /// +3 (keys 0–24) followed by -3 … -1/3 (keys 232–253).
        /// </summary>
        private static void InitializeEvPropTable()
        {
            _evPropTable.Add(24, "+3");
            _evPropTable.Add(21, "+2 2/3");
            _evPropTable.Add(20, "+2 1/2");
            _evPropTable.Add(19, "+2 1/3");
            _evPropTable.Add(16, "+2");
            _evPropTable.Add(13, "+1 2/3");
            _evPropTable.Add(12, "+1 1/2");
            _evPropTable.Add(11, "+1 1/3");
            _evPropTable.Add(8, "+1");
            _evPropTable.Add(5, "+2/3");
            _evPropTable.Add(4, "+1/2");
            _evPropTable.Add(3, "+1/3");
            _evPropTable.Add(0, "0");
            _evPropTable.Add(253, "-1/3");
            _evPropTable.Add(252, "-1/2");
            _evPropTable.Add(251, "-2/3");
            _evPropTable.Add(248, "-1");
            _evPropTable.Add(245, "-1 1/3");
            _evPropTable.Add(244, "-1 1/2");
            _evPropTable.Add(243, "-1 2/3");
            _evPropTable.Add(240, "-2");
            _evPropTable.Add(237, "-2 1/3");
            _evPropTable.Add(236, "-2 1/2");
            _evPropTable.Add(235, "-2 2/3");
            _evPropTable.Add(232, "-3");
            _evPropTable.Add(0xFFFFFFFF, "unknown");
        }

        /// <summary>
        /// ISO codes. The literal "Auto" at key 0 is a real camera value and differs from the
        /// translated placeholder used for empty lists.
        /// </summary>
        private static void InitializeISOPropTable()
        {
            _isoPropTable.Add(0, "Auto");
            _isoPropTable.Add(64, "50");
            _isoPropTable.Add(72, "100");
            _isoPropTable.Add(75, "125");
            _isoPropTable.Add(77, "160");
            _isoPropTable.Add(80, "200");
            _isoPropTable.Add(83, "250");
            _isoPropTable.Add(85, "320");
            _isoPropTable.Add(88, "400");
            _isoPropTable.Add(91, "500");
            _isoPropTable.Add(93, "640");
            _isoPropTable.Add(96, "800");
            _isoPropTable.Add(99, "1000");
            _isoPropTable.Add(101, "1250");
            _isoPropTable.Add(104, "1600");
            _isoPropTable.Add(107, "2000");
            _isoPropTable.Add(109, "2500");
            _isoPropTable.Add(112, "3200");
            _isoPropTable.Add(115, "4000");
            _isoPropTable.Add(117, "5000");
            _isoPropTable.Add(120, "6400");
            _isoPropTable.Add(123, "8000");
            _isoPropTable.Add(125, "10000");
            _isoPropTable.Add(128, "12800");
            _isoPropTable.Add(136, "25600");
            _isoPropTable.Add(144, "51200");
            _isoPropTable.Add(152, "102400");
            _isoPropTable.Add(0xFFFFFFFF, "unknown");
        }

        /// <summary>
        /// Metering-mode codes; the camera's allowed list is intersected with these keys.
        /// </summary>
        private static void InitializeMeteringModePropTable()
        {
            _meteringModePropTable.Add(1, "Spot");
            _meteringModePropTable.Add(3, "Evaluative");
            _meteringModePropTable.Add(4, "Partial");
            _meteringModePropTable.Add(5, "Center-Weighted Average");
            _meteringModePropTable.Add(0xFFFFFFFF, "unknown");
        }

        /// <summary>
        /// White-balance codes mapped to text. Only codes listed here can appear in the combo.
        /// </summary>
        private static void InitializeWhiteBalancePropTable()
        {
            _whiteBalancePropTable.Add(0, "Auto");
            _whiteBalancePropTable.Add(1, "Daylight");
            _whiteBalancePropTable.Add(2, "Cloudy");
            _whiteBalancePropTable.Add(3, "Tungsten");
            _whiteBalancePropTable.Add(4, "Fluorescent");
            _whiteBalancePropTable.Add(5, "Flash");
            _whiteBalancePropTable.Add(6, "Manual");
            _whiteBalancePropTable.Add(8, "Shade");
            _whiteBalancePropTable.Add(9, "Color temperature");
            _whiteBalancePropTable.Add(10, "Custom White balance: PC-1");
            _whiteBalancePropTable.Add(11, "Custom White balance: PC-2");
            _whiteBalancePropTable.Add(12, "Custom White balance: PC-3");
            _whiteBalancePropTable.Add(15, "Manual 2");
            _whiteBalancePropTable.Add(16, "Manual 3");
            _whiteBalancePropTable.Add(18, "Manual 4");
            _whiteBalancePropTable.Add(19, "Manual 5");
            _whiteBalancePropTable.Add(20, "Custom White balance: PC-4");
            _whiteBalancePropTable.Add(21, "Custom White balance: PC-5");
        }

        /// <summary>
        /// Image-quality codes, matched as whole values against the camera's allowed list; no parts
        /// of the codes are examined. Unlike the Nikon path, RAW entries are kept.
        /// </summary>
        private static void InitializeImageQualityPropTable()
        {
            _imageQualityPropTable.Add(0x64FF0F,"RAW");
            _imageQualityPropTable.Add(0x640013,"RAW + Large Fine Jpeg");
            _imageQualityPropTable.Add(0x640113,"RAW + Middle Fine Jpeg");
            _imageQualityPropTable.Add(0x640213,"RAW + Small Fine Jpeg");
            _imageQualityPropTable.Add(0x640012,"RAW + Large Normal Jpeg");
            _imageQualityPropTable.Add(0x640112,"RAW + Middle Normal Jpeg");
            _imageQualityPropTable.Add(0x640212,"RAW + Small Normal Jpeg");
            _imageQualityPropTable.Add(0x640E13,"RAW + Small1 Fine Jpeg");
            _imageQualityPropTable.Add(0x640E12,"RAW + Small1 Normal Jpeg");
            _imageQualityPropTable.Add(0x640F13,"RAW + Small2 Jpeg");
            _imageQualityPropTable.Add(0x641013,"RAW + Small3 Jpeg");
            _imageQualityPropTable.Add(0x640010,"RAW + Large Jpeg");
            _imageQualityPropTable.Add(0x640510,"RAW + Middle1 Jpeg");
            _imageQualityPropTable.Add(0x640610,"RAW + Middle2 Jpeg");
            _imageQualityPropTable.Add(0x640210,"RAW + Small Jpeg");
            _imageQualityPropTable.Add(0x164FF0F,"Middle Raw(Small RAW1)");
            _imageQualityPropTable.Add(0x1640013,"Middle Raw(Small RAW1) + Large Fine Jpeg");
            _imageQualityPropTable.Add(0x1640113,"Middle Raw(Small RAW1) + Middle Fine Jpeg");
            _imageQualityPropTable.Add(0x1640213,"Middle Raw(Small RAW1) + Small Fine Jpeg");
            _imageQualityPropTable.Add(0x1640012,"Middle Raw(Small RAW1) + Large Normal Jpeg");
            _imageQualityPropTable.Add(0x1640112,"Middle Raw(Small RAW1) + Middle Normal Jpeg");
            _imageQualityPropTable.Add(0x1640212,"Middle Raw(Small RAW1) + Small Normal Jpeg");
            _imageQualityPropTable.Add(0x1640E13,"Middle RAW + Small1 Fine Jpeg");
            _imageQualityPropTable.Add(0x1640E12,"Middle RAW + Small1 Normal Jpeg");
            _imageQualityPropTable.Add(0x1640F13,"Middle RAW + Small2 Jpeg");
            _imageQualityPropTable.Add(0x1641013,"Middle RAW + Small3 Jpeg");
            _imageQualityPropTable.Add(0x1640010,"Middle Raw + Large Jpeg");
            _imageQualityPropTable.Add(0x1640510,"Middle Raw + Middle1 Jpeg");
            _imageQualityPropTable.Add(0x1640610,"Middle Raw + Middle2 Jpeg");
            _imageQualityPropTable.Add(0x1640210,"Middle Raw + Small Jpeg");
            _imageQualityPropTable.Add(0x264FF0F,"Small RAW(Small RAW2)");
            _imageQualityPropTable.Add(0x2640013,"Small RAW(Small RAW2) + Large Fine Jpeg");
            _imageQualityPropTable.Add(0x2640113,"Small RAW(Small RAW2) + Middle Fine Jpeg");
            _imageQualityPropTable.Add(0x2640213,"Small RAW(Small RAW2) + Small Fine Jpeg");
            _imageQualityPropTable.Add(0x2640012,"Small RAW(Small RAW2) + Large Normal Jpeg");
            _imageQualityPropTable.Add(0x2640112,"Small RAW(Small RAW2) + Middle Normal Jpeg");
            _imageQualityPropTable.Add(0x2640212,"Small RAW(Small RAW2) + Small Normal Jpeg");
            _imageQualityPropTable.Add(0x2640E13,"Small RAW + Small1 Fine Jpeg");
            _imageQualityPropTable.Add(0x2640E12,"Small RAW + Small1 Normal Jpeg");
            _imageQualityPropTable.Add(0x2640F13,"Small RAW + Small2 Jpeg");
            _imageQualityPropTable.Add(0x2641013,"Small RAW + Small3 Jpeg");
            _imageQualityPropTable.Add(0x2640010,"Small RAW + Large Jpeg");
            _imageQualityPropTable.Add(0x2640510,"Small RAW + Middle1 Jpeg");
            _imageQualityPropTable.Add(0x2640610,"Small RAW + Middle2 Jpeg");
            _imageQualityPropTable.Add(0x2640210,"Small RAW + Small Jpeg");
            _imageQualityPropTable.Add(0x13FF0F,"Large Fine Jpeg");
            _imageQualityPropTable.Add(0x12FF0F,"Large Normal Jpeg");
            _imageQualityPropTable.Add(0x113FF0F,"Middle Fine Jpeg");
            _imageQualityPropTable.Add(0x112FF0F,"Middle Normal Jpeg");
            _imageQualityPropTable.Add(0x213FF0F,"Small Fine Jpeg");
            _imageQualityPropTable.Add(0x212FF0F,"Small Normal Jpeg");
            _imageQualityPropTable.Add(0xE13FF0F,"Small1 Fine Jpeg");
            _imageQualityPropTable.Add(0xE12FF0F,"Small1 Normal Jpeg");
            _imageQualityPropTable.Add(0xF13FF0F,"Small2 Jpeg");
            _imageQualityPropTable.Add(0x1013FF0F,"Small3 Jpeg");
            _imageQualityPropTable.Add(0x10FF0F,"Large Jpeg");
            _imageQualityPropTable.Add(0x510FF0F,"Middle1 Jpeg");
            _imageQualityPropTable.Add(0x610FF0F,"Middle2 Jpeg");
            _imageQualityPropTable.Add(0x210FF0F,"Small Jpeg");
            _imageQualityPropTable.Add(0x240000,"RAW");
            _imageQualityPropTable.Add(0x240013,"RAW + Large Fine Jpeg");
            _imageQualityPropTable.Add(0x240113,"RAW + Middle Fine Jpeg");
            _imageQualityPropTable.Add(0x240213,"RAW + Small Fine Jpeg");
            _imageQualityPropTable.Add(0x240012,"RAW + Large Normal Jpeg");
            _imageQualityPropTable.Add(0x240112,"RAW + Middle Normal Jpeg");
            _imageQualityPropTable.Add(0x240212,"RAW + Small Normal Jpeg");
            _imageQualityPropTable.Add(0x130000,"Large Fine Jpeg");
            _imageQualityPropTable.Add(0x1130000,"Middle Fine Jpeg");
            _imageQualityPropTable.Add(0x2130000,"Small Fine Jpeg");
            _imageQualityPropTable.Add(0x120000,"Large Normal Jpeg");
            _imageQualityPropTable.Add(0x1120000,"Middle Normal Jpeg");
            _imageQualityPropTable.Add(0x2120000,"Small Normal Jpeg");
            _imageQualityPropTable.Add(0x2F000F,"RAW");
            _imageQualityPropTable.Add(0x2F001F,"RAW + Large Jpeg");
            _imageQualityPropTable.Add(0x2F051F,"1/RAW + Middle1 Jpeg");
            _imageQualityPropTable.Add(0x2F061F,"1/RAW + Middle2 Jpeg");
            _imageQualityPropTable.Add(0x2F021F,"RAW + Small Jpeg");
            _imageQualityPropTable.Add(0x1F000F,"Large Jpeg");
            _imageQualityPropTable.Add(0x51F000F,"Middle1 Jpeg");
            _imageQualityPropTable.Add(0x61F000F,"Middle2 Jpeg");
            _imageQualityPropTable.Add(0x21F000F,"Small Jpeg");
        }
    }
}
