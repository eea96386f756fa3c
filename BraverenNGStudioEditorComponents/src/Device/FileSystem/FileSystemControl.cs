/*
 * Hosts a folder-tree import browser whose DataContext is a FileSystemModel and routes that model,
 * or its SourceModel, to the child controls. Activate waits for the model's tree shell provider to
 * load; InitControl then attaches provider events and restores the remembered folder. Deactivate
 * saves the displayed folder identifiers to settings and detaches. Scan and refresh events from
 * the main provider and from each WPD model's provider disable the tree, tools and browser while
 * showing progress text, and re-enable them when finished. Handlers are added with +=, so calling
 * InitControl again without Deactivate or PrepareShutdown in between attaches each one a second
 * time.
 */
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell;
using Braveren.NGStudio.EditorComponents.Import.Device.Wpd;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using AppFramework = Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Device.FileSystem;

public partial class FileSystemControl : UserControl
{
	/// <summary>
	/// The "as" cast yields null when DataContext is not a FileSystemModel, and several members
	/// below dereference Model without checking it.
	/// </summary>
	private FileSystemModel Model => base.DataContext as FileSystemModel;

	private ImportSourceModel SourceModel => this.Model.SourceModel;

	public FileSystemControl()
	{
		ResDebug.wPrintf(997u, 0u, "FileSystemControl.Ctor START \n");
		InitializeComponent();
		_treeControl.DBDuplicationCheck = true;
		// Attached once for the control's lifetime; it is never detached, not even in
		// PrepareShutdown.
		DateCorrectionControl.DateCorrectionAccepted += OnDateCorrectionAccepted;
		ResDebug.wPrintf(997u, 0u, "FileSystemControl.Ctor END \n");
	}

	public void Activate()
	{
		ResDebug.wPrintf(997u, 0u, "FileSystemControl.Activate START\n");
		// One-shot subscription: the handler removes itself after the first load, so each Activate
		// leads to at most one InitControl call from this event. Model must already be set here.
		Model.TreeShellProviderLoaded += OnModel_TreeShellProviderLoaded;
		ResDebug.wPrintf(997u, 0u, "FileSystemControl.Activate END\n");
	}

	private void OnModel_TreeShellProviderLoaded(object sender, EventArgs e)
	{
		ResDebug.wPrintf(997u, 1u, "OnModel_TreeShellProviderLoaded START");
		InitControl();
		Model.TreeShellProviderLoaded -= OnModel_TreeShellProviderLoaded;
		ResDebug.wPrintf(997u, 1u, "OnModel_TreeShellProviderLoaded END");
	}

	public void InitControl()
	{
		FileSystemModel model = Model;
		// Returns without subscribing anything when the model or a child control is not ready yet,
		// leaving the UI in its current state.
		if (model == null || _statisticsControl == null)
		{
			return;
		}
		if (_treeControl == null)
		{
			return;
		}
		ResDebug.wPrintf(997u, 0u, "FileSystemControl.InitControl Start \n");
		SubscribeTreeShellHelperEvents();
		TreeShellProvider treeShellProvider = model.TreeShellProvider;
		_treeControl.TreeShellProvider = treeShellProvider;
		if (treeShellProvider != null)
		{
			// First tries the remembered selected and displayed folders. If that selection fails,
			// or nothing was remembered, it falls back to the first item's path with an empty
			// displayed folder.
			if (model.GetMemorizePath(out var selectedFolderPath, out var displayedFolderPath, out var firstItemSelectedFolderPath))
			{
				if (!treeShellProvider.SelectFolder(selectedFolderPath, displayedFolderPath))
				{
					treeShellProvider.SelectFolder(firstItemSelectedFolderPath, "");
				}
			}
			else
			{
				treeShellProvider.SelectFolder(firstItemSelectedFolderPath, "");
			}
			// Reached only when a provider exists; without one the tree gets a null provider and
			// the UI keeps its earlier enabled state and status text.
			_statisticsControl.cancelCheckButton.Visibility = Visibility.Collapsed;
			EnableUI(enabled: true, "");
			ResDebug.wPrintf(997u, 0u, "FileSystemControl.InitControl End \n");
		}
	}

	public void Deactivate()
	{
		ResDebug.wPrintf(997u, 0u, "FileSystemControl.Deactivate START\n");
		// When no folder is displayed these empty strings are written, which overwrites any
		// previously remembered paths.
		string value = string.Empty;
		string value2 = string.Empty;
		if (Model.TreeShellProvider != null && Model.TreeShellProvider.DisplayedFolder != null)
		{
			value = Model.TreeShellProvider.DisplayedFolder.Identifier;
			value2 = Model.TreeShellProvider.DisplayedFolder.FirstLevel.Identifier;
		}
		ISettings iSettings = PublicInterface.Get<ISettings>();
		if (iSettings != null)
		{
			iSettings.WriteSettingString("ImportBrowser", "LastDisplayedFolder", value, flush: false);
			iSettings.WriteSettingString("ImportBrowser", "LastFirstLevelDisplayedFolder", value2, flush: false);
		}
		if (Model.TreeShellProvider != null && Model.TreeShellProvider.DisplayedFolder != null)
		{
			// Folder watching is stopped only when a folder is displayed, matching the condition
			// used to read the identifiers above.
			_treeControl.StopWatchSelectedFolder();
		}
		UnSubscribeTreeShellHelperEvents();
		// Runs after unsubscribing, so clearing the source model cannot trigger a refresh through
		// OnModelRefreshed.
		Model.SourceModel.ClearAll();
		ResDebug.wPrintf(997u, 0u, "FileSystemControl.Deactivate END\n");
	}

