using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell;
using Braveren.NGStudio.EditorComponents.Import.Device.BaseControls;
using Braveren.NGStudio.EditorComponents.Import.Browser.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Braveren.NGStudio.EditorComponents.Import.Device.MCLiveCapture
{
	/// <summary>
	/// Interaction logic for MCLiveCaptureControl.xaml
	/// </summary>
	///
	public partial class MCLiveCaptureControl : UserControl
	{
        private MCLiveCaptureModel Model
		{
			get { return DataContext as MCLiveCaptureModel; }
		}

        private ImportSourceModel SourceModel
        {
            get { return Model.SourceModel; }
        }
		
		public MCLiveCaptureControl()
		{
			InitializeComponent();
			// Enables the duplication check on the tree before any provider is attached.
			_treeControl.DBDuplicationCheck = true;

            DateCorrectionControl.DateCorrectionAccepted += OnDateCorrectionAccepted;
		}
        #region Activation

		/// <summary>
		/// Wait for the model's tree shell provider to be loaded before initializing the control
		/// </summary>
		public void Activate()
		{
			// Initialisation is deferred until the provider is loaded, because InitControl returns
			// early without one.
			Model.TreeShellProviderLoaded += OnModel_TreeShellProviderLoaded;
		}

        private void OnModel_TreeShellProviderLoaded(object sender, EventArgs e)
        {
            InitControl();
            // Unsubscribing after the first call makes the initialisation run once per activation;
            // a later reload of the provider will not re-run InitControl unless Activate is called
            // again.
            Model.TreeShellProviderLoaded -= OnModel_TreeShellProviderLoaded;
        }

        #endregion

		/// <summary>
		/// Init the TreeShellControl and download panel with with default information
		/// </summary>
		public void InitControl()
		{
			var model = Model;
			if (model == null || _statisticsControl == null)
			{
				return;
			}
			
			if (_treeControl == null)
			{
				return;
			}
			
			// Handlers are attached before the provider is assigned and a folder is selected, so
			// the selection and scan events raised by SelectFolder already reach this control.
			SubscribeTreeShellHelperEvents();

			var helper = model.TreeShellProvider;
            _treeControl.TreeShellProvider = helper;

            // Without a provider no folder can be selected and the UI stays in its current enabled
            // state.
            if (helper == null)
            {
                return;
            }

			// Restore the memorised folder first; if it cannot be selected, or nothing was
			// memorised, fall back to the default folder with an empty first-level identifier.
			if (model.GetMemorizePath(out var m_folderIdentifier, out var m_firstLevelFolderIdentifier, out var m_defaultfolderIdentifier))
			{
				if (!helper.SelectFolder(m_folderIdentifier, m_firstLevelFolderIdentifier))
				{
					helper.SelectFolder(m_defaultfolderIdentifier, string.Empty);
				}
			}
			else
			{
				helper.SelectFolder(m_defaultfolderIdentifier, string.Empty);
			}
			
            // Starts hidden; only a scan start makes it visible.
            _statisticsControl.cancelCheckButton.Visibility = Visibility.Collapsed;
			// enable the UI
			EnableUI(true, string.Empty);
		}

		#region Deactivation

		/// <summary>
		/// Called when the Activable object becomes no more active.
		/// </summary>
		public void Deactivate()
		{
            string displayedFolderIdentifier = string.Empty;
            string m_firstLevelFolderIdentifier = string.Empty;
            // Empty strings are written when no folder is displayed, which clears the memorised
            // path for the next activation.
            if (Model.TreeShellProvider.DisplayedFolder != null)
            {
                displayedFolderIdentifier = Model.TreeShellProvider.DisplayedFolder.Identifier;
                // Assumes every displayed folder has a non-null FirstLevel.
                m_firstLevelFolderIdentifier = Model.TreeShellProvider.DisplayedFolder.FirstLevel.Identifier;
            }

            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings != null)
            {
                settings.WriteSettingString("ImportBrowser", "LastDisplayedFolder", displayedFolderIdentifier, false);
                settings.WriteSettingString("ImportBrowser", "LastFirstLevelDisplayedFolder", m_firstLevelFolderIdentifier, false);
            }

            // Watching is only stopped when a folder is displayed, matching the case where one was
            // selected.
            if (Model.TreeShellProvider.DisplayedFolder != null)
            {
                _treeControl.StopWatchSelectedFolder();
            }

			UnSubscribeTreeShellHelperEvents();
			// Clearing happens after unsubscribing so that no tree shell event updates the browser
			// while the source model is emptied.
			Model.SourceModel.ClearAll();
		}
		#endregion

        #region Dependancy Properties

        /// <summary>
        /// Called when changing source content manually, used to detect navigation to another view
        /// </summary>
        private void OnDataContextChanged(object sender,
            DependencyPropertyChangedEventArgs e)
        {
            // Child controls bind to the source model, while the fullscreen button and date
            // correction bind to the capture model itself; all become null when the data context
            // is cleared.
            _treeControl.DataContext = _browserControl.DataContext =
            _thumbnailsResizerControl.DataContext = _checkControl.DataContext =
            _mediaFilterControl.DataContext = _statisticsControl.DataContext =
                (Model == null ? null : Model.SourceModel);

            _fullscreenBtn.DataContext = Model;
            DateCorrectionControl.DataContext = Model;
        }
        #endregion

        #region Shutdown

        /// <summary>
        /// Shutdown the UI to prepare to close the app
        /// </summary>
        public void PrepareShutdown()
        {
            if (_fullscreenBtn != null)
            {
                // Bindings are cleared before the data context is set to null so the button does
                // not re-evaluate them against a missing model.
                BindingOperations.ClearAllBindings(_fullscreenBtn);
            }
            UnSubscribeTreeShellHelperEvents();
            DataContext = null;
        }
        #endregion

        #region private UI implementation
        /// <summary>
        /// Copies the accepted choices into the model's date correction settings; ignored when no
        /// model is attached.
        /// </summary>
        private void OnDateCorrectionAccepted(object sender, EventArgs e)
        {
            if (Model != null)
            {
                Model.DateCorrectionSettings.CorrectTimeZone = DateCorrectionControl.CorrectTimeZoneValue;
                Model.DateCorrectionSettings.DateCorrectionType = DateCorrectionControl.DateCorrectionType;
                Model.DateCorrectionSettings.SpecificDateTime = DateCorrectionControl.GetSpecificDateTime();
            }
        }

        /// <summary>
        /// Assumes a model with a provider is attached while the cancel button is visible.
        /// </summary>
        private void CancelCheckButton_Click(object sender, RoutedEventArgs e)
        {
            Model.TreeShellProvider.ForceCancelCreateCheckedList();
        }

        private void SubscribeTreeShellHelperEvents()
        {
            // Subscription is skipped entirely if any part is missing, so the unsubscribe below
            // guards each source separately.
            if (_treeControl != null && Model != null && Model.TreeShellProvider != null)
            {
                _treeControl.SelectedFolderChanged += OnTreeControl_SelectedFolderChanged;
                Model.TreeShellProvider.SelectedFolderChanged += OnTreeShellHelper_SelectedFolderChanged;
                Model.TreeShellProvider.CheckFoldersScanStarted += OnTreeShellHelper_CheckFoldersScanStarted;
                Model.TreeShellProvider.CheckFolderScaned += OnTreeShellHelper_CheckFolderScaned;
                Model.TreeShellProvider.CheckFoldersScanFinished += OnTreeShellHelper_CheckFoldersScanFinished;
                Model.Refreshed += OnModelRefreshed;
            }
        }

        private void UnSubscribeTreeShellHelperEvents()
        {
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
            }

            if (Model != null)
            {
                Model.Refreshed -= OnModelRefreshed;
            }
        }

        /// <summary>
        /// Hide the Browser and show a message, usually when browsing, parsing folder or refrshing browser
        /// </summary>
        /// <param name="browserMessage">The message to display</param>
        private void HideBrowser(string browserMessage)
        {
            _browserControl.importSourceBorder.Visibility = Visibility.Hidden;
            _browserControl.noItemsBorder.Visibility = Visibility.Visible;
            _browserControl.NoItemsText = browserMessage;
        }

        /// <summary>
        /// Display message in the status bar under the browser
        /// </summary>
        /// <param name="message">The message to display</param>
        private void DisplayStatus(string message)
        {
            _statisticsControl.progressText.Text = message;
        }

        /// <summary>
        /// Enable or disable the browser, tools and tree, usually when browsing, parsing folder or refrshing browser
        /// </summary>
        /// <param name="enabled">False if the controls should be disabled</param>
        /// <param name="statusMessage">The message to display in the status bar</param>
        private void EnableUI(bool enabled, string statusMessage)
        {

            DisplayStatus(statusMessage);
			// The same flag drives the browser, the tools and the tree together so the user cannot
			// navigate during a scan or a refresh.
			_browserControl.IsEnabled = 
            toolsControl.IsEnabled = 
            _treeControl.IsEnabled = enabled;
        }

		/// <summary>
		/// Called when treeview selection has changed
		/// </summary>
		/// <param name="message"></param>
		private void OnTreeControl_SelectedFolderChanged(string message)
		{
			// update the browser while waiting for model result
			HideBrowser(message);

		}
		
		/// <summary>
		/// Called when the display Folder has successfully changed.
		/// </summary>
		/// <param name="item">The new FolderItem display selected</param>
		private void OnTreeShellHelper_SelectedFolderChanged(FolderItem item)
		{
			// A null item leaves the current header unchanged.
			if (item == null)
				return;
			
			// update the header display in the top frame
			ImportTopFrame.SetTreeViewHeader(item.Identifier );						
		}
		
		/// <summary>
		/// Called when check scan folders is starting
		/// </summary>
		/// <param name="message">The Message</param>
		private void OnTreeShellHelper_CheckFoldersScanStarted(string message)
		{
				// While a scan runs the UI is disabled and the cancel button is the only way to
				// stop it.
				EnableUI(false, message);
            _statisticsControl.cancelCheckButton.Visibility = Visibility.Visible;
			// The model flag and the button visibility are set together here and cleared together
			// when the scan finishes.
			Model.IsEnabledExecuteCancelCheckScan = true;
		}
        
		/// <summary>
		/// Called when check scan folders details has changed
		/// </summary>
		/// <param name="message">The Message</param>
		private void OnTreeShellHelper_CheckFolderScaned(string message)
		{
				DisplayStatus(message);
		}
        
		/// <summary>
		/// Called when check scan folders is finished
		/// </summary>
		/// <param name="message">The Message</param>
		private void OnTreeShellHelper_CheckFoldersScanFinished(string message)
		{
			// Hides the cancel button before re-enabling the UI so it is never shown on an idle
			// screen.
			Model.IsEnabledExecuteCancelCheckScan = false;
            _statisticsControl.cancelCheckButton.Visibility = Visibility.Collapsed;
			EnableUI(true, message);
		}
		
		/// <summary>
		/// Called after the folder has been updated from the helper event folderupdated. Use it to refresh browser
		/// </summary>
		private void OnModelRefreshed(object sender, EventArgs e)
		{
			this.Dispatcher.BeginInvoke(
				System.Windows.Threading.DispatcherPriority.Normal, 
				new System.Threading.ThreadStart ( () =>
                {
                	TreeShellControl treeShellControl = _treeControl.TreeShellControl;
                    // A new BrowserRefresh is built on every refresh and its handlers are never
                    // detached here, so each refresh stays subscribed to this control until it is
                    // collected.
                    BrowserRefresh browserRefresh = new BrowserRefresh(Model.TreeShellProvider, treeShellControl);
                    browserRefresh.RefreshStarted += OnRefreshStarted;
                    browserRefresh.RefreshFinished += OnRefreshFinished;
                    browserRefresh.BrowserUpdated += OnBrowserUpdated;
                    browserRefresh.BackgroundExecute();
				}));
		}

		/// <summary>
		/// Refresh start and finish mirror the scan handlers: disable the UI on start, enable it
		/// again on finish.
		/// </summary>
		private void OnRefreshStarted(string message)
		{
			EnableUI(false, message);
		}
		
		private void OnRefreshFinished(string message)
		{
			EnableUI(true, message);
		}
						
        private void OnBrowserUpdated(string message)
        {
			HideBrowser(message);
        }
        
        private void OnUserControlLoaded(object sender, RoutedEventArgs e)
        {
        	ImportTopFrame.ShowTreeView = true;
        }
        #endregion
        
        /// <summary>
        /// Refresh the tree with the latest data context
        /// </summary>
        public void RefreshTree()
        {
            _treeControl.TreeShellControl.NotifyDataContextChange();
        }

	}
}
