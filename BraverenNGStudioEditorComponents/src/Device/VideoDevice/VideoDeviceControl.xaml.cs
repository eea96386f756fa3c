/*
 * Shows a video device's preview and capture status, with child controls bound to a
 * VideoDeviceModel taken from the DataContext. The preview control comes from
 * VideoControl.Instance and sits in a presenter between StartPreview and StopPreview.
 * ChangeTransportControl and UpdateDurationControlVisibility show or hide the transport, shuttle
 * and duration controls by device type, and the timecode methods read their values from the model.
 * Model property changes are watched only while the control is loaded. PrepareShutdown detaches
 * the command and data contexts and clears the field references.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Device.BaseControls;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.Controls;
using Braveren.NGStudio.EditorComponents.Import.Controls.VideoControls;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
using CyriRel;
using VideoControl = Braveren.NGStudio.EditorComponents.Import.Controls.VideoControls.VideoControl;

namespace Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice
{
    /// <summary>
    /// Interaction logic for VideoDeviceControl.xaml
    /// </summary>
    public partial class VideoDeviceControl : UserControl
    {
        public bool JohanssonUIMode { get; set; }
        /// <summary>
        /// Null when the DataContext is not a VideoDeviceModel; the timecode updates and the
        /// duration branch of ChangeTransportControl read it without checking, so they need such a
        /// context.
        /// </summary>
        VideoDeviceModel Model
        {
            get
            {
                return DataContext as VideoDeviceModel;
            }
        }
        internal VideoControl _videoControl = VideoControl.Instance;

        public VideoDeviceControl()
        {
            InitializeComponent();  
        }

        public void PrepareShutdown()
        {
            if (_transportControl != null)
            {
                _transportControl.PrepareShutdown();
                _transportControl.DataContext = null;
            }
            if (_shuttleControl != null)
            {
                _shuttleControl.DataContext = null;
            }

            if(_fullscreenBtn != null)
            {
                _fullscreenBtn.Command = null;
            }
            
            _deviceTimeControl = null;
            _videoControl = null;
            _fullscreenBtn = null;
            Peview_PART = null;
        }

        public void ChangeTransportControl(PinnacleDevice device)
        {
            ControllableDevice controllableDevice = device as ControllableDevice;
            // Transport, shuttle and device grid appear only for a ControllableDevice that is not
            // in camera mode; null, a plain PinnacleDevice or a camera-mode device takes the else
            // branch and hides them all.
            if (controllableDevice != null && !controllableDevice.IsCameraMode)
            {
                if(controllableDevice.IsDurationCaptureAccessible)
                {
                    // Both conditions must hold: the device must allow duration capture and the
                    // model must allow durations, otherwise the duration control stays collapsed.
                    _videoControl.DurationControlVisibility = Model.IsDurationAllowed ? Visibility.Visible : Visibility.Collapsed;
                    _videoControl._durationControl.UpdateTimecodes(controllableDevice);
                }
                else
                {
                    _videoControl.DurationControlVisibility = Visibility.Collapsed;
                }

                _transportControl.Visibility = Visibility.Visible;
                _shuttleControl.Visibility = Visibility.Visible;
                _deviceControlGrid.Visibility = Visibility.Visible;
            }
            else
            {
                _videoControl.DurationControlVisibility = Visibility.Collapsed;
                // Hidden keeps the transport control's layout space, while the other parts
                // collapse and give theirs up.
                _transportControl.Visibility = Visibility.Hidden;
                _shuttleControl.Visibility = Visibility.Collapsed;
                _deviceControlGrid.Visibility = Visibility.Collapsed;
            }
        }

        public void UpdateDurationControlVisibility(TaskMode mode, PinnacleDevice device)
        {
            // The work is queued on the dispatcher, so callers on any thread return at once; by
            // the time it runs, PrepareShutdown may have cleared _videoControl, which the check
            // below handles.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_videoControl == null)
                    return;

                // The simple duration control shows only in capture mode for a device that is not
                // controllable.
                if (device != null && !(device is ControllableDevice) && mode == TaskMode.Capture)
                {
                    _videoControl.SimpleDurationControlVisibility = Visibility.Visible;
                    _videoControl._simpleDurationControl.UpdateFramerate(device);
                }
                else
                {
                    _videoControl.SimpleDurationControlVisibility = Visibility.Collapsed;
                }

            }));
        }

        public void Update()
        {
            _videoControl.Update();
        }

        public void StartPreview()
        {
            _videoControlPresenter.Content = _videoControl; 
            _videoControl.IsAudioMeterVisible = true;
            
            // Content is set first so the control is hosted before Update runs; Update is queued
            // rather than called, so it runs after this method returns.
            Dispatcher.BeginInvoke(new Action(_videoControl.Update));
        }

        public void StopPreview()
        {
            // This only removes the control from the presenter; the instance in _videoControl
            // stays available for a later StartPreview.
            _videoControlPresenter.Content = null; 
        }

        public void UpdateCaptureTimeCode()
        {
            _capturedTimeControl.Content = Model.CapturedTimeCode.ToString();

            var frames = Model.DroppedFramesCount;
            _droppedFramesControl.Content = frames;
            // The label and the count share one visibility: 0 dropped frames hides both, and 3
            // shows both with the value 3.
            _droppedFramesLabel.Visibility = _droppedFramesControl.Visibility = frames > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public void UpdateDeviceTimeCode()
        {
            TimeCode currentTimecode = Model.DeviceTimeCode;
            // A null timecode leaves the last shown value in place.
            if (currentTimecode != null)
                _deviceTimeControl.TimeCode = currentTimecode;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _videoControl.DataContext = Model;
            _transportControl.DataContext = Model;
            _shuttleControl.DataContext = Model;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing on Loaded and removing the handler on Unloaded keeps one handler per
            // load, so a control that is unloaded and loaded again does not react twice.
            Model.PropertyChanged += OnModelPropertyChanged;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Model.PropertyChanged -= OnModelPropertyChanged;
        }

        private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the CountdownStart property triggers an action; every other change is ignored.
            if (e.PropertyName == "CountdownStart")
                _videoControl.CountDownStart();
        }
    }
}
