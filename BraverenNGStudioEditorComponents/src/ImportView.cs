/*
 * Builds and runs the import screen inside an ImportControl. Initialize collects child views
 * through FindView and places them in the control's source, left, stop-motion tools and
 * device-item areas, subscribes to device-manager, task-manager and model events, and shows a
 * first preview. When the current device changes, a begin handler detaches item-change handlers
 * from the outgoing device, and an end handler refreshes the preview and attaches them to the
 * incoming one. Validation events for device change, item change and closing ask the user through
 * modal dialogs and write a boolean back to the model or device. SetCurrentImport chooses a device
 * for an import mode, trying the last-used device ID before fallbacks by type and group.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.Device;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion;
using Braveren.NGStudio.EditorComponents.Import.Device.Preview;
using Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.StopMotionSettings;
using Braveren.NGStudio.EditorComponents.Import.Source;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
using Braveren.NGStudio.EditorComponents.Import.Utils;

namespace Braveren.NGStudio.EditorComponents.Import
{
    /// <summary>
    /// Import View
    /// </summary>
    public class ImportView : View
    {
        /// <summary>
        /// Created in the constructor and set to null in Shutdown; the UI paths below check it for
        /// null because queued or late callbacks can run after Shutdown.
        /// </summary>
        private ImportControl _userControl;
        /// <summary>
        /// Set in Initialize from Model; most handlers use it without a null check, so they rely on
        /// Initialize having run with an ImportModel.
        /// </summary>
        private ImportModel _importModel;
        /// <summary>
        /// Resolved at the end of Initialize; ShowMessageBox reports every dialog through it.
        /// </summary>
        private IErrorHandler _errorHandler;
        /// <summary>
        /// True only while OnImportClosing validates a close, or after a close was accepted;
        /// OnIsDeviceChangingValidInvoke reads it to show the stop-motion save dialog instead of
        /// the discard-frames prompt.
        /// </summary>
        private bool _isClosing = false;

        public bool JohanssonUIMode { get; set; }

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public ImportView()
        {
            // The control exists before Initialize, so UIElement can be handed out before the view
            // is initialized.
            _userControl = new ImportControl();
        }
        #endregion Construction

        #region View Members
        /** From IView*/
        private string _viewName = "ImportView";

        /// <summary>
        /// The name of the view (constant used to look up view in localized strings file)
        /// </summary>
        public override string ViewName { get { return _viewName; } }


        /** From IView*/
        /// <summary>
        /// Root UI Element for the View
        /// </summary>
        public override FrameworkElement UIElement
        {
            // Returns null once Shutdown has run.
            get {
                return _userControl;
            }
        }

        /** From IView*/
        public override void Initialize(Braveren.AppFramework.WPF.MVCInfo info)
        {
            // Base initialization runs before anything below reads Model or calls FindView.
            base.Initialize(info);

            // The as-cast gives null for a model of another type, and the unchecked uses of
            // _importModel below would then throw NullReferenceException.
            _importModel = Model as ImportModel;

            // Do First so Preview gets rendered correctly
            var sourceView = FindView(SourceView.ViewId, false); //no need to search all models
            // The source, target-drive and tag views are used without a null check, so Initialize
            // throws if one of them is absent; the pinnacle, import-mode, stop-motion tools and
            // device-items views are optional.
            _userControl.AddSourceControl(sourceView.UIElement);

            // This lookup passes true, unlike the others, so it is not confined to the nearest
            // model.
            var pinnacleSourceView = FindView("PinnacleSourceView", true);
            if (pinnacleSourceView != null)
            {
                _userControl.AddLeftControl(pinnacleSourceView.UIElement);
            }

            IView importModeView = FindView("ImportModeView", false);
            if (importModeView != null)
                _userControl.AddLeftControl(importModeView.UIElement);

            IView targetDriveView = FindView("TargetDriveView", false);
            _userControl.AddLeftControl(targetDriveView.UIElement);

            IView tagView = FindView("ProjectBinsTagView", false);
            _userControl.AddLeftControl(tagView.UIElement);

            // The stop-motion tools view is built from the StopMotionSettingsModel found under the
            // import model, with a Pro expert-level hint. When a view comes back it is initialized
            // with a default MVCInfo and registered as a nested view of this one before its
            // element is placed in the control.
            var modelViewManager = ModelViewManager.GetView(_importModel.FindModel(typeof(StopMotionSettingsModel), false), new MvViewHint(MvExpertLevel.Pro, "StopMotionToolsView"));
            if (modelViewManager != null)
            {
                modelViewManager.Initialize(default(MVCInfo));
                this.AddNestedView(modelViewManager);
                _userControl.SetStopMotionToolsView(modelViewManager.UIElement);
            }

            var deviceItemsSourceView = FindView("DeviceItemsSourceView", false);
            if (deviceItemsSourceView != null)
            {
                _userControl.SetDeviceItemsSourceView(deviceItemsSourceView.UIElement);
            }

            // Bindings inside the control resolve against the import model.
            _userControl.DataContext = Model;

            // events
            _userControl.Loaded += OnUserControlLoaded;

            // These handlers are attached before _importModel.Init(_userControl), so any of these
            // events raised during Init already reach them; StateChanged and ShuttingDown are
            // attached after Init.
            _importModel.DeviceManager.CurrentDeviceBeginChange += OnCurrentDeviceBeginChange;
            _importModel.DeviceManager.CurrentDeviceEndChange += OnCurrentDeviceEndChange;
            _importModel.TaskManager.CaptureFailed += OnCaptureFailed;
            _importModel.IsDeviceChangingValidInvoke += OnIsDeviceChangingValidInvoke;

            _importModel.DeviceManager.DeviceChanged += OnDeviceChanged;
            _importModel.PropertyChanged += OnImportModelPropertyChanged;

            // ImportClosing is detached by OnImportClosing once a close is accepted, not by
            // OnImportModelShuttingDown.
            _importModel.ImportClosing += OnImportClosing;

            _importModel.Init(_userControl);

            _importModel.TaskManager.StateChanged += OnTaskManagerStateChanged;
            _importModel.ShuttingDown += OnImportModelShuttingDown;

            // A missing error handler aborts initialization, since every dialog in this view
            // depends on it.
            _errorHandler = PublicInterface.Get<IErrorHandler>();
            if (_errorHandler == null)
                throw new InvalidOperationException("IErrorHandler implementation is not found");

            // Passing true lets GetDefaultPreview show the select-source message rather than
            // last-device-disconnected when no device is current yet.
            ChangePreview(true);

            // Clears any closing state left from an earlier session of this view.
            _isClosing = false;
        }

        /** From IView*/
        public override void Shutdown()
        {
            // Shutdown only detaches the Loaded handler and drops the control; the model
            // subscriptions are removed in OnImportModelShuttingDown.
            if (_userControl != null)
            {
                _userControl.Loaded -= OnUserControlLoaded;
            }
            _userControl = null;

            base.Shutdown();
        }


        /// <summary>
        /// Acts only when the sender is an ImportModel with a task manager, but removes the
        /// handlers from _importModel; ImportClosing and ShuttingDown themselves stay attached
        /// here.
        /// </summary>
        private void OnImportModelShuttingDown(object sender, ModelShuttingDownEventArgs e)
        {
            var model = sender as ImportModel;
            if (model != null && model.TaskManager != null)
            {
                _importModel.DeviceManager.CurrentDeviceBeginChange -= OnCurrentDeviceBeginChange;
                _importModel.DeviceManager.CurrentDeviceEndChange -= OnCurrentDeviceEndChange;
                _importModel.TaskManager.CaptureFailed -= OnCaptureFailed;
                _importModel.IsDeviceChangingValidInvoke -= OnIsDeviceChangingValidInvoke;

                _importModel.DeviceManager.DeviceChanged -= OnDeviceChanged;
                _importModel.PropertyChanged -= OnImportModelPropertyChanged;

                _importModel.TaskManager.StateChanged -= OnTaskManagerStateChanged;
            }
        }

        /// <summary>
        /// In Snapshot mode the left panel is disabled while the task manager runs and re-enabled
        /// when it stops. The update is queued with BeginInvoke on the control's dispatcher, and
        /// the inner null check covers a Shutdown that runs before the queued delegate.
        /// </summary>
        private void OnTaskManagerStateChanged(object sender, EventArgs e)
        {
            if (_importModel != null
                && _importModel.TaskManager != null
                && _importModel.TaskManager.Mode == TaskMode.Snapshot
                && _userControl != null)
            {
                _userControl.Dispatcher.BeginInvoke(
                    new ThreadStart(() =>
                    {
                        if (_userControl != null && _userControl.LeftPanel != null)
                        {
                            _userControl.LeftPanel.IsEnabled = !_importModel.TaskManager.IsRunning;
                        }
                    }), null);
            }
        }

        private void OnImportModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Load progress from an async-loading device model is routed to
            // AsyncLoadChangePreview, which either shows the message or swaps in the device's real
            // view.
            if (e.PropertyName.Equals("LoadMessage") || e.PropertyName.Equals("LoadState"))
            {
                AsyncLoadChangePreview();
            }
            else if (e.PropertyName == "IsActive" && (Model as ImportModel).IsActive && (Model as ImportModel).ActiveMode != ImportMode.None)
            {
                this.SetCurrentImport((Model as ImportModel).ActiveMode);
            }
        }

        /// <summary>
        /// Acts only when the current device model implements IAsyncLoad and a PreviewView exists.
        /// Working puts the generic preview, showing LoadMessage, into the control; Finished calls
        /// ChangePreview(false) to switch to the device-type view; any other state leaves the
        /// preview as it is.
        /// </summary>
        private void AsyncLoadChangePreview()
        {
            IAsyncLoad item = _importModel.CurrentDeviceModel as IAsyncLoad;
            if (item != null)
            {
                PreviewView preview = FindView("PreviewView", false) as PreviewView;
                if (preview != null)
                {
                    switch (item.LoadState)
                    {
                        case AsyncLoadState.Working:
                            preview.SetMessage(item.LoadMessage);
                            _userControl.SetPreview(preview.UIElement);
                            break;

                        case AsyncLoadState.Finished:
                            ChangePreview(false);
                            break;
                    }
                }
            }
        }

    

        /// <summary>
        /// Chooses and sets the current device for an import mode. Analog capture and digital
        /// camera have their own fallback chains; other modes use the last device saved for the
        /// mode, then the first device of the mode's explicit type. If nothing is found the current
        /// device is left unchanged.
        /// </summary>
        public void SetCurrentImport(ImportMode importMode)
        {
            // With no device list the current device stays as it is.
            IEnumerable<MediaDevice> devices = _importModel.DeviceManager.Devices;
            if (devices == null)
            {
                return;
            }

            MediaDevice device = null;
            switch (importMode)
            {
                case ImportMode.AnalogCapture:
                    device = GetAnalogCaptureModeDevice(devices);
                    break;

                case ImportMode.DigitalCamera:
                    device = GetDigitalCameraModeDevice(devices);
                    break;

                case ImportMode.Generic:
                    {
                        // For Generic the search order is: saved ID for the last device type,
                        // first device of that type, first device in that type's group, first
                        // device in DeviceGroup, and for Unknown only, the first virtual device.
                        // Example: last type Webcam whose saved ID is no longer listed yields the
                        // first Webcam in the list.
                        var deviceType = ImportControlPanelAdapter.Instance.LastDeviceType;

                        // The MultiCam Capture source is never restored as the capture device; the search falls
                        // back to the Unknown type instead.
                        if (deviceType == DeviceType.MCLiveCapture) //We aren't selecting the MultiCam Capture source
                        {
                            deviceType = DeviceType.Unknown;
                        }

                        device = GetLastDevice(deviceType, devices);
                        
                        if (device == null)
                            device = GetFirstDevice(deviceType, devices);

                        if (device == null)
                            device = GetFirstDevice(_importModel.GetDeviceGroup(deviceType));

                        if (device == null)
                            device = GetFirstDevice(DeviceGroup.DeviceGroup);

                        //If we found nothing for the unknown device type we need a virtual device
                        if (device == null && deviceType == DeviceType.Unknown)
                            device = GetFirstDevice(DeviceGroup.VirtualDeviceGroup);
                    }
                    break;

                default:
                    // GetLastDevice matches on the mode through GetImportMode, so a saved ID
                    // counts only if its device type still maps to this mode.
                    device = GetLastDevice(importMode, devices);
                    if (device == null)
                        device = GetFirstDevice(importMode, devices);
                    break;
            }

            if (device != null)
            {
                _importModel.DeviceManager.CurrentDevice = device;

                // The stop-motion project path survives only when the mode is StopMotion and the
                // chosen device is a StopMotionDevice; any other pairing clears it.
                if (importMode != ImportMode.StopMotion || !(device is StopMotionDevice))
                {
                    _importModel.StopMotionProjectFilePath = string.Empty;
                }
            }
        }

        /// <summary>
        /// When the change leaves no current device, the preview text tells the user to pick a
        /// source if the group of the last device type still has a device, and otherwise reports
        /// that there are no devices. A change to a non-null device does nothing here.
        /// </summary>
        void OnDeviceChanged(object sender, DeviceChangeEventArgs e)   
        {
            if (_importModel.DeviceManager.CurrentDevice == null)
            {
                var preview = FindView("PreviewView", false) as PreviewView;
                if (preview == null)
                {
                    return;
                }

                string str = "";
                if (GetFirstDevice(_importModel.GetDeviceGroup(ImportControlPanelAdapter.Instance.LastDeviceType)) != null)
                {
                    str = LocalizationHelper.GetString("Import.DeviceMessages.SelectSource");
                }
                else
                {
                    str = LocalizationHelper.GetString("Import.DeviceMessages.NoDevices1");
                }

                preview.SetMessage(str);
            }
        }

        /// <summary>
        /// Handler for the OnLoad event of the _UserControl object
        /// </summary>
        private void OnUserControlLoaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Capture failures are reported with an OK-only dialog; the return value is ignored.
        /// </summary>
        private void OnCaptureFailed(object sender, EventArgs ea)
        {
            string errorMessage = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.CaptureFailed");
            string caption = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.CaptureFailedCaption");

            ShowMessageBox(caption, errorMessage, false);
        }

        /// <summary>
        /// Maps the dialog result to a nullable bool. In choosing mode the dialog offers OK/Cancel
        /// and the result is true only for Ok, so Cancel or any other response gives false;
        /// otherwise it is OK-only and null is returned. Callers that read .Value must use choosing
        /// mode.
        /// </summary>
        private bool? ShowMessageBox(string title, string text, bool isChoosingMode, ErrorModalResponse defaultResponce = ErrorModalResponse.None)
        {
            Window window = Window.GetWindow(_userControl);
            ErrorModalOptions erorOptions = isChoosingMode ? ErrorModalOptions.OkCancel : ErrorModalOptions.Ok;
            ErrorModalResponse responce = _errorHandler.ReportModalError(window, "Importer", text, title, erorOptions, defaultResponce);

            return isChoosingMode ? (bool?)(responce == ErrorModalResponse.Ok) : default(bool?);
        }

        /// <summary>
        /// Answers whether the current device may be changed. Default is true. A StopMotionModel
        /// with no temporary file passes at once. A grab-frame model asks the user: a
        /// StopMotionModel during closing gets the save dialog, everything else the discard-frames
        /// OK/Cancel prompt defaulting to Cancel. A video device model gets the stop-capture
        /// prompt.
        /// </summary>
        private void OnIsDeviceChangingValidInvoke(object sender, EventArgs e)
        {
            var args = e as ValidationCallbackEventArgs;
            // Events of any other argument type are ignored and no result is written.
            if (args == null)
                return;

            bool? validationResult = true;
            IDeviceModel device = _importModel.CurrentDeviceModel;

            if (device is StopMotionModel)
            {
                var sm = device as StopMotionModel;
                if (sm != null && !sm.ContainTemporaryFile())
                {
                    args.ValidationResult = validationResult.Value;
                    return;
                }
            }

            if (device is GrabFrameBaseModel)
            {
                if (device is StopMotionModel && _isClosing)
                {
                    validationResult = ShowSaveDialog(device);
                }
                else
                {
                    string errorMessage = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.StopMotion.FramesDelete");
                    string caption = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.StopMotion.FramesDeleteCaption");
                    validationResult = ShowMessageBox(caption, errorMessage, true, ErrorModalResponse.Cancel);
                }
            }
            // This check is separate from the grab-frame branch, so for a model matching both, the
            // stop-capture answer replaces the earlier one.
            if (device is VideoDeviceModel)
            {
                validationResult = ShowVideoCapturingStopDialog();
            }

            // Every path above leaves true or false here, never null, because the prompts run in
            // choosing mode and ShowSaveDialog returns bool.
            args.ValidationResult = validationResult.Value;
        }

        #region Utility
        /// <summary>
        /// Order: saved analog-capture device, then the first SDigital device, then the first
        /// Webcam; null if none of these exist.
        /// </summary>
        private MediaDevice GetAnalogCaptureModeDevice(IEnumerable<MediaDevice> devices)
        {
            MediaDevice device = null;

            // Pick up Last Capture Card, Pinnacle Card or Pinnacle Web Cam
            device = GetLastDevice(ImportMode.AnalogCapture, devices);
            if (device != null)
            {
                return device;
            }

            device = GetFirstDevice(DeviceType.SDigital, devices);
            if (device != null)
            {
                return device;
            }

            device = GetFirstDevice(DeviceType.Webcam, devices);

            return device;
        }
        /// <summary>
        /// Order: saved digital-camera device, then the first Hdd device, then the first Wia
        /// device; null otherwise.
        /// </summary>
        private MediaDevice GetDigitalCameraModeDevice(IEnumerable<MediaDevice> devices)
        {
            MediaDevice device = null;

            // Pick up Last Digital Camera, Hard Drive or Image File device
            device = GetLastDevice(ImportMode.DigitalCamera, devices);
            if (device != null)
            {
                return device;
            }

            device = GetFirstDevice(DeviceType.Hdd, devices);
            if (device != null)
            {
                return device;
            }

            device = GetFirstDevice(DeviceType.Wia, devices);
            if (device != null)
            {
                return device;
            }

            return null;
        }
        /// <summary>
        /// Looks up the ID saved for the mode and returns the first listed device whose type maps
        /// to that mode and whose Identifier equals it.
        /// </summary>
        private MediaDevice GetLastDevice(ImportMode importMode, IEnumerable<MediaDevice> devices)
        {
            string id = ImportControlPanelAdapter.Instance.GetLastDeviceID(importMode);
            return (from device in devices where (_importModel.GetImportMode(device.Type) == importMode) && device.Identifier.Equals(id) select device).FirstOrDefault();
        }
        /// <summary>
        /// Same as the mode overload, but keyed and filtered by the exact device type.
        /// </summary>
        private MediaDevice GetLastDevice(DeviceType deviceType, IEnumerable<MediaDevice> devices)
        {
            string id = ImportControlPanelAdapter.Instance.GetLastDeviceID(deviceType);
            return (from device in devices where (device.Type == deviceType) && device.Identifier.Equals(id) select device).FirstOrDefault();
        }
        private MediaDevice GetFirstDevice(DeviceType deviceType, IEnumerable<MediaDevice> devices)
        {
            return (from device in devices where device.Type == deviceType select device).FirstOrDefault();
        }
        /// <summary>
        /// The mode is reduced to its explicit device type; FileSystem returns null, so volume
        /// devices are never chosen by this first-device fallback.
        /// </summary>
        private MediaDevice GetFirstDevice(ImportMode importMode, IEnumerable<MediaDevice> devices)
        {
            var deviceType = _importModel.GetExplicitDeviceType(importMode);
            if (deviceType == DeviceType.FileSystem)
            {
                return null;
            }
            return GetFirstDevice(deviceType, devices);
        }
        /// <summary>
        /// Searches the device manager's full list by group, not a list passed in by the caller.
        /// </summary>
        private MediaDevice GetFirstDevice(DeviceGroup deviceGroup)
        {
            return (from device in _importModel.DeviceManager.Devices where device.Group == deviceGroup select device).FirstOrDefault();
        }

        #endregion Utility

        /// <summary>
        /// Detaches item handlers from the outgoing device so its item events stop reaching this
        /// view; OnCurrentDeviceEndChange attaches them to the new device, so each current device
        /// holds at most one pair.
        /// </summary>
        private void OnCurrentDeviceBeginChange(object sender, EventArgs e)
        {
            if (_importModel.DeviceManager.CurrentDevice != null)
            {
                _importModel.DeviceManager.CurrentDevice.SelectedItemChanging -= OnSelectedItemChanging;
                _importModel.DeviceManager.CurrentDevice.SelectedItemChanged -= OnSelectedItemChanged;
            }            
        }

        /// <summary>
        /// The preview is refreshed before the item handlers are attached to the new device.
        /// </summary>
        private void OnCurrentDeviceEndChange(object sender, EventArgs e)
        {
            AsyncLoadChangePreview();

            // Change bindings
            ChangeBindings();

            if (_importModel.DeviceManager.CurrentDevice != null)
            {
                _importModel.DeviceManager.CurrentDevice.SelectedItemChanging += OnSelectedItemChanging;
                _importModel.DeviceManager.CurrentDevice.SelectedItemChanged += OnSelectedItemChanged;
            }
        }

        /// <summary>
        /// Decides whether the current device's selected item may change and writes the answer to
        /// IsSelectionChangingValid. A null sender is handled as the selected item having gone
        /// away: running auto capture is toggled through AutoCapture, buttons are refreshed, and
        /// the user is told the last device disconnected. A grab-frame model reporting an invalid
        /// change then either prompts to discard frames or, with a null sender, refuses outright; a
        /// video model gets the stop-capture prompt.
        /// </summary>
        private void OnSelectedItemChanging(object sender, EventArgs e)
        {
            bool? validationResult = true;
            IDeviceModel device = _importModel.CurrentDeviceModel;

            if (device is GrabFrameBaseModel)
            {
                var model = device as GrabFrameBaseModel;
                if (sender == null)
                {
                    if (model.IsAutoCapture && model.CaptureState == AutoCaptureState.Running)
                    {
                        model.AutoCapture();
                    }

                    // Stop-motion models skip this button refresh; other grab-frame models refresh
                    // with true here and with false when a sender is present.
                    if (!(device is StopMotionModel))
                        _importModel.RefreshButtonVis(true);

                    string messageString = LocalizationHelper.GetString("Import.DeviceMessages.SelectSource");
                    string captionString = LocalizationHelper.GetString("Import.DeviceMessages.LastDeviceDisconnected");
                    ShowMessageBox(captionString, messageString, false);
                }
                else
                {
                    _importModel.RefreshButtonVis(false);
                }
            }
            if (device is GrabFrameBaseModel && !device.IsDeviceChangingValid())
            {
                if (sender != null)
                {
                    // With exactly one item there is nothing else to switch to, so no prompt is
                    // shown and the result stays true.
                    if (_importModel.DeviceManager.CurrentDevice.Items.Count != 1)
                    {
                        string errorMessage = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.StopMotion.FramesDelete");
                        string captionString = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.StopMotion.FramesDeleteCaption");
                        validationResult = ShowMessageBox(captionString, errorMessage, true, ErrorModalResponse.Cancel);

                        // Confirming the discard toggles auto capture off when it is running.
                        var grabModel = device as GrabFrameBaseModel;
                        if (validationResult == true && grabModel.IsAutoCapture && grabModel.CaptureState == AutoCaptureState.Running)
                        {
                            grabModel.AutoCapture();
                        }
                    }
                }
                else
                {
                    validationResult = false;
                }
            }
            if (device is VideoDeviceModel && !device.IsDeviceChangingValid())
            {
                validationResult = ShowVideoCapturingStopDialog();
            }

            _importModel.DeviceManager.CurrentDevice.IsSelectionChangingValid = validationResult.Value;
        }

        /// <summary>
        /// Shows the modal stop-motion save dialog, owned by the application's main window and
        /// seeded with the adapter's project name. Saving happens only when the dialog was not
        /// canceled and DoSave is set; a cancel returns false, which blocks the device change or
        /// close. Models other than StopMotionModel return true without a dialog.
        /// </summary>
        private bool ShowSaveDialog(IDeviceModel currentDeviceModel)
        {
            bool result = true;
            if (currentDeviceModel != null && currentDeviceModel is StopMotionModel)
            {
                StopMotionModel model = (currentDeviceModel as StopMotionModel);

                Cyrofen.NGStudio.JohanssonTools.StopMotionSaveDialog dlg = new Cyrofen.NGStudio.JohanssonTools.StopMotionSaveDialog(ImportControlPanelAdapter.Instance.StopMotionProjectName);
                dlg.Owner = System.Windows.Application.Current.MainWindow;

                dlg.ShowDialog();

                if (model != null && !dlg.WasCanceled && dlg.DoSave)
                {
                    model.OnSaveClick();
                }
                if (dlg.WasCanceled)
                    result = false;

            }
            return result;
        }

        private void OnSelectedItemChanged(object sender, EventArgs e)
        {
            AsyncLoadChangePreview();
        }

        private IView GetDeviceView(MediaDevice device)
        {
            return null;
        }

        /// <summary>
        /// Picks the preview view for the current device type, or the default message preview when
        /// there is none. A grab-frame or stop-motion model that already holds frames returns early
        /// and leaves the preview and bottom strip untouched. Otherwise the preview is cleared, the
        /// drawing canvas is turned on only for StopMotion, the stop-motion view is updated, the
        /// chosen view is shown and the bottom frames strip is rebuilt. Types with no case leave
        /// the preview empty.
        /// </summary>
        private void ChangePreview(bool isInitialization)
        {
            IView view = null;

            if (_importModel.DeviceManager.CurrentDevice == null)
            {
                view = GetDefaultPreview(isInitialization);
            }
            else
            {
                switch (_importModel.DeviceManager.CurrentDevice.Type)
                {
                    case DeviceType.DVDBD:
                        view = FindView("DVDBDView", false);
                        break;
                    case DeviceType.FileSystem:
                        view = FindView("VolumeView", false);
                        break;
                    case DeviceType.Cloud:
                        view = FindView("CloudView", false);
                        break;
                    case DeviceType.Wia:
                        view = FindView(Device.Wia.WiaView.ViewId, false);
                        break;
                    case DeviceType.Wpd:
                        view = FindView(Device.Wpd.WpdView.ViewId, false);
                        break;
                    case DeviceType.Controllable:
                    case DeviceType.SDigital:
                    case DeviceType.Webcam:
                        view = FindView(VideoDeviceView.ViewId, false);
                        break;
                    case DeviceType.ScanForMedia:
                        view = FindView("ScanForMediaView", false);
                        break;
                    case DeviceType.StopMotion:
                    case DeviceType.GrabFrame:
                        // The current device model is cast to GrabFrameBaseModel and read without
                        // a null check.
                        if ((_importModel.CurrentDeviceModel as GrabFrameBaseModel).Frames.Count > 0)
                        {
                            return;
                        }
                        var device = _importModel.DeviceManager.CurrentDevice;
                        // Only GrabFrame with no items falls back to the message preview;
                        // StopMotion gets its own view even with no items, and GrabFrame with
                        // items gets the snapshot view.
                        if ((device.Items.Count == 0) && (device.Type == DeviceType.GrabFrame))
                        {
                            view = FindView("PreviewView", false);
                            PreviewView pview = view as PreviewView;
                            if (pview != null)
                            {
                                pview.SetMessage(LocalizationHelper.GetString("Import.DeviceMessages.NoDevices1"));
                            }
                        }
                        else if (device.Type == DeviceType.StopMotion)
                        {
                            view = FindView("StopMotionView", false);
                        }
                        else
                        {
                            view = FindView("SnapshotView", false);
                        }
                        break;
                    case DeviceType.Hdd:
                        view = FindView("HDDDeviceView", false);
                        break;
                    case DeviceType.MCLiveCapture:
                        view = FindView("MCLiveCaptureView", false);
                        break;
                    default:
                        break;
                }
            }

            // The view lookup above can run after Shutdown, so the control is checked only here,
            // before it is touched.
            if (_userControl == null)
                return;

            _userControl.ClearPreview();
            if (_importModel.DeviceManager.CurrentDevice != null && _importModel.DeviceManager.CurrentDevice.Type == DeviceType.StopMotion)
            {
                _userControl.SetDrawingCanvas(true);
            }
            else
            {
                _userControl.SetDrawingCanvas(false);
            }

            _userControl.UpdateStopMotionView();
            if (view != null)
                _userControl.SetPreview(view.UIElement);

            SetupButtomControl(view);
        }

        /// <summary>
        /// Returns the PreviewView with its message set, or null if that view is absent. The text
        /// defaults to no-devices. If the group of the last device type still has a device, a later
        /// call reports the last device as disconnected, and the first call shows select-source
        /// when DeviceGroup has a device; otherwise the first call keeps no-devices.
        /// </summary>
        private IView GetDefaultPreview(bool isInitialization)
        {
            PreviewView preview = FindView("PreviewView", false) as PreviewView;
            if (preview == null)
            {
                return null;
            }

            string str = LocalizationHelper.GetString("Import.DeviceMessages.NoDevices1");
            if (GetFirstDevice(_importModel.GetDeviceGroup(ImportControlPanelAdapter.Instance.LastDeviceType)) != null)
            {
                if (!isInitialization)
                {
                    str = LocalizationHelper.GetString("Import.DeviceMessages.LastDeviceDisconnected");
                }
                else if ((isInitialization && GetFirstDevice(DeviceGroup.DeviceGroup) != null))
                {
                    str = LocalizationHelper.GetString("Import.DeviceMessages.SelectSource");
                }
            }

            preview.SetMessage(str);
            return preview;
        }

        // Change bindings
        private void ChangeBindings()
        {
            if (_importModel.DeviceManager.CurrentDevice == null)
            {
                return;
            }

            var nameSettingsView = FindView("NameSettingsView", false) as Braveren.NGStudio.EditorComponents.Import.GlobalSettings.NameSettings.NameSettingsView;
            switch (_importModel.DeviceManager.CurrentDevice.Type)
            {
                case DeviceType.Controllable:
                case DeviceType.SDigital:
                case DeviceType.Webcam:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The old bottom control is always removed first, so a view without a frames strip leaves
        /// the bottom empty. Grab-frame views and video device views supply their FramesControl.
        /// </summary>
        private void SetupButtomControl(IView view)
        {
            _userControl.RemoveBottomControl();

            UIElement framesControl = null;
            var recordView = view as GrabFrameBaseView;
            if (recordView != null)
            {
                framesControl = recordView.FramesControl;
            }
            else if (view is VideoDeviceView)
            {
                framesControl = (view as VideoDeviceView).FramesControl;
            }
            
            if (framesControl != null)
            {
                _userControl.AddBottomControl(framesControl);
            }
        }

        /// <summary>
        /// _isClosing is raised before the validity check, so any device-change validation raised
        /// during it sees the closing state. It stays true only if the close is accepted; a refusal
        /// resets it and cancels the close. On acceptance the handler detaches itself, so later
        /// close requests are not validated again by this view.
        /// </summary>
        private void OnImportClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _isClosing = true;
            e.Cancel = !_importModel.IsDeviceChangingValid();
            _isClosing = !e.Cancel;

            if (!e.Cancel)
                _importModel.ImportClosing -= OnImportClosing;
        }


        /// <summary>
        /// Asks with OK/Cancel, defaulting to Cancel; on Ok the model's task manager is stopped
        /// before true is returned, and Cancel returns false with capture left running.
        /// </summary>
        private bool? ShowVideoCapturingStopDialog()
        {
            string messageString = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.Video.StopCapturePromt");
            string captionString = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.Video.StopCapturePromtCaption");
            bool? result = ShowMessageBox(captionString, messageString, true, ErrorModalResponse.Cancel);
            if (result == true)
            {
                (Model as ImportModel).TaskManager.Stop();
            }
            return result;

        }

        #endregion
    }
}
