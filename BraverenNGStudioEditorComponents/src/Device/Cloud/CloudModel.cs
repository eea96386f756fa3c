/*
 * Device model for a cloud source. When the active CloudDevice's selected provider changes, it
 * creates a download file-transfer job through the cloud connector service, stores the job's
 * web-app URL and raises ProviderSelectionChanged so the view can navigate there. The view reports
 * page state back through IsPageLoaded and SetModelActionEnabled and calls StartDownloadAndImport
 * when the web session completes. GetDownloadTask reads the session result, validates the item
 * count, queues the job and wraps each item in a CloudDownloadItem. GetImportTask wraps each
 * item's local file in a CloudImportItem. Both depend on a provider having been selected, because
 * _transferJob is only created then.
 */
using System;
using System.ComponentModel;
using System.Windows;
using mshtml;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.ULServices;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Cloud
{
    class CloudModel : DeviceModel, ICloudModel
    {
        /// <summary>
        /// Shared by every CloudImportItem in one task, and reset at the start of each
        /// GetImportTask call. A "don't ask again" answer therefore holds only within a single
        /// import.
        /// </summary>
        private const string DontAskStringID = "dontaskonvoerwrite";

        private CloudDevice _device;
        private IULSFileTransferJob _transferJob;
        private IULSCloudConnector _cloudConnector;
        private string _providerURL;
        private ImportModel _importModel;
        private bool _isPageLoaded;
        private bool _modelActionEnabled;
        /// <summary>
        /// Starts as true until Activate copies the device's state.
        /// </summary>
        private bool _isInternetOnline = true;

        public CloudModel()
        {
        }

        public string ProviderURL
        {
            get { return _providerURL; }
        }

        // Updates when the web browser has loaded the web page
        public bool IsPageLoaded
        {
            get { return _isPageLoaded; }
            set
            {
                if (value != _isPageLoaded)
                {
                    _isPageLoaded = value;
                    OnPropertyChanged("IsPageLoaded");
                }
            }
        }

        public bool IsInternetOnline
        {
            get { return _isInternetOnline; }
            set
            {
                if (value != _isInternetOnline)
                {
                    _isInternetOnline = value;
                    OnPropertyChanged("IsInternetOnline");
                }
            }
        }

        public event EventHandler ProviderSelectionChanged;
        public event EventHandler StartButtonClicked; // Turn on a hook to do the auto download

        public override void Initialize(MVCInfo info)
        {
            // The root ImportModel is captured here; StartDownloadAndImport uses it to start the
            // task manager and close the import.
            _importModel = FindRootModel() as ImportModel;
            base.Initialize(info);
        }

        public override void Activate(DeviceManagement.Devices.MediaDevice device)
        {
            _device = device as CloudDevice;
            if (_device != null)
            {
                // Subscribing before the device's Activate means any selection change raised
                // during activation already reaches OnDeviceSelectedItemChanged.
                _device.SelectedItemChanged += OnDeviceSelectedItemChanged;
                _device.Activate();
                IsInternetOnline = _device.IsInternetOnline;
            }
            base.Activate(device);
        }

        public override void Deactivate()
        {
            if (_device != null)
            {
                // Only the event is unhooked; _device keeps its reference to the last device.
                _device.SelectedItemChanged -= OnDeviceSelectedItemChanged;
            }
            base.Deactivate();
        }

        public override string Description
        {
            get
            {
                return "Cloud Model";
            }
        }

        public override ImportTask GetImportTask()
        {
            // Get the import settings
            ImportSettings baseSettings = ImportControlPanelAdapter.Instance.CollectFileSystemSettings();

            // Create a task to encapsulate the import items.
            ImportTask task = new ImportTask();

            // Resetting the don't-ask state before building the items makes each import prompt
            // afresh.
            BraverenMessageBox.ResetDontAskAgain(DontAskStringID);

            // Every transfer item becomes one import item built from its local file path and file
            // type, and all items share the same base settings.
            foreach (IULSFileTransferItem transferItem in _transferJob.FileTransferItemList)
            {
                CloudImportItem importItem = new CloudImportItem(_device, baseSettings, transferItem.LocalFilePath, transferItem.FileType);
                importItem.DontAskID = DontAskStringID;
                task.Enqueue(importItem);
            }

            return task;
        }

        public override bool ModelActionEnabled
        {
            get { return _modelActionEnabled; }
        }

        public override TaskManagement.TaskMode TaskMode
        {
            get { return TaskManagement.TaskMode.DownloadAndImport; }
        }

        public override void Report(DeviceReportInformation deviceInfo)
        {
            // Reports only the device name, under the "Import" category.
            UEIPCS.UEIPAdapter.Trace("Device - " + deviceInfo._Name, "Import");
        }

        // This is my hook so that I can trigger the Start button when the Cloud Server has finished processing.
        // The event for the Shared/View page is called Complete, so any page with Complete in it's uri
        // would trigger the Start event.
        public void SimulateStartButtonClick()
        {
            if (StartButtonClicked != null)
            {
                StartButtonClicked(this, EventArgs.Empty);
            }
        }

        public void StartDownloadAndImport()
        {
            // If InitializeTask fails, the method returns without starting the task manager or
            // closing the model. On success the task manager starts and then the import model is
            // closed.
            if (_importModel.InitializeTask())
                _importModel.TaskManager.Start();
            else
                return;

            _importModel.Close();
        }

        public ImportTask GetDownloadTask()
        {
            // The item list is read only after ProcessWebSessionResult has been called on the job.
            _transferJob.ProcessWebSessionResult();
            // With no items, the user is warned and ProviderSelectionChanged is raised, which
            // makes the view reload the provider page. The method then returns null and no task
            // runs.
            if (_transferJob.FileTransferItemList.Count == 0)
            {
                BraverenMessageBox.Show(LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.Cloud.CloudModel.NoFilesForDownload"),
                                    LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.Cloud.CloudModel.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                if (ProviderSelectionChanged != null)
                {
                    ProviderSelectionChanged(this, EventArgs.Empty);
                }
                return null;
            }
            // A missing connector service yields null without any message.
            var cloudConnector = PublicInterface.Get<IULSCloudConnector>();
            if (cloudConnector == null)
                return null;
            // The count is cast to uint to compare with the connector's limit. For example, with a
            // limit of 100 and 101 items, the warning is shown with 100 filled in, the provider
            // page is reloaded and null is returned.
            if ((uint)_transferJob.FileTransferItemList.Count > cloudConnector.MaxTransferItemCount)
            {
                BraverenMessageBox.Show(String.Format(LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.Cloud.CloudModel.TooManyFilesForDownload"), cloudConnector.MaxTransferItemCount),
                                    LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.Cloud.CloudModel.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                if (ProviderSelectionChanged != null)
                {
                    ProviderSelectionChanged(this, EventArgs.Empty);
                }
                return null;
            }
            // Files download into the expanded user temp path. The job is given priority 10 before
            // it is added to the queue of the connector stored at selection time.
            _transferJob.DownloadPath = GetTempDocumentsFolder();
            IULSFileTransferJobQueue jobQueue = _cloudConnector.FileTransferJobQueue;
            _transferJob.Priority = 10;

            jobQueue.AddJob(_transferJob);

            // The transfer status is updated only after the job has been queued.
            _transferJob.UpdateTransferStatus();

            ImportSettings baseSettings = ImportControlPanelAdapter.Instance.CollectFileSystemSettings();
            ImportTask task = new ImportTask();

            foreach (IULSFileTransferItem transferItem in _transferJob.FileTransferItemList)
            {
                // Each download item receives the queue, the job and its own transfer item, so it
                // can follow that item's transfer.
                ImportItem importItem = new CloudDownloadItem(_device, baseSettings, jobQueue, _transferJob, transferItem);
                task.Enqueue(importItem);
            }

            return task;
        }

        public void SetModelActionEnabled(bool isModelEnabled)
        {
            // PropertyChanged is raised on every call, even when the value does not change.
            _modelActionEnabled = isModelEnabled;
            OnPropertyChanged("ModelActionEnabled");
        }

        #region Private Methods

        private void OnDeviceSelectedItemChanged(object sender, EventArgs e)
        {
            // Nothing happens without a device or a selected item, and the previous job and URL
            // are kept.
            if (_device == null || _device.SelectedItem == null)
            {
                return;
            }
            CloudPrviderHolder selectedProvider = _device.SelectedItem as CloudPrviderHolder;
            _cloudConnector = PublicInterface.Get<IULSCloudConnector>();
            // Each selection creates a new download job, replacing any earlier one, for the
            // selected holder's provider.
            _transferJob = _cloudConnector.CreateFileTransferJob(selectedProvider.Provider, FileTransferDirection.Download);
            // The default parameters are changed on a mutable copy, which is then assigned back as
            // the job's defaults with "hidestart" set to "true".
            IULSParameterSet parameterSet = _transferJob.DefaultParameters.CreateMutableCopy();
            parameterSet.SetParameter("hidestart", "true");
            _transferJob.DefaultParameters = parameterSet;

            _providerURL = _transferJob.WebAppUrl;

            // Raised after _providerURL is updated, so handlers navigating to ProviderURL get the
            // new provider's page.
            if (ProviderSelectionChanged != null)
            {
                ProviderSelectionChanged(this, EventArgs.Empty);
            }
        }

        private string GetTempDocumentsFolder()
        {
            var settings = PublicInterface.Get<ISettings>();
            // Expands the symbolic user-temp path through the settings service.
            return settings.ExpandSymbolicPath(@"?{UserTemp}");
        }

        #endregion
    }
}
