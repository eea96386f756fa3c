/*
 * Lets the user enter the collection and tag to use when importing, and hides itself for devices
 * where these do not apply. Collection and tag values set on the dependency properties first pass
 * through coercion callbacks, which normalize the text before it is stored. Visibility is
 * recalculated whenever the shared ImportControlPanelAdapter reports a new ItemAction or the
 * model's device changer finishes switching devices. Those subscriptions are added on
 * construction, on load and on data-context change, and they are removed on unload.
 */
using System;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.Metadata
{
    /// <summary>
    /// Control for selecting/entering metadata and collections to use when importing
    /// </summary>
    public partial class MetadataControl : UserControl
    {
        /// <summary>
        /// Identifies the <see cref="CollectionName"/> dependency property
        /// </summary>
        public static readonly DependencyProperty CollectionNameProperty = DependencyProperty.Register(
            "CollectionName",
            typeof(string),
            typeof(MetadataControl),
            new FrameworkPropertyMetadata(
                string.Empty,
                null,
                (d, val) => ((MetadataControl)d).CollectionNameCoerceValue(val)));

        /// <summary>
        /// Identifies the <see cref="TagName"/> dependency property
        /// </summary>
        public static readonly DependencyProperty TagNameProperty = DependencyProperty.Register(
            "TagName",
            typeof(string),
            typeof(MetadataControl),
            new FrameworkPropertyMetadata(
                string.Empty,
                null,
                (d, val) => ((MetadataControl)d).TagNameCoerceValue(val)));

        /// <summary>
        /// Initializes a new instance of the <see cref="MetadataControl"/> class
        /// </summary>
        public MetadataControl()
        {
            // ImportControlPanelAdapter.Instance is one shared object, so the unload handler
            // detaches from it and the control stops reacting once it leaves the tree.
            Unloaded += OnUnloaded;
            InitializeComponent();
            // This first subscription is removed and re-added by OnLoaded, so only one handler
            // stays attached after a load.
            ImportControlPanelAdapter.Instance.PropertyChanged += OnControlPanelPropertyChanged;
        }

        /// <summary>
        /// Gets the model for MetadataControl
        /// </summary>
        public MetadataModel Model
        {
            // Null when DataContext is not a MetadataModel, so the visibility and load handlers
            // below depend on the view having set a model.
            get { return DataContext as MetadataModel; }
        }

        /// <summary>
        /// Removes every backslash, collapses runs of slashes into one, and strips a leading and a
        /// trailing slash. For example, "a\\b//c/" becomes "ab//c/", then "ab/c/", then "ab/c".
        /// </summary>
        private static string NormalizeCollectionName(string input)
        {
            string temp = input;
            var replacements = new Dictionary<string, string>()
            {
                {@"[\\]", ""},
                {@"(/+)", "/"},
                {@"(^/|/$)", ""},
            };
            foreach (var replacement in replacements)
            {
                temp = Regex.Replace(temp, replacement.Key, replacement.Value);
            }
            return temp;
        }

        /// <summary>
        /// Gets or sets collection name
        /// </summary>
        public string CollectionName
        {
            get { return (string)GetValue(CollectionNameProperty); }
            set { SetValue(CollectionNameProperty, value); }
        }

        private object CollectionNameCoerceValue(object value)
        {
            if (value == null)
            {
                // Null passes through unchanged instead of being normalized.
                return value;
            }

            return NormalizeCollectionName(value as string);
        }

        /// <summary>
        /// Gets or sets tag name
        /// </summary>
        public string TagName
        {
            get { return (string)GetValue(TagNameProperty); }
            set { SetValue(TagNameProperty, value); }
        }

        private object TagNameCoerceValue(object value)
        {
            if (value == null)
                return value;

            // Tag text is normalized by FileNameUtils.Normalize instead of the slash rules used
            // for collections.
            return FileNameUtils.Normalize(value as string);
        }

        /// <summary>
        /// Starts visible. The control is collapsed when the current device is a MediaBrowser or
        /// ExternalSearch ImportDevice that supports Transfer while the adapter's ItemAction is
        /// Transfer. It is also collapsed for any DirectoryWatcher device.
        /// </summary>
        private void UpdateControlVisibility()
        {
            Visibility newVisibility = Visibility.Visible;
            // The as cast gives null for devices that are not ImportDevice, which skips the
            // transfer check.
            ImportDevice currentDevice = Model.CurrentDeviceChanger.CurrentDevice as ImportDevice;
            if (currentDevice != null)
            {
                if (currentDevice.Type == DeviceType.MediaBrowser || currentDevice.Type == DeviceType.ExternalSearch)
                {
                    if (currentDevice.ItemActions.Contains(ItemActions.Transfer))
                    {
                        newVisibility = (ImportControlPanelAdapter.Instance.ItemAction == ItemActions.Transfer) ?
                            Visibility.Collapsed :
                            Visibility.Visible;
                    }
                }
            }
            MediaDevice subDevice = Model.CurrentDeviceChanger.CurrentDevice;
            // Applied after the transfer check, so a DirectoryWatcher is collapsed whatever the
            // first check decided.
            if (subDevice != null && subDevice.Type == DeviceType.DirectoryWatcher)
            {
                newVisibility = Visibility.Collapsed;
            }
            Visibility = newVisibility;
        }

        private void OnControlPanelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other adapter properties do not affect visibility and are ignored.
            if (e.PropertyName.Equals("ItemAction"))
            {
                UpdateControlVisibility();
            }
        }

        private void OnCurrentDeviceEndChange(object sender, EventArgs e)
        {
            UpdateControlVisibility();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps exactly one subscription, since the constructor already
            // subscribed and a control can be loaded more than once.
            ImportControlPanelAdapter.Instance.PropertyChanged -= OnControlPanelPropertyChanged;
            ImportControlPanelAdapter.Instance.PropertyChanged += OnControlPanelPropertyChanged;
            Model.CurrentDeviceChanger.CurrentDeviceEndChange -= OnCurrentDeviceEndChange;
            Model.CurrentDeviceChanger.CurrentDeviceEndChange += OnCurrentDeviceEndChange;
            // Refreshes visibility because the device or item action may have changed while the
            // control was unloaded.
            UpdateControlVisibility();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ImportControlPanelAdapter.Instance.PropertyChanged -= OnControlPanelPropertyChanged;
            Model.CurrentDeviceChanger.CurrentDeviceEndChange -= OnCurrentDeviceEndChange;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Moves the device-change subscription from the previous model to the new one, so the
            // old model no longer drives this control.
            MetadataModel model = e.OldValue as MetadataModel;
            if (model != null)
            {
                model.CurrentDeviceChanger.CurrentDeviceEndChange -= OnCurrentDeviceEndChange;
            }
            if (Model != null)
            {
                Model.CurrentDeviceChanger.CurrentDeviceEndChange += OnCurrentDeviceEndChange;
            }
        }
    }
}
