/*
 * Drives the import-mode settings panel: it shows only the setting controls that the
 * ImportModeModel lists for the current device, fills each item control's choices and binds their
 * selections two-way to ImportControlPanelAdapter.Instance. Register(true) subscribes to the
 * model's device-change and settings-changed events, and OnUnloaded and the model's ShuttingDown
 * event drop them again. When the device finishes changing, the stop-at-end label is switched,
 * then the dispatcher rebuilds the allowed import actions, re-applies the delete-original lock and
 * sets the heading's visibility. Model is read from DataContext, so these handlers expect an
 * ImportModeModel to be set before they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.Controls;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.Api.Import.ImportManagement;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Braveren.LocalizationTools;
using CyriRel;


namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode
{
	/// <summary>
	/// Interaction logic for ImportModeControl.xaml
	/// </summary>
	public partial class ImportModeControl : UserControl
	{
		/// <summary>
		/// Backs FileNameView, a UIElement slot whose default is null.
		/// </summary>
		public static DependencyProperty FileNameViewProperty =
				DependencyProperty.Register("FileNameView",
				typeof(UIElement), typeof(ImportModeControl),
				new FrameworkPropertyMetadata(null));

		public ImportModeControl()
		{
			InitializeComponent();

			Unloaded += OnUnloaded;

			// Scene detection's two choices are filled once, here; the other item controls are
			// cleared and refilled by OnLoaded on every load.
			ScenedetectionItemControl.Items.Add(Switcher.ON);
			ScenedetectionItemControl.Items.Add(Switcher.OFF);

            // Settings listed here are shown only when JohanssonUIMode is true, so the
            // ImportModeItem control stays collapsed otherwise even when the model offers it.
            _onlyJohanssonUIMode.Add(ImportSettingType.ImportModeItem);
		}
		/// <summary>
		/// Read on each settings refresh and in OnLoaded, where it also decides whether Move is
		/// offered, so set it before the control loads for the item list to match.
		/// </summary>
		public bool JohanssonUIMode { get; set; }
        private List<ImportSettingType> _onlyJohanssonUIMode = new List<ImportSettingType>();

		public ImportModeModel Model
		{
			get { return this.DataContext as ImportModeModel; }
		}

		/// <summary>
		/// A new ImportModeModel context is re-subscribed, its settings are recomputed (which
		/// raises AvailableImportSettingsChanged and so updates visibility), and its shutdown is
		/// watched so the control can unsubscribe; a null or other context does nothing.
		/// </summary>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (Model != null)
			{
				Register(true);
				Model.UpdateImportSettings();
				Model.ShuttingDown += OnImportModeModelShuttingDown;
			}
		}

		private void OnImportModeModelShuttingDown(object sender, ModelShuttingDownEventArgs e) 
		{
			Register(false);
		}

		/// <summary>
		/// Register(true) removes before adding, so calling it again on load or on a data-context
		/// change leaves one subscription per handler instead of two; removing a handler that was
		/// never attached has no effect on a .NET event.
		/// </summary>
		private void Register(bool state) 
		{
			if (state) 
			{
				Register(false);
				Model.CurrentDeviceChanger.CurrentDeviceEndChange += OnCurrentDeviceEndChange;
				Model.AvailableImportSettingsChanged += OnAvailableImportSettingsChanged;
			}
			else 
			{
				Model.CurrentDeviceChanger.CurrentDeviceEndChange -= OnCurrentDeviceEndChange;
				Model.AvailableImportSettingsChanged -= OnAvailableImportSettingsChanged;
			}
		}

		#region UI event handlers

		private void OnAvailableImportSettingsChanged(object sender, EventArgs e) 
		{
			// Queued on the control's dispatcher at Send, the highest priority, so visibility is
			// updated ahead of the Normal-priority refresh that the same device change queues.
			Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate
			{
				// Counts the available settings that pass the mode filter; for a file-system
				// device offering ImportModeItem, DeleteOriginal and IgnoreDuplicatesItem the
				// count is 3 with JohanssonUIMode and 2 without.
				var count = 0;
				foreach (var setting in Model.AvailableImportSettings)
				{
					if (JohanssonUIMode || !_onlyJohanssonUIMode.Contains(setting))
						count++;
				}
				
				// Every control is collapsed first so that settings of the previous device don't
				// stay visible; enum values with no matching control give null and are skipped.
				foreach (ImportSettingType importSettingType in Enum.GetValues(typeof(ImportSettingType)))
				{
					var control = GetImportSettingsControl(importSettingType);
					if (control != null)
						control.Visibility = Visibility.Collapsed;
				}

				// With nothing passing the filter, every control stays collapsed.
				if (count != 0)
				{
					foreach (var importSetting in Model.AvailableImportSettings)
					{
						Control control = GetImportSettingsControl(importSetting);
						if (control != null)
						{
							if (JohanssonUIMode || !_onlyJohanssonUIMode.Contains(importSetting))
								control.Visibility = Visibility.Visible;
						}
					}
				}
			}));
		}

		#region ItemControl event handlers

		void OnImportModeItemControlSelectedItemChanged(object sender, EventArgs e)
		{
			RefreshDeleteOriginalMode();
		}

		void OnImportAsModeItemControlSelectedItemChanged(object sender, EventArgs e)
		{
			RefreshImportAsMode();
		}

		#endregion ItemControl event handlers

		/// <summary>
		/// Maps a setting to its item control by looking up that control's Name; any setting type
		/// not listed in the switch gives null.
		/// </summary>
		private Control GetImportSettingsControl(ImportSettingType settingType) 
		{
			var result = default(Control);

			switch (settingType)
			{
				case ImportSettingType.ImportModeItem:
					result = this.FindName(ImportModeItemControl.Name) as Control;
					break;
				case ImportSettingType.IgnoreDuplicatesItem:
					result = this.FindName(IgnoreDuplicatesItemControl.Name) as Control;
					break;
				case ImportSettingType.ScenedetectionItem:
					result = this.FindName(ScenedetectionItemControl.Name) as Control;
					break;
				case ImportSettingType.StopAtTapeEnd:
					result = this.FindName(StopAtEndItemControl.Name) as Control;
					break;
				case ImportSettingType.Presets:
					result = this.FindName(PresetsItemControl.Name) as Control;
					break;
				case ImportSettingType.ImportAs:
					result = this.FindName(ImportAsItemControl.Name) as Control;
					break;
				case ImportSettingType.DeleteOriginal:
					result = this.FindName(DeleteOriginalItemControl.Name) as Control;
					break;
			}
			return result;
		}

		/// <summary>
		/// The sender is read as a DeviceManager for its CurrentDevice; device kinds other than the
		/// two tested keep whichever label was set last.
		/// </summary>
		void OnCurrentDeviceEndChange(object sender, EventArgs e)
		{
			var deviceManager = sender as DeviceManager;

			if (deviceManager.CurrentDevice is ControllableDevice)
			{
				StopAtEndItemControl.Content = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.StopAtTapeEnd");
			}
			else
			{
				if (deviceManager.CurrentDevice is PinnacleDevice)
				{
					StopAtEndItemControl.Content = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.StopWhenNoSignal");
				}
			}
			
			// Queued at Normal priority so it runs after the Send-priority visibility update;
			// import actions are rebuilt first so the delete-original lock sees the final
			// import-mode selection.
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
			{
				RefreshImportMode();
				RefreshDeleteOriginalMode();
				RefreshTitleAndMarkVisibility();
			}));
		}
   		#endregion UI event handlers

       /// <summary>
       /// Hides the mode heading and divider for SDigital devices or when the model offers no
       /// settings, as for a ScanForMedia device; with no current device both keep their current
       /// visibility.
       /// </summary>
       public void RefreshTitleAndMarkVisibility(Visibility visibility = Visibility.Visible)
        {
            MediaDevice mediaDevice = Model.CurrentDeviceChanger.CurrentDevice;

            if (mediaDevice != null)
            {
                if (mediaDevice.Type == DeviceType.SDigital
                    || Model.AvailableImportSettings.Count == 0)
                {
                    ModeTextBlock.Visibility = Visibility.Collapsed;
                    DividingLineBorder.Visibility = Visibility.Collapsed;
                }
                else 
                {
                    ModeTextBlock.Visibility = Visibility.Visible;
                    DividingLineBorder.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Applies only when both ImportModeItem and DeleteOriginal are offered. Watch capture
        /// forces DeleteOriginal and locks that choice; any other selection unlocks it.
        /// </summary>
        void RefreshDeleteOriginalMode()
        {
            // Also copies the import-mode selection into the model; Move selects Yes and disables
            // the delete-original choices, and any other selection, or none, enables them again.
            if (Model != null
                && Model.AvailableImportSettings.Contains(ImportSettingType.ImportModeItem)
                && Model.AvailableImportSettings.Contains(ImportSettingType.DeleteOriginal))
            {
                if (ImportModeItemControl.SelectedItem != null)
                {
                    Model.ImportModeSelectedItemName = ImportModeItemControl.SelectedItem;
                    // The selection is cast to ItemActions, so the import-mode control must hold
                    // only ItemActions values, as OnLoaded fills it.
                    if (((ItemActions)ImportModeItemControl.SelectedItem) == ItemActions.Move)
                    {
                        DeleteOriginalItemControl.SelectedItem = DeleteOriginalType.Yes;
                        DeleteOriginalItemControl.ChangeItemsState(false);
                    }
                    else
                    {
                        DeleteOriginalItemControl.ChangeItemsState(true);
                    }
                }
                else
                {
                    DeleteOriginalItemControl.ChangeItemsState(true);
                }
            }
        }

        /// <summary>
        /// Mirrors the Import-As selection into the model only when the device offers ImportAs and
        /// something is selected; otherwise the model keeps its previous value.
        /// </summary>
        void RefreshImportAsMode()
        {
            if (Model != null
                && Model.AvailableImportSettings.Contains(ImportSettingType.ImportAs)
                && ImportAsItemControl.SelectedItem != null)
            {
                Model.ImportAsModeSelectedItemName = ImportAsItemControl.SelectedItem;
            }
        }

        void RefreshImportMode()
        {
            // The two-way binding is dropped and every item disabled before recomputing, so a
            // device change starts with nothing selectable; the binding is restored below only for
            // devices with more than one action.
            BindingOperations.ClearBinding(ImportModeItemControl, BraverenItemControl.SeletectedItemProperty);
            ImportModeItemControl.ChangeItemsState(false);

            var currentDevice = Model.CurrentDeviceChanger.CurrentDevice as ImportDevice;

            if (currentDevice != null)
            {
                ImportModeItemControl.IsEnabled = true;

                // Keeps, in list order, the items the device supports; with items Copy and Move
                // and a device allowing only Copy, just Copy is kept.
                var enabledItemNames = new ObservableCollection<object>();
                foreach (var item in ImportModeItemControl.Items)
                {
                    var name = (ItemActions)item;

                    if (currentDevice.ItemActions.Contains(name))
                    {
                        enabledItemNames.Add(item);
                    }
                }

                if (enabledItemNames.Count > 0)
                {
                    // An unsupported selection, or none, is replaced by the first supported item.
                    if (ImportModeItemControl.SelectedItem != null && !enabledItemNames.Contains(ImportModeItemControl.SelectedItem))
                    {
                        ImportModeItemControl.SelectedItem = enabledItemNames[0];
                    }
                    if (ImportModeItemControl.SelectedItem == null)
                    {
                        ImportModeItemControl.SelectedItem = enabledItemNames[0];
                    }
                    ImportModeItemControl.ChangeItemsState(enabledItemNames, true);
                }

                // With several actions the selection follows the adapter's ItemAction two-way;
                // with exactly one, the adapter is set to it and the control stays unbound; with
                // none, all items stay disabled.
                if (currentDevice.ItemActions.Length > 1)
                {
                    // Make sure we are not in scan mode if we do a hot bin capture
                    if ((currentDevice as MediaDevice).Type == DeviceType.Wia &&
                        currentDevice.ItemActions.Contains(ItemActions.Move))
                        ImportControlPanelAdapter.Instance.ItemAction = ItemActions.Move;

                    // Setting this binding copies the adapter's ItemAction into the control,
                    // replacing the selection chosen above, which is why Move is pushed to the
                    // adapter first.
                    var binding = new Binding("ItemAction")
                    {
                        Mode = BindingMode.TwoWay,
                        Source = ImportControlPanelAdapter.Instance
                    };
                    this.ImportModeItemControl.SetBinding(BraverenItemControl.SeletectedItemProperty, binding);
                }
                else if (currentDevice.ItemActions.Length > 0)
                {
                    if (currentDevice.ItemActions[0] != ImportControlPanelAdapter.Instance.ItemAction)
                    {
                        ImportControlPanelAdapter.Instance.ItemAction = currentDevice.ItemActions[0];
                    }
                }

            }
            else
            {
                // A device that is not an ImportDevice, or no device, shows Move with the whole
                // control disabled.
                ImportModeItemControl.SelectedItem = ItemActions.Move;
                ImportModeItemControl.IsEnabled = false;
            }

        }
        /// <summary>
        /// Fires whenever the presets control is shown or hidden, and each time copies the
        /// adapter's capture format index into its selection.
        /// </summary>
        void OnPresentsItemVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            PresetsItemControl.SelectedIndex = ImportControlPanelAdapter.Instance.CaptureFormatIndex;
        }

        /// <summary>
        /// Each load re-subscribes and recomputes the settings before refilling the item controls;
        /// every list is cleared before it is filled, and each binding is set after its items exist
        /// so that the adapter's current value can select one of them.
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            Register(true);
            Model.UpdateImportSettings();
            ImportModeItemControl.Items.Clear();
            ImportModeItemControl.Items.Add(ItemActions.Copy);
            if (JohanssonUIMode)
                ImportModeItemControl.Items.Add(ItemActions.Move);
            // Both the control and the model start at Copy; on the first load this happens before
            // SelectedItemChanged is hooked below, so RefreshDeleteOriginalMode is not triggered.
            ImportModeItemControl.SelectedItem = Model.ImportModeSelectedItemName = ItemActions.Copy;

            DeleteOriginalItemControl.Items.Clear();
            DeleteOriginalItemControl.Items.Add(DeleteOriginalType.No);
            DeleteOriginalItemControl.Items.Add(DeleteOriginalType.Yes);
            var deleteOriginalBinding = new Binding("DeleteOriginal")
            {
                Mode = BindingMode.TwoWay,
                Source = ImportControlPanelAdapter.Instance
            };
            this.DeleteOriginalItemControl.SetBinding(BraverenItemControl.SeletectedItemProperty, deleteOriginalBinding);

            IgnoreDuplicatesItemControl.Items.Clear();
            IgnoreDuplicatesItemControl.Items.Add(IgnoreDuplicationMode.ViewAllFiles);
            IgnoreDuplicatesItemControl.Items.Add(IgnoreDuplicationMode.IgnoreDuplication);
            var ignoreDuplicationsBinding = new Binding("IgnoreDuplication")
            {
                Mode = BindingMode.TwoWay,
                Source = ImportControlPanelAdapter.Instance
            };
            this.IgnoreDuplicatesItemControl.SetBinding(BraverenItemControl.SeletectedItemProperty, ignoreDuplicationsBinding);

            StopAtEndItemControl.Items.Clear();
            StopAtEndItemControl.Items.Add(Switcher.ON);
            StopAtEndItemControl.Items.Add(Switcher.OFF);

            var stopAtTapeEndModeBinding = new Binding("StopCapturingOnSiganlEnds")
            {
                Mode = BindingMode.TwoWay,
                Source = ImportControlPanelAdapter.Instance
            };
            this.StopAtEndItemControl.SetBinding(BraverenItemControl.SeletectedItemProperty, stopAtTapeEndModeBinding);

            ImportAsItemControl.Items.Clear();
            ImportAsItemControl.Items.Add(StopMotionImportMode.AlwaysNewClip);
            ImportAsItemControl.Items.Add(StopMotionImportMode.AppendLastClip);
            ImportAsItemControl.Items.Add(StopMotionImportMode.AutoIncrementFileNameChangedSequence);

            var importModeBinding = new Binding("StopMotionImportMode")
            {
                Mode = BindingMode.TwoWay,
                Source = ImportControlPanelAdapter.Instance
            };
            this.ImportAsItemControl.SetBinding(BraverenItemControl.SeletectedItemProperty, importModeBinding);
            // Read after the binding is set, so the model receives the adapter's current
            // stop-motion mode rather than an unset selection.
            Model.ImportAsModeSelectedItemName = ImportAsItemControl.SelectedItem;

            PresetsItemControl.IsVisibleChanged += OnPresentsItemVisibleChanged;
            ImportModeItemControl.SelectedItemChanged += OnImportModeItemControlSelectedItemChanged;
            ImportAsItemControl.SelectedItemChanged += OnImportAsModeItemControlSelectedItemChanged;
        }

		/// <summary>
		/// Dropping the model subscriptions here keeps the model from holding an unloaded control;
		/// OnLoaded subscribes again.
		/// </summary>
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			Register(false);
		}

		/// <summary>
		/// CLR wrapper over FileNameViewProperty; WPF bindings and XAML use the dependency property
		/// directly, not these accessors.
		/// </summary>
		public UIElement FileNameView
		{
			get { return (UIElement)GetValue(FileNameViewProperty); }
			set { SetValue(FileNameViewProperty, value); }
		}
	}
}
