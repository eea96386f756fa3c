/*
 * Drives the import screen for a hard-drive device, with an HDDDeviceModel as its DataContext.
 * When the DataContext changes, the model's SourceModel is handed to every child browsing control
 * and the model itself to the date-correction control. The view calls Activate, Deactivate and
 * Refresh, which attach and detach this control's handlers on the model's TreeShellProvider and
 * start or stop folder watching. Between the provider's scan-started and scan-finished events, the
 * tree, browser and tools are disabled, the cancel button is shown, and each scanned-folder
 * message goes to the statistics text.
 */
namespace Braveren.NGStudio.EditorComponents.Import.Device.HDDDevice
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using Braveren.NGStudio.EditorComponents.Import.Browser;
    using Braveren.NGStudio.EditorComponents.Import.Browser.Controls;
    using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell;
    using Braveren.NGStudio.EditorComponents.Import.Controls.DateCorrection;
    using Braveren.AppFramework;

    /// <summary>
    /// Interaction logic for HDDDeviceControl.xaml
    /// </summary>
    public partial class HDDDeviceControl : UserControl
    {
        /// <summary>
        /// Yields null when the DataContext is not an HDDDeviceModel, so callers that dereference
        /// it (SourceModel, Activate, Deactivate) need a model to be bound.
        /// </summary>
        private HDDDeviceModel Model
        {
            get { return this.DataContext as HDDDeviceModel; }
        }

        private ImportSourceModel SourceModel
        {
            get { return Model.SourceModel; }
        }

        public HDDDeviceControl()
        {
            this.InitializeComponent();

            _treeControl.DBDuplicationCheck = true;
            // Wired once here, so every accepted date correction is written into whichever model
            // is bound at that moment.
            this.DateCorrectionControl.DateCorrectionAccepted += this.OnDateCorrectionAccepted;
        }

        /// <summary>
        /// Copies the time zone, correction type and specific date from the control into the
        /// model's DateCorrectionSettings. HDDDeviceModel.GetImportTask puts that settings object
        /// into the next import task's settings. Nothing is stored while no model is bound.
        /// </summary>
        private void OnDateCorrectionAccepted(object sender, EventArgs e)
        {
            if (this.Model != null)
            {
                this.Model.DateCorrectionSettings.CorrectTimeZone = this.DateCorrectionControl.CorrectTimeZoneValue;
                this.Model.DateCorrectionSettings.DateCorrectionType = this.DateCorrectionControl.DateCorrectionType;
                this.Model.DateCorrectionSettings.SpecificDateTime = this.DateCorrectionControl.GetSpecificDateTime();
            }
        }
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The chained assignment gives all six children the same SourceModel, or null when the
            // new DataContext is not an HDDDeviceModel.
            _treeControl.DataContext = _browserControl.DataContext =
            _thumbnailsResizerControl.DataContext = _checkControl.DataContext =
            _mediaFilterControl.DataContext = _statisticsControl.DataContext = Model == null ? null : Model.SourceModel;
            this.DateCorrectionControl.DataContext = this.Model;

            // Clears whatever selection the newly bound model's source still holds, so checked
            // items never carry over into a fresh binding.
            if (Model != null)
                Model.SourceModel.ClearAll();
        }

        private void TreeControl_SelectedFolderChanged(string str)
        {
            _browserControl.importSourceBorder.Visibility = Visibility.Hidden;
            _browserControl.noItemsBorder.Visibility = Visibility.Visible;
            _browserControl.NoItemsText = str;
        }

        /// <summary>
        /// Removing the handlers before adding them keeps repeated activations from attaching each
        /// handler twice; removing a handler that was never added does nothing. Nothing is wired
        /// until the model has a device.
        /// </summary>
        private void UpdateTreeView()
        {
            if ((Model != null) && (Model.Device != null))
            {
                UnSubscribeTreeShellHelperEvents();
                SubscribeTreeShellHelperEvents();
                _treeControl.TreeShellProvider = Model.TreeShellProvider;
            }
        }

        /// <summary>
        /// Wires the tree first so the provider events raised by SelectFolder already reach this
        /// control, then selects the model's default folder and starts watching it.
        /// </summary>
        public void Activate()
        {
            UpdateTreeView();
            Model.TreeShellProvider.SelectFolder(Model.DefaultSelectedFolderPath, "");
            _treeControl.StartWatchSelectedFolder();
            _statisticsControl.cancelCheckButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Undoes Activate in reverse and clears the checked items, so a later Activate starts from
        /// an empty selection.
        /// </summary>
        public void Deactivate()
        {
            _treeControl.StopWatchSelectedFolder();
            this.UnSubscribeTreeShellHelperEvents();

            Model.SourceModel.ClearAll();
        }

        /// <summary>
        /// Re-runs the full cycle: the selection is cleared, handlers are re-attached and the
        /// default folder is selected again.
        /// </summary>
        public void Refresh()
        {
            this.Deactivate();
            this.Activate();
        }

        private void SubscribeTreeShellHelperEvents()
        {
            _treeControl.SelectedFolderChanged += OnTreeControl_SelectedFolderChanged;
            Model.TreeShellProvider.SelectedFolderChanged += OnTreeShellHelper_SelectedFolderChanged;
            Model.TreeShellProvider.CheckFoldersScanStarted += OnTreeShellHelper_CheckFoldersScanStarted;
            Model.TreeShellProvider.CheckFolderScaned += OnTreeShellHelper_CheckFolderScaned;
            Model.TreeShellProvider.CheckFoldersScanFinished += OnTreeShellHelper_CheckFoldersScanFinished;
        }

        private void UnSubscribeTreeShellHelperEvents()
        {
            _treeControl.SelectedFolderChanged -= OnTreeControl_SelectedFolderChanged;
            Model.TreeShellProvider.SelectedFolderChanged -= OnTreeShellHelper_SelectedFolderChanged;
            Model.TreeShellProvider.CheckFoldersScanStarted -= OnTreeShellHelper_CheckFoldersScanStarted;
            Model.TreeShellProvider.CheckFolderScaned -= OnTreeShellHelper_CheckFolderScaned;
            Model.TreeShellProvider.CheckFoldersScanFinished -= OnTreeShellHelper_CheckFoldersScanFinished;
        }

        private void OnTreeControl_SelectedFolderChanged(string message)
        {
            _browserControl.importSourceBorder.Visibility = Visibility.Hidden;
            _browserControl.noItemsBorder.Visibility = Visibility.Visible;

            _browserControl.NoItemsText = message;
        }

        /// <summary>
        /// Null items leave the header unchanged.
        /// </summary>
        private void OnTreeShellHelper_SelectedFolderChanged(FolderItem item)
        {
            if (item != null)
                ImportTopFrame.SetTreeViewHeader(item.Identifier);
        }

        /// <summary>
        /// Locks the tree, browser and tools for the whole scan, so the selection cannot change
        /// while it runs. Setting IsEnabledExecuteCancelCheckScan lets the model's cancel command
        /// run.
        /// </summary>
        private void OnTreeShellHelper_CheckFoldersScanStarted(string message)
        {
            _statisticsControl.progressText.Text = message;
            _treeControl.IsEnabled = false;
            _browserControl.IsEnabled = false;
            toolsControl.IsEnabled = false;

            _statisticsControl.cancelCheckButton.Visibility = Visibility.Visible;
            Model.IsEnabledExecuteCancelCheckScan = true;
        }

        private void OnTreeShellHelper_CheckFolderScaned(string message)
        {
            _statisticsControl.progressText.Text = message;
        }

        /// <summary>
        /// Reverses every change made when the scan started and shows the final message.
        /// </summary>
        private void OnTreeShellHelper_CheckFoldersScanFinished(string message)
        {
            Model.IsEnabledExecuteCancelCheckScan = false;
            _statisticsControl.cancelCheckButton.Visibility = Visibility.Collapsed;
            _statisticsControl.progressText.Text = message;
            _treeControl.IsEnabled = true;
            _browserControl.IsEnabled = true;
            toolsControl.IsEnabled = true;
        }
    }
}
