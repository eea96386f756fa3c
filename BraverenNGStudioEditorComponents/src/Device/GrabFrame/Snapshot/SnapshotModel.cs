/*
 * Supplies the snapshot behavior of the grab-frame model. It fixes the task mode and decides when
 * capture commands may run. It numbers frames from one and fills in a localized default file-name
 * prefix when the control panel has none. Construction reads that prefix and subscribes to the
 * low-disk-space observer. Activate keeps the activated device as a GrabFrameDevice for the Device
 * property. When the overridden OnLiveModeChanging hook runs, the model raises LiveModeChanged,
 * which SnapshotView handles to swap its preview surfaces.
 */
using System;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
using UEIPCS;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.Snapshot
{   
    class SnapshotModel : GrabFrameBaseModel, ISnapshotModel
    {
        #region public
        /// <summary>
        /// Raised from OnLiveModeChanging with empty arguments. SnapshotView subscribes in
        /// Initialize and then reads LiveMode to choose between live video and the captured image.
        /// </summary>
        public event EventHandler LiveModeChanged;
        #endregion

        #region private ctro
        public SnapshotModel()
        {
            // The prefix is resolved once, at construction, in the current UI language.
            // SetDefaultImportFilesPrefix later copies it into the control panel.
            _defaultItemsNamePrefix = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.NameSettings.SnapshotDefault");

            // Hooks the photo variant of the low-disk notification. Both the observer and the
            // OnLowDiskSpaceStateChanged handler are inherited from the base model.
            _lowDiskSpaceObserver.PhotoLowDiskSpaceChanged += OnLowDiskSpaceStateChanged;
        }
        #endregion

        #region IAnimationModel
        public override string Description
        {
            get { return "Snapshot model"; }
        }

        /// <summary>
        /// Capture requires an active model. A controllable device that is not in camera mode must
        /// be playing or paused on a frame. Any other device, or a camera-mode one, is always
        /// allowed.
        /// </summary>
        protected override bool CanExecuteCommon(object param)
        {
            bool flag = false;
            if (IsActive)
            {
                // For any device that is not a ControllableDevice, the as cast yields null, which
                // routes it to the branch that always allows capture.
                var controllableDevice = VideoControler.Device as ControllableDevice;
                if (controllableDevice != null && !controllableDevice.IsCameraMode)
                {
                    var mode = controllableDevice.Mode;
                    flag = (mode == CyriRel.DeviceMode.Play || mode == CyriRel.DeviceMode.Pause);
                }
                else
                {
                    flag = true;
                }
            }
            return flag;
        }

        public override TaskMode TaskMode
        {
            get { return TaskMode.Snapshot; }
        }        

        public override void Activate(MediaDevice device)
        {
            base.Activate(device);

            // Stored after base.Activate. If the device is not a GrabFrameDevice, _device becomes
            // null, and so does the public Device property.
            _device = device as GrabFrameDevice;
        }
        #endregion

        #region IDeviceRequestor
        public override void Report(DeviceReportInformation deviceInfo)
        {
            UEIPAdapter.Trace("Snapshot", "Import - " + deviceInfo._Name);
        }
        #endregion

        protected override void SetDefaultImportFilesPrefix()
        {
            var importFileName = ImportControlPanelAdapter.Instance.SnapshotFileName;

            // Only a null or empty name is replaced, so a file name already set in the control
            // panel is kept.
            if (importFileName == null || importFileName.Equals(String.Empty))
            {
                ImportControlPanelAdapter.Instance.SnapshotFileName = _defaultItemsNamePrefix;
            }
        }

        public override string GetFrameTimeCode(int frameIndex, bool isEmptyFrame=false)
        {
            // Snapshots show a one-based frame number instead of a time code: index 0 yields "1"
            // and index 9 yields "10". isEmptyFrame has no effect.
            return (frameIndex + 1).ToString();
        }

        public GrabFrameDevice Device
        {
            get { return _device; }
        }

        protected override void OnLiveModeChanging()
        {
            // The null check skips raising the event when no view has subscribed.
            if (LiveModeChanged != null)
            {
                LiveModeChanged(this, EventArgs.Empty);
            }
        }
    }
}
