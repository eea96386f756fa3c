/*
 * Shows a folder tree for choosing where to scan for media, driven by the ScanForMediaModel found
 * in the control's DataContext. Activate fills the tree, attaches handlers to the model's tree
 * provider and to each WPD model's provider, and reselects the folder remembered from the last
 * session. Deactivate saves that folder through ISettings, detaches the handlers and clears the
 * source model, so the two are meant to be called in pairs. While a check scan or refresh runs,
 * the handlers lock the tree and show progress text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Braveren.NGStudio.EditorComponents.Import.Device.Wpd;
using System.Windows.Threading;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Device.ScanForMedia
{
    /// <summary>
    /// Interaction logic for ScanForMediaControl.xaml
    /// </summary>
    public partial class ScanForMediaControl : UserControl
    {
        public ScanForMediaControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised both for a checkbox click in the tree and when the main provider reports a new
        /// last checked folder.
        /// </summary>
        public event EventHandler TreeCheckBoxClicked;
        /// <summary>
        /// Identifier of the last displayed folder, with empty meaning none; an in-memory value
        /// from an earlier Deactivate takes precedence over the stored setting.
        /// </summary>
        private string _memorizePath = string.Empty;

        public void Activate()
        {
            _treeControl.DataContext = Model.TreeShellProvider.GetFolderList();
            _treeControl.moreButton.Visibility = Visibility.Collapsed;

            // Unsubscribing before subscribing keeps repeated Activate calls from attaching the
            // same handlers twice.
            UpdateTreeView();

            // Settings are read only when nothing is held in memory, for example on the first
            // activation of this instance.
            if (_memorizePath.Equals(string.Empty))
            {
                ISettings setting = PublicInterface.Get<ISettings>();
                if (setting != null)
                {
                    _memorizePath = setting.ReadSettingString("ImportBrowser", "LastScanForMediaDisplayedFolder", "");
                }
            }

            if (!(_memorizePath.Equals(string.Empty)))
            {
                Model.TreeShellProvider.SelectFolder(_memorizePath, "");
            }

            // The cancel button stays hidden until a check scan start event shows it.
            this.cancelCheckButton.Visibility = Visibility.Collapsed;          
        }

        public void Deactivate()
        {
            // If any link in the chain is missing, the empty string is remembered and also written
            // to settings, so the next Activate has nothing to restore.
            if (Model == null || Model.TreeShellProvider == null ||
                Model.TreeShellProvider.DisplayedFolder == null)
            {
                _memorizePath = string.Empty;
            }
            else
            {
                _memorizePath = Model.TreeShellProvider.DisplayedFolder.Identifier;
            }

            ISettings setting = PublicInterface.Get<ISettings>();
            if (setting != null)
            {
                setting.WriteSettingString("ImportBrowser", "LastScanForMediaDisplayedFolder", _memorizePath, false);
            }

            // Detaching here stops provider and Refreshed events from updating this control once
            // it is inactive.
            UnSubscribeTreeShellHelperEvents();

            Model.SourceModel.ClearAll();
        }


        #region Private Methods

        /// <summary>
        /// Null whenever the DataContext is not a ScanForMediaModel, which is why most callers
        /// check it first.
        /// </summary>
        private ScanForMediaModel Model
        {
            get
            {
                return this.DataContext as ScanForMediaModel;
            }
        }

        private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // The source model gets this control's Dispatcher only once; a dispatcher already set
            // is never replaced by a later DataContext change.
            if (Model != null && Model.SourceModel.UiDispatcher == null)
            {
                Model.SourceModel.UiDispatcher = Dispatcher;
            }
        }

        private void UpdateTreeView()
        {
            if (Model != null)
            {
                UnSubscribeTreeShellHelperEvents();

                SubscribeTreeShellHelperEvents();
            }
        }

        private void SubscribeTreeShellHelperEvents()
        {
            if (Model == null || Model.TreeShellProvider == null)
            {
                return;
            }

            // The main provider gets five handlers plus the model's Refreshed event.
            Model.TreeShellProvider.SelectedFolderChanged += OnTreeShellHelper_SelectedFolderChanged;
            Model.TreeShellProvider.LastCheckedFolderChanged += OnTreeShellHelper_LastCheckedFolderChanged;
            Model.TreeShellProvider.CheckFoldersScanStarted += OnTreeShellHelper_CheckFoldersScanStarted;
            Model.TreeShellProvider.CheckFolderScaned += OnTreeShellHelper_CheckFolderScaned;
            Model.TreeShellProvider.CheckFoldersScanFinished += OnTreeShellHelper_CheckFoldersScanFinished;

            Model.Refreshed += OnModelRefreshed;

            // Each WPD provider gets four handlers; LastCheckedFolderChanged is not attached for
            // them, so only the main provider raises TreeCheckBoxClicked by this route.
            foreach (WpdModel wpdModel in Model.wpdModelList)
            {
                wpdModel.TreeShellProvider.SelectedFolderChanged += OnTreeShellHelper_SelectedFolderChanged;
                wpdModel.TreeShellProvider.CheckFoldersScanStarted += OnTreeShellHelper_CheckFoldersScanStarted;
                wpdModel.TreeShellProvider.CheckFolderScaned += OnTreeShellHelper_CheckFolderScaned;
                wpdModel.TreeShellProvider.CheckFoldersScanFinished += OnTreeShellHelper_CheckFoldersScanFinished;
            }
        }

        /// <summary>
        /// Mirrors SubscribeTreeShellHelperEvents handler for handler; removing a handler that was
        /// never attached has no effect on a C# event.
        /// </summary>
        private void UnSubscribeTreeShellHelperEvents()
        {
            if (Model == null || Model.TreeShellProvider == null)
            {
                return;
            }

            Model.TreeShellProvider.SelectedFolderChanged -= OnTreeShellHelper_SelectedFolderChanged;
            Model.TreeShellProvider.LastCheckedFolderChanged -= OnTreeShellHelper_LastCheckedFolderChanged;
            Model.TreeShellProvider.CheckFoldersScanStarted -= OnTreeShellHelper_CheckFoldersScanStarted;
            Model.TreeShellProvider.CheckFolderScaned -= OnTreeShellHelper_CheckFolderScaned;
            Model.TreeShellProvider.CheckFoldersScanFinished -= OnTreeShellHelper_CheckFoldersScanFinished;

            Model.Refreshed -= OnModelRefreshed;

            foreach (WpdModel wpdModel in Model.wpdModelList)
            {
                wpdModel.TreeShellProvider.SelectedFolderChanged -= OnTreeShellHelper_SelectedFolderChanged;
                wpdModel.TreeShellProvider.CheckFoldersScanStarted -= OnTreeShellHelper_CheckFoldersScanStarted;
                wpdModel.TreeShellProvider.CheckFolderScaned -= OnTreeShellHelper_CheckFolderScaned;
                wpdModel.TreeShellProvider.CheckFoldersScanFinished -= OnTreeShellHelper_CheckFoldersScanFinished;
            }
        }

        #endregion


        #region Event Handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        private void OnTreeCheckBoxClicked(object sender, RoutedEventArgs e)
        {
            if(TreeCheckBoxClicked != null)
                TreeCheckBoxClicked(this, EventArgs.Empty);
        }

        private void OnModelRefreshed(object sender, EventArgs e)
        {
            // The refresh is queued on the control's Dispatcher at Normal priority, so the handler
            // returns at once and the BrowserRefresh is built on the UI thread whichever thread
            // raised Refreshed.
            Dispatcher.BeginInvoke(((System.Threading.ThreadStart)(() =>
            {
                TreeShellControl control = this._treeControl;
                BrowserRefresh refresh = new BrowserRefresh(Model.TreeShellProvider, control);
                // Start disables the tree and shows its message; finish enables it again with the
                // final message.
                refresh.RefreshStarted += new EventHandlerT<string>(OnRefreshStarted);
                refresh.RefreshFinished += new EventHandlerT<string>(OnRefreshFinished);
                refresh.BackgroundExecute();
            })), System.Windows.Threading.DispatcherPriority.Normal);
        }

        private void OnRefreshStarted(string message)
        {
            EnableUI(false, message);
        }

        private void OnRefreshFinished(string message)
        {
            EnableUI(true, message);
        }

        /// <summary>
        /// Only the tree and the status text change here; the cancel button is left as it is,
        /// unlike in the check-scan handlers.
        /// </summary>
        private void EnableUI(bool enabled, string statusMessage)
        {
            _scanningProgressTextBlock.Text = statusMessage;
            _treeControl.IsEnabled = enabled;
        }

        private void OnTreeShellHelper_SelectedFolderChanged(FolderItem item)
        {
            // A null item is ignored, so the header keeps showing the previous folder.
            if (item != null)
            {
                ImportTopFrame.SetTreeViewHeader(item.Identifier);
            }
        }

        private void OnTreeShellHelper_LastCheckedFolderChanged(FolderItem item)
        {
            if (TreeCheckBoxClicked != null)
                TreeCheckBoxClicked(this, EventArgs.Empty);
        }

        /// <summary>
        /// A check scan locks the tree, shows the cancel button and sets the model flag that
        /// enables the cancel command; the finish handler undoes all three.
        /// </summary>
        private void OnTreeShellHelper_CheckFoldersScanStarted(string message)
        {
            _scanningProgressTextBlock.Text = message;
            _treeControl.IsEnabled = false;
            cancelCheckButton.Visibility = Visibility.Visible;
            Model.IsEnabledExecuteCancelCheckScan = true;
        }

        /// <summary>
        /// Per-folder progress only updates the status text; the tree stays disabled until the
        /// finish event.
        /// </summary>
        private void OnTreeShellHelper_CheckFolderScaned(string message)
        {
            _scanningProgressTextBlock.Text = message;
        }

        private void OnTreeShellHelper_CheckFoldersScanFinished(string message)
        {
            Model.IsEnabledExecuteCancelCheckScan = false;
            cancelCheckButton.Visibility = Visibility.Collapsed;
            _scanningProgressTextBlock.Text = message;
            _treeControl.IsEnabled = true;
        }


        
        #endregion
    }
}
