/*
 * Code-behind for a user control that edits the import file name for the current media device. It
 * binds its FileName to a device-specific property on the shared ImportControlPanelAdapter. It
 * composes a display name, ImportFileName, from the filename type, prefix type and FileName
 * through a multi-value converter. As focus comes and goes, it switches the text box between
 * showing that composed name and editing the raw FileName. Device switches, control panel
 * ItemAction changes and task manager state changes drive the rebinding, the visibility and
 * whether the text box is enabled. The text box exists only after OnApplyTemplate, and until then
 * the binding and enable updates skip it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.Controls.AutoComplete;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.Device.DVDBD;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.NameSettings
{
    public partial class NameSettingsControl : UserControl
    {
        #region Dependency properties
        /// <summary>
        /// Toggled by the dropdown button and cleared when keyboard focus leaves the control.
        /// </summary>
        public static DependencyProperty ShowPopupProperty =
            DependencyProperty.Register("ShowPopup", typeof(bool), typeof(NameSettingsControl),
                                        new FrameworkPropertyMetadata(false));
        /// <summary>
        /// True if popup should be shown.
        /// </summary>
        public bool ShowPopup
        {
            get { return (bool)GetValue(ShowPopupProperty); }
            set { SetValue(ShowPopupProperty, value); }
        }

        /// <summary>
        /// Set by UpdateNameSettingsBinding: false for capture, DVD/BD, stop motion and snapshot
        /// devices, and true for every other device.
        /// </summary>
        public static DependencyProperty AllowAdvancedSettingsProperty =
            DependencyProperty.Register("AllowAdvancedSettings", typeof(bool), typeof(NameSettingsControl),
                                        new FrameworkPropertyMetadata(false));
        /// <summary>
        /// True if advanced filename settings may be modified by user.
        /// </summary>
        public bool AllowAdvancedSettings
        {
            get { return (bool)GetValue(AllowAdvancedSettingsProperty); }
            set { SetValue(AllowAdvancedSettingsProperty, value); }
        }

        /// <summary>
        /// Also set by UpdateNameSettingsBinding, always as the inverse of AllowAdvancedSettings.
        /// </summary>
        public static DependencyProperty AlwaysEditableProperty =
            DependencyProperty.Register("AlwaysEditable", typeof(bool), typeof(NameSettingsControl),
                                        new FrameworkPropertyMetadata(false));
        /// <summary>
        /// True if filename is always editable. Otherwise it depends on whether we are importing, capturing etc.
        /// </summary>
		public bool AlwaysEditable
        {
            get { return (bool)GetValue(AlwaysEditableProperty); }
            set { SetValue(AlwaysEditableProperty, value); }
        }

        /// <summary>
        /// NameSettingsView binds this two-way to the adapter's FilenameType; accepting a typed
        /// name while it is Original changes it to Custom.
        /// </summary>
        public static DependencyProperty FilenameTypeProperty =
            DependencyProperty.Register("FilenameType", typeof(FilenameType), typeof (NameSettingsControl),
                                        new FrameworkPropertyMetadata(FilenameType.Original));
        /// <summary>
        /// Type of filename to use (depends on import device)
        /// </summary>
        public FilenameType FilenameType
        {
            get { return (FilenameType)GetValue(FilenameTypeProperty); }
            set { SetValue(FilenameTypeProperty, value); }
        }

        /// <summary>
        /// Bound two-way to the adapter's FilePrefixType by NameSettingsView, and reset to None
        /// together with the switch to Custom.
        /// </summary>
        public static DependencyProperty FilePrefixTypeProperty =
            DependencyProperty.Register("FilePrefixType", typeof(FilePrefixType), typeof (NameSettingsControl),
                                        new FrameworkPropertyMetadata(FilePrefixType.None));
        /// <summary>
        /// Type of prefix to use when original filename is used
        /// </summary>
        public FilePrefixType FilePrefixType
        {
            get { return (FilePrefixType)GetValue(FilePrefixTypeProperty); }
            set { SetValue(FilePrefixTypeProperty, value); }
        }

        /// <summary>
        /// Holds the raw name; UpdateNameSettingsBinding binds it two-way to a different adapter
        /// property per device category, and it also feeds the ImportFileName multibinding.
        /// </summary>
        public static DependencyProperty FileNameProperty =
            DependencyProperty.Register("FileName", typeof(string), typeof(NameSettingsControl),
                                        new FrameworkPropertyMetadata(string.Empty));
        /// <summary>
        /// File name to used. Can be only edited when import device does not generate file name.
        /// </summary>
        public string FileName
        {
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        /// <summary>
        /// Not set directly: OnApplyTemplate binds it to a MultiBinding over FilenameType,
        /// FilePrefixType and FileName, so it is recomputed whenever any of the three changes.
        /// </summary>
        public static DependencyProperty ImportFileNameProperty =
            DependencyProperty.Register("ImportFileName", typeof(string), typeof(NameSettingsControl),
                                        new FrameworkPropertyMetadata(string.Empty));
        /// <summary>
        /// File name to show to the user. Complete name.
        /// </summary>
        public string ImportFileName
        {
            get { return (string)GetValue(ImportFileNameProperty); }
            set { SetValue(ImportFileNameProperty, value); }
        }
        #endregion

        /// <summary>
        /// Filled with one item per FilenameType value in OnApplyTemplate.
        /// </summary>
        private ComboBox _filenameTypeCombo;
        /// <summary>
        /// Filled with one item per FilePrefixType value in OnApplyTemplate.
        /// </summary>
        private ComboBox _filePrefixTypeCombo;
        private TextBlock _resultTextBlock;
        /// <summary>
        /// Template text box whose Text binding is swapped by SetAutoCompleteTextBoxBinding; it is
        /// null until OnApplyTemplate runs.
        /// </summary>
        private CancelChangesTextBox _autoCompleteEditBox;
        /// <summary>
        /// Resolved once in the constructor; the enable state reads IsRunning and Mode only when
        /// this is the concrete TaskManager.
        /// </summary>
        private ITaskManager _taskManager;

        /// <summary>
        /// Event subscriptions are made here, released in OnUnloaded and made again in OnLoaded, so
        /// the control holds handlers on the shared task manager and control panel adapter only
        /// while loaded.
        /// </summary>
        public NameSettingsControl()
        {
            Unloaded += OnUnloaded;
            InitializeComponent();
            // The constructor needs an ITaskManager available from PublicInterface, since it is
            // dereferenced on the next line.
            _taskManager = PublicInterface.Get<ITaskManager>();
            _taskManager.StateChanged += OnTaskManagerStateChanged;

            // Listen on control panel changes to update control visibility
            ImportControlPanelAdapter.Instance.PropertyChanged += OnControlPanelPropertyChanged;
        }

        /// <summary>
        /// Null whenever DataContext is not a NameSettingsModel; UpdateControlVisibility, OnLoaded
        /// and OnUnloaded assume a model is set.
        /// </summary>
        public NameSettingsModel Model
        {
            get { return DataContext as NameSettingsModel; }
        }

        /// <summary>
        /// True for device types that supply their own file names (files, folders, cards, transfer
        /// manager, portable devices, scan for media). For these the text box shows the full
        /// composed ImportFileName until it gets focus.
        /// </summary>
        private bool IsImport
        {
            get
            {
                // Returns false when there is no model, device changer or current device, and the
                // other Is* properties treat those cases the same way.
                if (Model != null && Model.CurrentDeviceChanger != null && Model.CurrentDeviceChanger.CurrentDevice != null)
                {
                    MediaDevice device = Model.CurrentDeviceChanger.CurrentDevice;
                    return (device.Type == DeviceType.FileSystem ||
                             device.Type == DeviceType.Hdd ||
                             device.Type == DeviceType.Volume ||
                             device.Type == DeviceType.Cloud ||
                             device.Type == DeviceType.Wia ||
                             device.Type == DeviceType.Wpd ||
                             device.Type == DeviceType.ScanForMedia);
                }

                return false;
            }
        }

        /// <summary>
        /// True for the SDigital, Controllable and Webcam device types; these get a localized
        /// default name when the text box is left empty.
        /// </summary>
        private bool IsCapture
        {
            get
            {
                if (Model != null && Model.CurrentDeviceChanger != null && Model.CurrentDeviceChanger.CurrentDevice != null)
                {
                    MediaDevice device = Model.CurrentDeviceChanger.CurrentDevice;
                    return (device.Type == DeviceType.SDigital ||
                            device.Type == DeviceType.Controllable ||
                            device.Type == DeviceType.Webcam);
                }

                return false;
            }
        }

        /// <summary>
        /// DVD/BD devices fall back to the label from NameSettingsModel.GetCurrentDVDBDLabel when
        /// the name is left empty.
        /// </summary>
        private bool IsDvdBd
        {
            get
            {
                return (Model != null && Model.CurrentDeviceChanger != null && Model.CurrentDeviceChanger.CurrentDevice != null &&
                        Model.CurrentDeviceChanger.CurrentDevice.Type == DeviceType.DVDBD);
            }
        }

        /// <summary>
        /// Stop motion collapses the whole control in UpdateControlVisibility, whatever the other
        /// checks give.
        /// </summary>
        private bool IsStopMotion
        {
            get
            {
                return (Model != null && Model.CurrentDeviceChanger != null && Model.CurrentDeviceChanger.CurrentDevice != null &&
                        Model.CurrentDeviceChanger.CurrentDevice.Type == DeviceType.StopMotion);
            }
        }

        /// <summary>
        /// Snapshot corresponds to the GrabFrame device type.
        /// </summary>
        private bool IsSnapshot
        {
            get
            {
                return (Model != null && Model.CurrentDeviceChanger != null && Model.CurrentDeviceChanger.CurrentDevice != null &&
                        Model.CurrentDeviceChanger.CurrentDevice.Type == DeviceType.GrabFrame);
            }
        }

        /// <summary>
        /// Devices of this type get no FileName binding in UpdateNameSettingsBinding.
        /// </summary>
        private bool IsMCLiveCapture
        {
            get
            {
                return (Model != null && Model.CurrentDeviceChanger != null && Model.CurrentDeviceChanger.CurrentDevice != null &&
                        Model.CurrentDeviceChanger.CurrentDevice.Type == DeviceType.MCLiveCapture);
            }
        }

        /// <summary>
        /// Starts from Visible on every call, so the control reappears once the condition that
        /// collapsed it no longer holds. Example: a device offering Link is hidden only while the
        /// adapter's ItemAction is Link; changing the action raises PropertyChanged and the control
        /// shows again.
        /// </summary>
        private void UpdateControlVisibility()
        {
            Visibility newVisibility = Visibility.Visible;

            ImportDevice device = Model.CurrentDeviceChanger.CurrentDevice as ImportDevice;
            // The Cloud branch below is reached only when this test fails, that is when the device
            // is not an ImportDevice or does not offer Link.
            if (device != null && device.ItemActions.Contains(ItemActions.Link))
            {
                if (ImportControlPanelAdapter.Instance.ItemAction == ItemActions.Link)
                {
                    // We are overwritting location settings of AssociatedFiles share ->
                    // Hide the name settings because we want to use the settings used when importing the media
                    newVisibility = Visibility.Collapsed;
                }
            }
            else if (Model.CurrentDeviceChanger.CurrentDevice != null &&
                Model.CurrentDeviceChanger.CurrentDevice.Type == DeviceType.Cloud)
            {
                // This device type doesn't have any name settings
                newVisibility = Visibility.Collapsed;
            }

            // Checked last, so it overrides any result above.
            if (IsStopMotion)
            {
                // StopMotion doesn't have any name settings
                newVisibility = Visibility.Collapsed;
            }

            Visibility = newVisibility;
        }

        private void OnControlPanelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ItemAction changes matter; other adapter property notifications are ignored.
            if (e.PropertyName.Equals("ItemAction"))
            {
                UpdateControlVisibility();
            }
        }

        /// <summary>
        /// Handles IsKeyboardFocusWithinChanged, which will be triggered every time
        /// a NameSettingsControl loses keyboard focus (ie. either due to clicking
        /// somewhere else or because of tabbing away), allowing us to close the
        /// dropdown prior to re-opening it.
        /// </summary>
        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Close the popup if the user has clicked somewhere outside while it was opened.
            if ((bool)e.NewValue != true )
            {
                ShowPopup = false;
            }
        }

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

            // The template must contain ComboBoxes named FilenameTypeCombo and FilePrefixTypeCombo
            // and a CancelChangesTextBox named _nameTextBox, because the casts and later member
            // accesses rely on them.
            _filenameTypeCombo = (ComboBox)Template.FindName("FilenameTypeCombo", this);
            // One combo item per enum value, listed in the order Enum.GetValues returns them,
            // which is by underlying value.
            foreach (FilenameType filenameType in Enum.GetValues(typeof(FilenameType)))
            {
                _filenameTypeCombo.Items.Add(filenameType);                
            }

            _filePrefixTypeCombo = (ComboBox)Template.FindName("FilePrefixTypeCombo", this);
            foreach (FilePrefixType filePrefixType in Enum.GetValues(typeof(FilePrefixType)))
            {
                _filePrefixTypeCombo.Items.Add(filePrefixType);
            }

            _autoCompleteEditBox = (CancelChangesTextBox)Template.FindName("_nameTextBox", this);
            // The focus handlers swap the text box between the composed name and the raw FileName
            // for import devices, and TextAccepted commits edits.
            _autoCompleteEditBox.TextBox.GotFocus += new RoutedEventHandler(AutoCompleteEditBoxGotFocus);
            _autoCompleteEditBox.TextBox.LostFocus += new RoutedEventHandler(AutoCompleteEditBoxLostFocus);
            _autoCompleteEditBox.TextAccepted += new RoutedEventHandler(OnAutoCompleteEditBoxTextAccepted);
            _autoCompleteEditBox.MaxLength = 200;

            // The child bindings are added as FilenameType, FilePrefixType, FileName, and this is
            // the index order in which the converter receives the values.
            MultiBinding resultMultiBinding = new MultiBinding();
            Binding filenameTypeBinding = new Binding();
            filenameTypeBinding.Source = this;
            filenameTypeBinding.Path = new PropertyPath("FilenameType");
            filenameTypeBinding.Mode = BindingMode.OneWay;
            resultMultiBinding.Bindings.Add(filenameTypeBinding);
      
            Binding filePrefixTypeBinding = new Binding();
            filePrefixTypeBinding.Source = this;
            filePrefixTypeBinding.Path = new PropertyPath("FilePrefixType");
            filePrefixTypeBinding.Mode = BindingMode.OneWay;
            resultMultiBinding.Bindings.Add(filePrefixTypeBinding);

            Binding fileNameBinding = new Binding();
            fileNameBinding.Source = this;
            fileNameBinding.Path = new PropertyPath("FileName");
            fileNameBinding.Mode = BindingMode.TwoWay;
            resultMultiBinding.Bindings.Add(fileNameBinding);

            resultMultiBinding.Converter = new ImportTextMultiValueConverter();
            
            SetBinding(ImportFileNameProperty, resultMultiBinding);
            // Set after ImportFileName is bound, so import devices show the composed name straight
            // away.
            SetAutoCompleteTextBoxBinding(false);

            UpdateControlVisibility();

            // The enable state can only be applied once the template's text box has been found.
            UpdateAutoCompleteEnableMode();
		}

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Each handler is removed before it is added, so repeated Loaded events never leave a
            // handler subscribed twice, even though the constructor and OnDataContextChanged
            // subscribe some of them too.
            _taskManager.StateChanged -= OnTaskManagerStateChanged;
            _taskManager.StateChanged += OnTaskManagerStateChanged;
            ImportControlPanelAdapter.Instance.PropertyChanged -= OnControlPanelPropertyChanged;
            ImportControlPanelAdapter.Instance.PropertyChanged += OnControlPanelPropertyChanged;
            Model.CurrentDeviceChanger.CurrentDeviceEndChange -= OnCurrentDeviceEndChange;
            Model.CurrentDeviceChanger.CurrentDeviceEndChange += OnCurrentDeviceEndChange;
            // Rebinds for the current device, which may have changed while the control was
            // unloaded and OnCurrentDeviceEndChange was not subscribed.
            UpdateNameSettingsBinding();
            UpdateControlVisibility();
            UpdateAutoCompleteEnableMode();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Removes the same three handlers that OnLoaded adds, so an unloaded control stops
            // reacting to device, task and control panel changes.
            ImportControlPanelAdapter.Instance.PropertyChanged -= OnControlPanelPropertyChanged;
            _taskManager.StateChanged -= OnTaskManagerStateChanged;
            Model.CurrentDeviceChanger.CurrentDeviceEndChange -= OnCurrentDeviceEndChange;
        }

        /// <summary>
        /// The name is editable only while no task is running and the mode is not Import; for
        /// example, Mode Import with IsRunning false still disables the text box. Nothing changes
        /// if the text box does not exist yet or the task manager is another ITaskManager
        /// implementation.
        /// </summary>
        public void UpdateAutoCompleteEnableMode()
        {
            if (_autoCompleteEditBox != null)
            {
                TaskManager taskManager = _taskManager as TaskManager;
                if (taskManager != null)
                {
                    _autoCompleteEditBox.IsEnabled = !taskManager.IsRunning && taskManager.Mode != TaskMode.Import;
                }
            }
        }

        private void OnTaskManagerStateChanged(object sender, EventArgs e)
        {
            // IsEnabled has to be set on the control's dispatcher thread, so the update is queued
            // there instead of running on whichever thread raised StateChanged.
            Dispatcher.BeginInvoke((ThreadStart)delegate()
            {
                UpdateAutoCompleteEnableMode();
            });
        }

        private void OnAutoCompleteEditBoxTextAccepted(object sender, RoutedEventArgs e)
        {
            // Acts only while the text box has focus and its text differs from FileName; an
            // unfocused or unchanged acceptance leaves the settings alone.
            if (_autoCompleteEditBox.TextBox.IsFocused && !FileName.Equals(_autoCompleteEditBox.Text))
            {
                FileName = _autoCompleteEditBox.Text;
                // Accepting a name while the type is Original switches to a custom name with no
                // prefix. Example: Original with a prefix, the user accepts Clip, giving FileName
                // Clip, FilenameType Custom and FilePrefixType None.
                if (FilenameType == FilenameType.Original)
                {
                    FilenameType = FilenameType.Custom;
                    FilePrefixType = FilePrefixType.None;
                }
            }
        }

        /// <summary>
        /// isActive true means the user is editing. Import devices get a one-way binding to the
        /// composed ImportFileName when not editing; editing, or any other device, gets a two-way
        /// binding to FileName, and each SetBinding call replaces the previous Text binding.
        /// </summary>
        private void SetAutoCompleteTextBoxBinding(bool isActive)
        {
            if (_autoCompleteEditBox != null)
            {
                Binding binding = new Binding();
                binding.Source = this;
                if (IsImport && !isActive)
                {
                    binding.Mode = BindingMode.OneWay;
                    binding.Path = new PropertyPath("ImportFileName");
                }
                else
                {
                    binding.Mode = BindingMode.TwoWay;
                    binding.Path = new PropertyPath("FileName");
                }
                _autoCompleteEditBox.TextBox.SetBinding(TextBox.TextProperty, binding);
            }
        }

        private void AutoCompleteEditBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Import devices go back to the composed name. For the other categories an empty name
            // is replaced by a default: a localized string for capture, stop motion and snapshot,
            // or the current DVD/BD label, which is itself empty when the parent model has no
            // DVD/BD device model.
            if (IsImport)
            {
                SetAutoCompleteTextBoxBinding(false);
            }
            else if( IsCapture && _autoCompleteEditBox.Text.Equals( string.Empty ) )
            {
                _autoCompleteEditBox.Text = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.NameSettings.CaptureDefault");
            }
            else if( IsDvdBd && _autoCompleteEditBox.Text.Equals( string.Empty ) )
            {
                string label = Model.GetCurrentDVDBDLabel();
                _autoCompleteEditBox.Text = label;
            }
            else if( IsStopMotion && _autoCompleteEditBox.Text.Equals( string.Empty ) )
            {
                _autoCompleteEditBox.Text = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.NameSettings.StopMotionDefault");
            }
            else if( IsSnapshot && _autoCompleteEditBox.Text.Equals( string.Empty ) )
            {
                _autoCompleteEditBox.Text = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.NameSettings.SnapshotDefault");
            }
        }

        private void AutoCompleteEditBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // Import devices show the raw FileName while focused, so the user edits the name
            // itself rather than the composed result.
            if (IsImport)
            {
                SetAutoCompleteTextBoxBinding(true);
            }
        }

        /// <summary>
        /// Dropdown button click handler. Opens or closes the popup shown to the user.
        /// </summary>
        private void OnPopupBtnClick(object sender, RoutedEventArgs e)
        {
            ShowPopup = !ShowPopup;
        }
        
        /// <summary>
        /// This method makes sure we clean our subscription to device change events
        /// (if any) and subscribe again to the new data context (if any).
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is NameSettingsModel)
            {
                ((NameSettingsModel)e.OldValue).CurrentDeviceChanger.CurrentDeviceEndChange -= OnCurrentDeviceEndChange;
            }
            // Model now reads the new DataContext, so the subscriptions below go to the new model.
            if (Model != null)
            {
                Model.CurrentDeviceChanger.CurrentDeviceEndChange += OnCurrentDeviceEndChange;
                Model.ShuttingDown += OnNameSettingsModelShuttingDown;
                // Rebinds FileName to the property for the new model's current device.
                UpdateNameSettingsBinding();
            }
        }

        /// <summary>
        /// Unhook device change event because the model is being shut down.
        /// </summary>
        private void OnNameSettingsModelShuttingDown(object sender, ModelShuttingDownEventArgs e)
        {
            Model.CurrentDeviceChanger.CurrentDeviceEndChange -= OnCurrentDeviceEndChange;
        }

        /// <summary>
        /// Update name settings depending on active device.
        /// </summary>
        private void UpdateNameSettingsBinding()
        {
            MediaDevice activeDevice = null;
            if (Model != null && Model.CurrentDeviceChanger != null)
            {
                activeDevice = Model.CurrentDeviceChanger.CurrentDevice;
            }
            if (activeDevice != null)
            {
                // Capture, DVD/BD, stop motion and snapshot devices get no advanced settings and
                // an always editable name; every other device, including import and MCLiveCapture,
                // gets the opposite pair.
                if (IsCapture || IsDvdBd || IsStopMotion || IsSnapshot)
                {
                    AllowAdvancedSettings = false;
                    AlwaysEditable = true; // User can overwrite via the text box
                }
                else
                {
                    AllowAdvancedSettings = true;
                    AlwaysEditable = false;
                }

                // The old binding is cleared first, so FileName never stays attached to the
                // previous category's adapter property.
                if (BindingOperations.IsDataBound(this, FileNameProperty))
                {
                    BindingOperations.ClearBinding(this, FileNameProperty);
                }
                Binding binding = new Binding();
                binding.Source = ImportControlPanelAdapter.Instance;
                binding.Mode = BindingMode.TwoWay;
                // Each category has its own adapter property, so, for example, a capture name and
                // an import name are kept apart.
                if (IsCapture)
                {
                    binding.Path = new PropertyPath("CaptureFileName");
                }
                else if (IsImport)
                {
                    binding.Path = new PropertyPath("ImportFileName");
                }
                else if (IsDvdBd)
                {
                    binding.Path = new PropertyPath("DvdBdFileName");
                }
                else if (IsStopMotion)
                {
                    binding.Path = new PropertyPath("StopMotionFileName");
                }
                else if (IsSnapshot)
                {
                    binding.Path = new PropertyPath("SnapshotFileName");
                }

                // MCLiveCapture devices get no binding, so FileName keeps whatever it falls back
                // to once the binding is cleared, string.Empty by default.
                if (!IsMCLiveCapture)
                {
                    SetBinding(FileNameProperty, binding);
                }

                // The text box binding depends on IsImport, so it is refreshed for the new device.
                SetAutoCompleteTextBoxBinding(false);                
            }
            else
            {
                // Without a device, a loaded control drops the FileName binding and empties the
                // text box; before loading, nothing is touched.
                if (IsLoaded)
                {
                    if (BindingOperations.IsDataBound(this, FileNameProperty))
                    {
                        BindingOperations.ClearBinding(this, FileNameProperty);
                    }
                    if (_autoCompleteEditBox != null)
                    {
                        _autoCompleteEditBox.Text = String.Empty;
                    }
                }
            }
        }

        private void OnCurrentDeviceEndChange(object sender, EventArgs e)
        {
            // A finished device switch changes both the FileName binding and the visibility rules,
            // so both are recomputed.
            UpdateNameSettingsBinding();
            UpdateControlVisibility();
        }

        private void OnResetSettingsClick(object sender, RoutedEventArgs e)
        {
            if (Model != null)
            {
                // The model resets through the shared control panel adapter's
                // ResetFilenameSettings.
                Model.ResetSettings();
            }
        }
    }
}
