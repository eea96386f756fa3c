/*
 * Code-behind for the WIA import screen. A status preview shows while the device is busy, and the
 * tree and browser show once it is ready. The DataContext is a WiaModel; the browser-side child
 * controls get its SourceModel, and the date correction control gets the model itself.
 * ModelStateUpdate is the entry point. Non-empty state text is queued into the status label, while
 * an empty state means ready: the tree is shown, rewired to the model's tree-shell provider, and
 * the root's first child is selected. Deactivate reverses the visibility and stops folder
 * watching, and Refresh runs Deactivate followed by the ready path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.NGStudio.EditorComponents.Import.Device.BaseControls;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems;
using CyriRel;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Wia
{
    /// <summary>
    /// Interaction logic for WiaControl.xaml
    /// </summary>
    public partial class WiaControl : UserControl
    {
        #region members
        #endregion

        #region constructor
        public WiaControl()
        {
            InitializeComponent();
            // Turns on per-record duplication checks in the tree control.
            _treeControl.DeviceDuplicationCheck = true;
            DateCorrectionControl.DateCorrectionAccepted += OnDateCorrectionAccepted;
        }

        /// <summary>
        /// Copies the three accepted date-correction values into the model; the values are dropped
        /// when no WiaModel is bound.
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

        #endregion

        #region properties
        /// <summary>
        /// Null whenever the DataContext is not a WiaModel.
        /// </summary>
        public WiaModel Model
        {
            get { return this.DataContext as WiaModel; }
        }

        /// <summary>
        /// Has no null check, so it may only be read while Model is set.
        /// </summary>
        private ImportSourceModel SourceModel
        {
            get { return Model.SourceModel; }
        }
        #endregion

        #region methods
        #region general
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A chained assignment gives all six controls the same SourceModel, or null when no
            // WiaModel is bound.
            _treeControl.DataContext = _browserControl.DataContext = _thumbnailsResizerControl.DataContext = _checkControl.DataContext = _mediaFilterControl.DataContext = _statisticsControl.DataContext = (Model == null) ? null : Model.SourceModel;
            DateCorrectionControl.DataContext = Model;
        }

        /// <summary>
        /// An empty or null state uses Dispatcher.Invoke, which blocks the caller until the UI work
        /// finishes. Other states use BeginInvoke, which only queues the label update.
        /// </summary>
        public void ModelStateUpdate(string state)
        {
            if (string.IsNullOrEmpty(state))
            {
                this.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            StatusLabel.Content = string.Empty;
                            _wiaStatusPreview.Visibility = Visibility.Collapsed;
                            _browserControl.Visibility = System.Windows.Visibility.Visible;
                            _treeControl.Visibility = System.Windows.Visibility.Visible;

                            // Runs before StartWatchSelectedFolder, so the tree already holds the
                            // current provider when watching begins.
                            UpdateTreeView();

                            _treeControl.StartWatchSelectedFolder();

                            // With the WIA provider the root's only child is the device's drive
                            // node, so that node becomes both selected and displayed.
                            if(Model.TreeShellProvider != null && Model.TreeShellProvider.Root != null)
                            {
                                FolderItem itemRoot = Model.TreeShellProvider.Root;
                                if (itemRoot.Children.Count > 0)
                                {
                                    itemRoot.IsExpanded = true;
                                    FolderItem nextFolder = itemRoot.Children[0];
                                    nextFolder.IsSelected = true;
                                    Model.TreeShellProvider.DisplayedFolder = nextFolder;
                                }
                            }
                        }
                ));
            }
            else
            {
                // The state is passed as an argument so the queued delegate uses the value given
                // at call time.
                this.Dispatcher.BeginInvoke(new Action<string>((deviceState) =>
                {
                    StatusLabel.Content = deviceState;
                }), state);
            }
        }

        /// <summary>
        /// Hides the tree and browser again and detaches the provider handlers; Refresh relies on
        /// this before showing them anew.
        /// </summary>
        public void Deactivate()
        {
            _treeControl.StopWatchSelectedFolder();
            UnSubscribeTreeShellHelperEvents();

            _wiaStatusPreview.Visibility = Visibility.Visible;
            _browserControl.Visibility = System.Windows.Visibility.Collapsed;
            _treeControl.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Unsubscribes before subscribing, so repeated ready updates never attach a handler twice;
        /// removing a handler that was never added is harmless.
        /// </summary>
        private void UpdateTreeView()
        {
            if (Model != null && Model.Device != null)
            {
                UnSubscribeTreeShellHelperEvents();
                SubscribeTreeShellHelperEvents();
                _treeControl.TreeShellProvider = Model.TreeShellProvider;

                DebugLog.Trace(DebugLog.WiaUser, CyriRel.DebugLog.EventLevel, "Update tree view");
            }
        }

        private void SubscribeTreeShellHelperEvents()
        {
            _treeControl.SelectedFolderChanged += OnTreeControl_SelectedFolderChanged;

            if (Model != null && Model.TreeShellProvider != null)
            {
                Model.TreeShellProvider.SelectedFolderChanged += OnTreeShellHelper_SelectedFolderChanged;
                Model.TreeShellProvider.CheckFoldersScanStarted += OnTreeShellHelper_CheckFoldersScanStarted;
                Model.TreeShellProvider.CheckFolderScaned += OnTreeShellHelper_CheckFolderScaned;
                Model.TreeShellProvider.CheckFoldersScanFinished += OnTreeShellHelper_CheckFoldersScanFinished;
            }
        }

        /// <summary>
        /// Detaches only from the provider Model holds now, so it must run before Model switches to
        /// another provider.
        /// </summary>
        private void UnSubscribeTreeShellHelperEvents()
        {
            _treeControl.SelectedFolderChanged -= OnTreeControl_SelectedFolderChanged;

            if (Model != null && Model.TreeShellProvider != null)
            {
                Model.TreeShellProvider.SelectedFolderChanged -= OnTreeShellHelper_SelectedFolderChanged;
                Model.TreeShellProvider.CheckFoldersScanStarted -= OnTreeShellHelper_CheckFoldersScanStarted;
                Model.TreeShellProvider.CheckFolderScaned -= OnTreeShellHelper_CheckFolderScaned;
                Model.TreeShellProvider.CheckFoldersScanFinished -= OnTreeShellHelper_CheckFoldersScanFinished;
            }
        }
        #endregion#
        #region import
        
        /// <summary>
        /// Runs the same ready path as an empty device state.
        /// </summary>
        public void Refresh()
        {
            this.Deactivate();
            this.ModelStateUpdate(string.Empty);
        }
        #endregion
        #endregion

        /// <summary>
        /// Hides the source panel and shows the message in the browser's no-items panel.
        /// </summary>
        private void OnTreeControl_SelectedFolderChanged(string message)
        {
            _browserControl.importSourceBorder.Visibility = System.Windows.Visibility.Hidden;

            _browserControl.noItemsBorder.Visibility = System.Windows.Visibility.Visible;
            _browserControl.NoItemsText = message;
        }

        private void OnTreeShellHelper_SelectedFolderChanged(FolderItem item)
        {
        }

        /// <summary>
        /// Disables the tree, browser and tools for the whole scan; only the finished event enables
        /// them again.
        /// </summary>
        private void OnTreeShellHelper_CheckFoldersScanStarted(string message)
        {
            _statisticsControl.progressText.Text = message;
            _treeControl.IsEnabled = false;
            _browserControl.IsEnabled = false;
            _toolsControl.IsEnabled = false;
        }

        private void OnTreeShellHelper_CheckFolderScaned(string message)
        {
            _statisticsControl.progressText.Text = message;
        }


        private void OnTreeShellHelper_CheckFoldersScanFinished(string message)
        {
            _statisticsControl.progressText.Text = message;
            _treeControl.IsEnabled = true;
            _browserControl.IsEnabled = true;
            _toolsControl.IsEnabled = true;
        }
    }
}