	private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		ResDebug.wPrintf(997u, 0u, "FileSystemControl.OnDataContextChanged START\n");
		// The browsing children bind to the shared SourceModel, while the fullscreen button and
		// date correction bind to the FileSystemModel itself; when Model becomes null, every child
		// gets null.
		_statisticsControl.DataContext = Model?.SourceModel;
		_mediaFilterControl.DataContext = Model?.SourceModel;
		_checkControl.DataContext = Model?.SourceModel;
		_thumbnailsResizerControl.DataContext = Model?.SourceModel;
		_browserControl.DataContext = Model?.SourceModel;
		_treeControl.DataContext = Model?.SourceModel;
		_fullscreenBtn.DataContext = Model;
		DateCorrectionControl.DataContext = Model;
		ResDebug.wPrintf(997u, 0u, "FileSystemControl.OnDataContextChanged END\n");
	}

	public void PrepareShutdown()
	{
		if (_fullscreenBtn != null)
		{
			BindingOperations.ClearAllBindings(_fullscreenBtn);
		}
		// Must come before DataContext is cleared: unsubscribing reaches the providers through
		// Model, which returns null once DataContext is gone.
		UnSubscribeTreeShellHelperEvents();
		base.DataContext = null;
	}

	private void OnDateCorrectionAccepted(object sender, EventArgs e)
	{
		ResDebug.wPrintf(997u, 0u, "FileSystemControl.OnDateCorrectionAccepted START\n");
		if (Model != null)
		{
			// Copies the accepted dialog values into the model's settings; the acceptance is
			// dropped if no model is set.
			Model.DateCorrectionSettings.CorrectTimeZone = DateCorrectionControl.CorrectTimeZoneValue;
			Model.DateCorrectionSettings.DateCorrectionType = DateCorrectionControl.DateCorrectionType;
			Model.DateCorrectionSettings.SpecificDateTime = DateCorrectionControl.GetSpecificDateTime();
		}
		ResDebug.wPrintf(997u, 0u, "FileSystemControl.OnDateCorrectionAccepted END\n");
	}

	private void CancelCheckButton_Click(object sender, RoutedEventArgs e)
	{
		// Assumes both Model and its provider exist.
		Model.TreeShellProvider.ForceCancelCreateCheckedList();
	}

	private void SubscribeTreeShellHelperEvents()
	{
		ResDebug.wPrintf(997u, 0u, "FileSystemControl.SubscribeTreeShellHelperEvents START\n");
		if (_treeControl == null)
		{
			ResDebug.wPrintf(997u, 0u, "FileSystemControl.SubscribeTreeShellHelperEvents ->_treeControl is null");
		}
		if (Model == null)
		{
			ResDebug.wPrintf(997u, 0u, "FileSystemControl.SubscribeTreeShellHelperEvents -> Model is null");
		}
		if (Model != null && Model.TreeShellProvider == null)
		{
			ResDebug.wPrintf(997u, 0u, "FileSystemControl.SubscribeTreeShellHelperEvents -> Model.TreeShellProvider is null");
		}
		// The null checks above only log, and subscription happens only when all three are
		// present.
		if (_treeControl != null && Model != null && Model.TreeShellProvider != null)
		{
			_treeControl.SelectedFolderChanged += OnTreeControl_SelectedFolderChanged;
			Model.TreeShellProvider.SelectedFolderChanged += OnTreeShellHelper_SelectedFolderChanged;
			Model.TreeShellProvider.CheckFoldersScanStarted += OnTreeShellHelper_CheckFoldersScanStarted;
			Model.TreeShellProvider.CheckFolderScaned += OnTreeShellHelper_CheckFolderScaned;
			Model.TreeShellProvider.CheckFoldersScanFinished += OnTreeShellHelper_CheckFoldersScanFinished;
			Model.Refreshed += OnModelRefreshed;
			// Each WPD model's provider shares these handlers, so a scan on any device drives the
			// same status text and cancel button.
			foreach (WpdModel wpdModel in Model.wpdModelList)
			{
				wpdModel.TreeShellProvider.SelectedFolderChanged += OnTreeShellHelper_SelectedFolderChanged;
				wpdModel.TreeShellProvider.CheckFoldersScanStarted += OnTreeShellHelper_CheckFoldersScanStarted;
				wpdModel.TreeShellProvider.CheckFolderScaned += OnTreeShellHelper_CheckFolderScaned;
				wpdModel.TreeShellProvider.CheckFoldersScanFinished += OnTreeShellHelper_CheckFoldersScanFinished;
			}
		}
		ResDebug.wPrintf(997u, 0u, "FileSystemControl.SubscribeTreeShellHelperEvents END\n");
	}

	private void UnSubscribeTreeShellHelperEvents()
	{
		// Each part is guarded separately; removing a handler that was never attached has no
		// effect.
		if (_treeControl != null)
		{
			_treeControl.SelectedFolderChanged -= OnTreeControl_SelectedFolderChanged;
		}
		if (Model != null && Model.TreeShellProvider != null)
		{
			Model.TreeShellProvider.SelectedFolderChanged -= OnTreeShellHelper_SelectedFolderChanged;
			Model.TreeShellProvider.CheckFoldersScanStarted -= OnTreeShellHelper_CheckFoldersScanStarted;
			Model.TreeShellProvider.CheckFolderScaned -= OnTreeShellHelper_CheckFolderScaned;
			Model.TreeShellProvider.CheckFoldersScanFinished -= OnTreeShellHelper_CheckFoldersScanFinished;
			foreach (WpdModel wpdModel in Model.wpdModelList)
			{
				wpdModel.TreeShellProvider.SelectedFolderChanged -= OnTreeShellHelper_SelectedFolderChanged;
				wpdModel.TreeShellProvider.CheckFoldersScanStarted -= OnTreeShellHelper_CheckFoldersScanStarted;
				wpdModel.TreeShellProvider.CheckFolderScaned -= OnTreeShellHelper_CheckFolderScaned;
				wpdModel.TreeShellProvider.CheckFoldersScanFinished -= OnTreeShellHelper_CheckFoldersScanFinished;
			}
		}
		if (Model != null)
		{
			Model.Refreshed -= OnModelRefreshed;
		}
	}

	private void HideBrowser(string browserMessage)
	{
		_browserControl.importSourceBorder.Visibility = Visibility.Hidden;
		_browserControl.noItemsBorder.Visibility = Visibility.Visible;
		_browserControl.NoItemsText = browserMessage;
	}

	private void DisplayStatus(string message)
	{
		_statisticsControl.progressText.Text = message;
	}

	/// <summary>
	/// Sets the status text in every case, including an empty string on enable, which clears the
	/// previous message.
	/// </summary>
	private void EnableUI(bool enabled, string statusMessage)
	{
		DisplayStatus(statusMessage);
		_browserControl.IsEnabled = enabled;
		toolsControl.IsEnabled = enabled;
		_treeControl.IsEnabled = enabled;
	}

	private void OnTreeControl_SelectedFolderChanged(string message)
	{
		HideBrowser(message);
		// Records which WPD device the tree now points at, after the browser has been hidden with
		// the tree's message.
		Model.currentWpdSlectNumber = _treeControl.currentWpdDeviceNumber;
	}

	private void OnTreeShellHelper_SelectedFolderChanged(FolderItem item)
	{
		if (item != null)
		{
			ImportTopFrame.SetTreeViewHeader(item.Identifier);
		}
	}

	private void OnTreeShellHelper_CheckFoldersScanStarted(string message)
	{
		// Locks the UI for the scan and exposes cancellation through both the button and the model
		// flag; ScanFinished undoes these steps in reverse order.
		EnableUI(enabled: false, message);
		_statisticsControl.cancelCheckButton.Visibility = Visibility.Visible;
		Model.IsEnabledExecuteCancelCheckScan = true;
	}

	private void OnTreeShellHelper_CheckFolderScaned(string message)
	{
		DisplayStatus(message);
	}

	private void OnTreeShellHelper_CheckFoldersScanFinished(string message)
	{
		Model.IsEnabledExecuteCancelCheckScan = false;
		_statisticsControl.cancelCheckButton.Visibility = Visibility.Collapsed;
		EnableUI(enabled: true, message);
	}

	private void OnModelRefreshed(object sender, EventArgs e)
	{
		// Queues the work on the control's dispatcher, so the tree control is read on its UI
		// thread whichever thread raised Refreshed.
		base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
		{
			TreeShellControl treeShellControl = _treeControl.TreeShellControl;
			// A new refresher is built for each refresh, and its handlers are attached before
			// BackgroundExecute so the start event reaches this control.
			BrowserRefresh obj = new BrowserRefresh(Model.TreeShellProvider, treeShellControl);
			obj.RefreshStarted += OnRefreshStarted;
			obj.RefreshFinished += OnRefreshFinished;
			obj.BrowserUpdated += OnBrowserUpdated;
			obj.BackgroundExecute();
		});
	}

	private void OnRefreshStarted(string message)
	{
		EnableUI(enabled: false, message);
	}

	private void OnRefreshFinished(string message)
	{
		EnableUI(enabled: true, message);
	}

	private void OnBrowserUpdated(string message)
	{
		// Any browser update from a refresh hides the item area and shows the message text in its
		// place.
		HideBrowser(message);
	}

	private void OnUserControlLoaded(object sender, RoutedEventArgs e)
	{
		// Makes the surrounding import frame show its tree view as soon as this control has
		// loaded.
		ImportTopFrame.ShowTreeView = true;
	}
}
