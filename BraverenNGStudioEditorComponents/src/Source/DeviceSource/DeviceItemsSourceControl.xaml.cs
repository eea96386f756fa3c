/*
 * Keeps the device combo box (DeviceItems) in step with the current capture device, and shows a
 * popup of settings for that device. When the current device is a webcam, the combo box is bound
 * to this control's own list of connected webcams and to WebcamSelectedItem. For any other device
 * type it is bound to that device's Items and TmpSelectedItem. Loading fills the webcam list from
 * the device viewer and subscribes to device-connection and current-device-change events;
 * unloading clears the bindings and unsubscribes. Picking a webcam hands it to the current-device
 * changer at background dispatcher priority, and each rebind or selection picks the popup control
 * registered in PopupControls for the device's type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.Controls;
using Braveren.NGStudio.EditorComponents.Import.Device;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using APIDeviceManagement = Braveren.NGStudio.Api.Import.DeviceManagement;

namespace Braveren.NGStudio.EditorComponents.Import.Source.DeviceSource
{
    /// <summary>
    /// Interaction logic for DeviceItemsSourceControl.xaml
    /// </summary>
    public partial class DeviceItemsSourceControl : UserControl, INotifyPropertyChanged
    {
        bool _showPopup;
        /// <summary>
        /// ShowPopup - true if popup window should be shown
        /// </summary>
        public bool ShowPopup
        {
            get
            {
                return _showPopup;
            }
            set
            {
                // Only a real change raises PropertyChanged, so setting the same state again does
                // not notify the popup binding.
                if (_showPopup != value)
                {
                    _showPopup = value;
                    OnPropertyChanged("ShowPopup");
                }
            }
        }

        /// <summary>
        /// Backing field for PopupContent. Writing it directly skips both the auto-close of the
        /// popup and the change notification that the setter performs.
        /// </summary>
        public object _popupContent;
        /// <summary>
        /// PopupContent - the popup window content
        /// </summary>
        public object PopupContent
        {
            get
            {
                return _popupContent;
            }
            set
            {
                if (_popupContent != value)
                {
                    _popupContent = value;
                    
                    // ShowPopup is set to false before PopupContent's own notification is raised,
                    // so listeners see the popup closed first.
                    if (_popupContent == null)
                    {
                        // if the popup content is empty close the popup window
                        ShowPopup = false;
                    }
                    
                    OnPropertyChanged("PopupContent");
                }
            }
        }

        private IDeviceViewer _deviceViewer;
        private ICurrentDeviceChanger _currentDeviceChanger;

        /// <summary>
        /// Maps a device type to the control shown in the popup for it. Nothing in this class adds
        /// entries, so the map is only filled through PopupControls. A type with no entry leaves
        /// the popup empty.
        /// </summary>
        private Dictionary<APIDeviceManagement.DeviceType, FrameworkElement> _popupControls = new Dictionary<APIDeviceManagement.DeviceType, FrameworkElement>();
        public Dictionary<APIDeviceManagement.DeviceType, FrameworkElement> PopupControls
        {
            get
            {
                return _popupControls;
            }
        }

        /// <summary>
        /// Holds connected webcams only. It is filled on load, kept current by
        /// OnDeviceViewerDeviceChanged, and used as the combo box items source while the current
        /// device is a webcam.
        /// </summary>
        private ObservableCollection<MediaDevice> _webcamDeviceItems = new ObservableCollection<MediaDevice>();
        public ObservableCollection<MediaDevice> WebcamDeviceItems
        {
            get
            {
                return _webcamDeviceItems;
            }
        }

        MediaDevice _webcamSelectedItem;
        public MediaDevice WebcamSelectedItem
        {
            get
            {
                return _webcamSelectedItem;
            }
            set
            {
                if (_webcamSelectedItem != value)
                {
                    _webcamSelectedItem = value;

                    // The field is stored before this check. Re-selecting the device that is
                    // already current therefore only records it, and returns without queuing a
                    // switch, refreshing the popup or raising PropertyChanged.
                    if (_currentDeviceChanger.CurrentDevice == _webcamSelectedItem)
                    {
                        return;
                    }

                    // The wait cursor stays until the queued switch below has run on the
                    // dispatcher.
                    this.Cursor = Cursors.Wait;

                    // execute on background to reduce UI freeze
                    this.Dispatcher.BeginInvoke(
                    new System.Threading.ThreadStart(() =>                        
                    {                                    
                        // The field is read when the queued work runs, not when it was queued. A
                        // newer selection made in between is the one applied.
                        _currentDeviceChanger.CurrentDevice = _webcamSelectedItem;
                        this.Cursor = Cursors.Arrow;
                    }), System.Windows.Threading.DispatcherPriority.Background);

                    // The popup is refreshed right away from the new selection, before the queued
                    // device switch has run.
                    UpdatePopupContent();

                    OnPropertyChanged("WebcamSelectedItem");
                }
            }
        }

        public DeviceItemsSourceControl()
        {
            // Both services are looked up once per instance, and every later handler relies on
            // them.
            _deviceViewer = PublicInterface.Get<IDeviceViewer>();
            _currentDeviceChanger = PublicInterface.Get<ICurrentDeviceChanger>();

            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The list is cleared first, because WPF can raise Loaded more than once for the same
            // control; without this each load would add duplicate entries.
            WebcamDeviceItems.Clear();
            if (_deviceViewer != null)
            {
                foreach (MediaDevice item in _deviceViewer.Devices)
                {
                    if (item.Type == APIDeviceManagement.DeviceType.Webcam)
                    {
                        WebcamDeviceItems.Add(item);
                    }
                }
            }
            // Bindings are set before subscribing, so the combo box shows the current device at
            // once.
            SetBindingOperations();

            //register for device change notification: So new devices can be added or removed from this list
            _deviceViewer.DeviceChanged += OnDeviceViewerDeviceChanged;
            // Both events are removed again in UserControl_Unloaded. Each Loaded must be paired
            // with an Unloaded, or the handlers would run twice per event.
            _currentDeviceChanger.CurrentDeviceEndChange += OnCurrentDeviceEndChange;
        }
        
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ClearBindingOperations();

            _deviceViewer.DeviceChanged -= OnDeviceViewerDeviceChanged;
            _currentDeviceChanger.CurrentDeviceEndChange -= OnCurrentDeviceEndChange;
        }

        /// <summary>
        /// Only webcam connects and disconnects change the local list; events for other device
        /// types are ignored.
        /// </summary>
        private void OnDeviceViewerDeviceChanged(object sender, DeviceChangeEventArgs e)
        {
            MediaDevice device = e.Device;
            if (device.Type != APIDeviceManagement.DeviceType.Webcam)
            {
                return;
            }

            // Any state other than Connected is treated as a removal.
            if (e.State == Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceState.Connected)
            {
                WebcamDeviceItems.Add(device);
            }
            else
            {
                // Before the last webcam is removed, the combo box is detached from the list and
                // the selection. Nothing rebinds it until a later current-device change calls
                // SetBindingOperations.
                if (WebcamDeviceItems.Count == 1)
                {
                    ClearBindingOperations();
                }
                WebcamDeviceItems.Remove(device);

                // select another webcam
                if (device == _currentDeviceChanger.CurrentDevice && WebcamDeviceItems.Count > 0)
                {
                    // This sets the property rather than the field, so the setter makes the first
                    // remaining webcam the current device through its queued dispatcher call.
                    WebcamSelectedItem = WebcamDeviceItems[0];
                }
            }
        }

        private void OnCurrentDeviceEndChange(object sender, EventArgs e)
        {
            // Only events raised by a DeviceManager cause a rebind; any other sender is ignored.
            DeviceManager deviceManger = sender as DeviceManager;
            if (deviceManger == null)
            {
                return;
            }

            SetBindingOperations();
        }

        /// <summary>
        /// Rebuilds both combo box bindings for the changer's current device. The old bindings are
        /// always cleared first, so when there is no current device the combo box is left unbound
        /// and the popup is not refreshed.
        /// </summary>
        private void SetBindingOperations()
        {
            ClearBindingOperations();

            Binding itemsBinding = new Binding();
            itemsBinding.Mode = BindingMode.OneWay;

            Binding selectedBinding = new Binding();
            selectedBinding.Mode = BindingMode.TwoWay;

            MediaDevice device = _currentDeviceChanger.CurrentDevice;
            if (device == null)
            {
                return;
            }

            if (device.Type == APIDeviceManagement.DeviceType.Webcam)
            {
                // The field is primed before the property set below. The setter then sees no
                // change, so it neither queues a switch back to the changer nor raises the event;
                // that is why the event is raised explicitly after it.
                _webcamSelectedItem = _currentDeviceChanger.CurrentDevice;
                //link to all webcam devices
                itemsBinding.Source = this;
                itemsBinding.Path = new System.Windows.PropertyPath("WebcamDeviceItems");

                selectedBinding.Source = this;
                selectedBinding.Path = new System.Windows.PropertyPath("WebcamSelectedItem");

                WebcamSelectedItem = _currentDeviceChanger.CurrentDevice;
                OnPropertyChanged("WebcamSelectedItem");
            }
            else
            {
                // With the field null, UpdatePopupContent falls back to the current device's type.
                _webcamSelectedItem = null;
                itemsBinding.Source = device;
                itemsBinding.Path = new System.Windows.PropertyPath("Items");

                selectedBinding.Source = device;
                selectedBinding.Path = new System.Windows.PropertyPath("TmpSelectedItem");
            }

            // ItemsSource is bound before SelectedItem, and ClearBindingOperations removes them in
            // the reverse order.
            BindingOperations.SetBinding(DeviceItems, ComboBox.ItemsSourceProperty, itemsBinding);
            BindingOperations.SetBinding(DeviceItems, ComboBox.SelectedItemProperty, selectedBinding);

            UpdatePopupContent();
        }

        void ClearBindingOperations()
        {
            BindingOperations.ClearBinding(DeviceItems, ComboBox.SelectedItemProperty);
            BindingOperations.ClearBinding(DeviceItems, ComboBox.ItemsSourceProperty);
        }

        private void OnResetSettingsBtnClick(object sender, RoutedEventArgs e)
        {
            // Reset only acts when the popup content implements IResetSettings; for any other
            // content the button does nothing.
            IResetSettings control = PopupContent as IResetSettings;
            if (control != null)
            {
                control.ResetSettings();
            }
        }

        /// <summary>
        /// Popup content show/hide
        /// </summary>
        private void OnPopupBtnClick(object sender, RoutedEventArgs e)
        {
            ShowPopup = !ShowPopup;
        }

        /// <summary>
        /// Update popup content on Device Source popup window
        /// </summary>
        private void UpdatePopupContent()
        {
            // The selected webcam takes precedence over the changer's device. For non-webcam
            // devices the field is null, so the current device's type is used instead.
            MediaDevice device = _webcamSelectedItem ?? _currentDeviceChanger.CurrentDevice;
            if (device == null)
            {
                PopupContent = null;
                return;
            }
            if (PopupControls.ContainsKey(device.Type))
            {
                FrameworkElement control = PopupControls[device.Type];

                // Setting null first forces a change notification even when the same control is
                // assigned again. Because the null also sets ShowPopup to false, each reassignment
                // closes the popup.
                PopupContent = null;
                PopupContent = control;
            }
            else
            {
                PopupContent = null;
            }
        }

        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {            
            // Losing keyboard focus anywhere inside the control closes the popup; gaining focus
            // never opens it.
            bool keyboardFocus = (bool)e.NewValue;
            if (!keyboardFocus)
            {
                ShowPopup = false;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(PropertyName));
            }
        }
    }
}
