/*
 * Shows a portable device's folder tree, file browser and status. Most child controls are bound to
 * the WpdModel's SourceModel, and the date-correction control is bound to the model itself. An
 * empty state passed to ModelStateUpdate reveals the tree and browser, hooks the tree provider's
 * events and selects the root folder; any other state is only shown as status text. Deactivate
 * reverses this by stopping the folder watch, unhooking the events and showing the status preview,
 * and Refresh runs Deactivate followed by the empty-state path. Folder scan events lock the tree,
 * browser and tools until the scan finishes.
 */
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell;
using Braveren.NGStudio.EditorComponents.Import.Controls.VideoControls;
using CyriRel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Wpd
{
    public partial class WpdControl : UserControl
    {
        public WpdModel Model
        {
            get { return DataContext as WpdModel; }
        }

        ImportSourceModel SourceModel
        {
            get { return Model.SourceModel; }
        }

        public WpdControl()
        {
            InitializeComponent();

            _treeControl.DeviceDuplicationCheck = true;
            // Accepting a correction copies the control's time zone flag, correction type and
            // specific date into the model's DateCorrectionSettings.
            DateCorrectionControl.DateCorrectionAccepted += OnDateCorrectionAccepted;
        }

        private void OnDateCorrectionAccepted(object sender, EventArgs e)
        {
            // A correction accepted while no WpdModel is the DataContext is discarded.
            if (Model == null)
                return;
            Model.DateCorrectionSettings.CorrectTimeZone = DateCorrectionControl.CorrectTimeZoneValue;
            Model.DateCorrectionSettings.DateCorrectionType = 
                DateCorrectionControl.DateCorrectionType;
            Model.DateCorrectionSettings.SpecificDateTime = DateCorrectionControl.GetSpecificDateTime();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The chained assignment gives all six controls the same SourceModel, or null when the
            // DataContext is not a WpdModel.
            _statisticsControl.DataContext = _treeControl.DataContext = _browserControl.DataContext =
            _thumbnailsResizerControl.DataContext = _checkControl.DataContext =
            _mediaFilterControl.DataContext = Model == null ? null : Model.SourceModel;
            DateCorrectionControl.DataContext = Model;
        }

        public void ModelStateUpdate(string state)
        {
            // A null or empty state is the ready case; any text is treated as a status message to
            // display.
            if (string.IsNullOrEmpty(state))
            {
                // Invoke makes the caller wait until the tree is set up and the root is selected,
                // while the status branch below uses BeginInvoke and returns at once.
                Dispatcher.Invoke(() =>
                {
                    StatusLabel.Content = string.Empty;
                    _wpdStatusPreview.Visibility = Visibility.Collapsed;
                    _browserControl.Visibility = Visibility.Visible;
                    _treeControl.Visibility = Visibility.Visible;

                    // Update the tree
                    UpdateTreeView();
                    // Folder watching starts only after UpdateTreeView has given the provider to
                    // the tree control.
                    _treeControl.StartWatchSelectedFolder();

                    // Auto select the root folder
                    if (Model.TreeShellProvider != null && Model.TreeShellProvider.Root != null)
                    {
                        FolderItem rootFolder = Model.TreeShellProvider.Root;
                        if (rootFolder != null)
                        {
                            // The root is expanded, selected and made the provider's
                            // DisplayedFolder, so the tree opens on it without the user having to
                            // select it.
                            rootFolder.IsExpanded = true;
                            rootFolder.IsSelected = true;
                            Model.TreeShellProvider.DisplayedFolder = rootFolder;
                        }
                    }
                });

            }
            else
            {
                // The state is passed as the delegate's argument rather than captured.
                Dispatcher.BeginInvoke(new Action<string>(
                delegate(string deviceState)
                {
                    StatusLabel.Content = deviceState;
                }), new object[] { state });
            }
        }

        public void Deactivate()
        {
            _treeControl.StopWatchSelectedFolder();
            UnSubscribeTreeShellHelperEvents();
            
            // The status preview takes the place of the browser and tree until an empty state
            // shows them again.
            _wpdStatusPreview.Visibility = Visibility.Visible;
            _browserControl.Visibility = Visibility.Collapsed;
            _treeControl.Visibility = Visibility.Collapsed;
        }

        private void UpdateTreeView()
        {
            if (Model != null && Model.Device != null)
            {
                // Removing the handlers before adding them means repeated calls, such as one per
                // Refresh, leave each handler attached once instead of stacking duplicates.
                UnSubscribeTreeShellHelperEvents();
                SubscribeTreeShellHelperEvents();
                _treeControl.TreeShellProvider = Model.TreeShellProvider;
                DebugLog.Trace(DebugLog.WpdUser, CyriRel.DebugLog.EventLevel,
                    "Update tree view");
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

        public void Refresh()
        {
            // On the UI thread, the nested Dispatcher.Invoke in ModelStateUpdate runs inline, so
            // deactivation and the ready path both finish, in that order, before Refresh returns.
            Dispatcher.Invoke(delegate
            {
                Deactivate();
                
                ModelStateUpdate(string.Empty);
            });
        }

        void OnTreeControl_SelectedFolderChanged(string message)
        {
            // The tree's message replaces the import source view with the no-items panel.
            _browserControl.importSourceBorder.Visibility = Visibility.Hidden;
            _browserControl.noItemsBorder.Visibility = Visibility.Visible;
            _browserControl.NoItemsText = message;
        }

        void OnTreeShellHelper_SelectedFolderChanged(FolderItem item)
        {
        }

        void OnTreeShellHelper_CheckFoldersScanStarted(string message)
        {
            _statisticsControl.progressText.Text = message;
            // The tree, browser and tools stay disabled from the start of a scan until
            // CheckFoldersScanFinished re-enables them; each scanned folder only updates the
            // progress text.
            _treeControl.IsEnabled = false;
            _browserControl.IsEnabled = false;
            _toolsControl.IsEnabled = false;
        }

        void OnTreeShellHelper_CheckFolderScaned(string message)
        {
            _statisticsControl.progressText.Text = message;
        }

        void OnTreeShellHelper_CheckFoldersScanFinished(string message)
        {
            _statisticsControl.progressText.Text = message;
            _treeControl.IsEnabled = true;
            _browserControl.IsEnabled = true;
            _toolsControl.IsEnabled = true;
        }
    }
}
