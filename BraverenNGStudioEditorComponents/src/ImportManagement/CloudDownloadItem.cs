/*
 * Imports one file of a cloud transfer job, and PerformImport polls the job while the file
 * downloads to its local path. It announces the local file to the media import access, then every
 * 200 ms refreshes status and reports progress. This continues until the item succeeds, is
 * canceled or loses its network connection. Cancellation or low disk space cancels and deactivates
 * the job. A CompletedWithError status also reports a warning and deletes the partial file. After
 * the loop, the job is deactivated only when this item is its last file.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;

using Braveren.AppFramework;
using Braveren.ULServices;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.LocalizationTools;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;

namespace Braveren.NGStudio.EditorComponents.Import.ImportManagement
{
    public class CloudDownloadItem : ImportItem
    {
        private IULSFileTransferJobQueue _transferJobQueue;
        private IULSFileTransferJob _transferJob;
        private IULSFileTransferItem _fileTransferItem;

        public CloudDownloadItem(CloudDevice device, ImportSettings settings, IULSFileTransferJobQueue transferJobQueue,
            IULSFileTransferJob transferJob, IULSFileTransferItem fileTransferItem)
            : base(device, settings)
        {
            _transferJobQueue = transferJobQueue;
            _transferJob = transferJob;
            _fileTransferItem = fileTransferItem;
        }

        public override ImportItemType ItemType => ImportItemType.File;

        public override string FileName => _fileTransferItem.FileName;

        public override long Size => (long)_fileTransferItem.TotalTransferSize;

        /// <summary>
        /// Reports the time of each read, not a stored creation time.
        /// </summary>
        public override DateTime CreationTime => DateTime.Now;

        /// <summary>
        /// Returns new, empty metadata on every read.
        /// </summary>
        public override Braveren.NGStudio.Api.MediaImportFileMetaData FileMetaData => new Braveren.NGStudio.Api.MediaImportFileMetaData();

        public override void PerformImport()
        {
            // Exits before the file is announced, so nothing is prepared for a canceled item.
            if (IsCanceled || IsLowDiskSpace)
                return;

            Braveren.NGStudio.Api.MediaImportFileMetaData fileMetaData = new Braveren.NGStudio.Api.MediaImportFileMetaData();
            fileMetaData.FileSize = (long)_fileTransferItem.TotalTransferSize;
            // The file is announced with its full transfer size before the download has finished.
            _mediaImportAccess.PrepareFileImport(_fileTransferItem.LocalFilePath, fileMetaData);

            _transferJob.UpdateTransferStatus();
            // Canceled and ErrorLostNetworkConnection end the loop without a warning and fall
            // through to the last-item check.
            while (_fileTransferItem.Status != Braveren.ULServices.FileTransferStatus.CompletedSucceessfully &&
                (_fileTransferItem.Status != FileTransferStatus.Canceled && _fileTransferItem.Status != FileTransferStatus.ErrorLostNetworkConnection))
            {
                if (IsCanceled || IsLowDiskSpace)
                {
                    CancelTransferJob(_transferJob);
                    _transferJob.Deactivate();
                    return;
                }

                // The partial local file is removed only on this error path.
                if (_fileTransferItem.Status == FileTransferStatus.CompletedWithError)
                {
                    IErrorHandler errorHandler = PublicInterface.Get<IErrorHandler>();
                    errorHandler.ReportWarning("Importer", string.IsNullOrEmpty(_fileTransferItem.ErrorReason) ? LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.ImportManagment.CloudDownloadItem.ErrorDuringDownload") : _fileTransferItem.ErrorReason, LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.ImportManagment.CloudDownloadItem.ErrorHeader"));
                    CancelTransferJob(_transferJob);
                    _transferJob.Deactivate();
                    FileUtil.SafeRemoveFile(_fileTransferItem.LocalFilePath);
                    return;
                }

                _transferJob.UpdateTransferStatus();
                _mediaImportAccess.ReportProgress((long)_fileTransferItem.CurrentTransferSize);

                System.Threading.Thread.Sleep(200);
            }

            // Count - 1u picks the last item, for example index 2 of 3. Earlier items leave the
            // job active for the items after them.
            IULSFileTransferItem lastTransferItem = _transferJob.FileTransferItemList.GetFileTransferItem(_transferJob.FileTransferItemList.Count - 1u);
            if (_fileTransferItem.LocalFilePath == lastTransferItem.LocalFilePath)
            {
                _transferJob.Deactivate();
            }
        }

        /// <summary>
        /// Cloud items keep no duplicate record.
        /// </summary>
        public override void AddIgnoreDuplicateItem()
        {
        }

        /// <summary>
        /// Requests cancellation, then polls every 100 ms until the status leaves Pausing, Running
        /// and Waiting.
        /// </summary>
        private void CancelTransferJob(IULSFileTransferJob transferJob)
        {
            transferJob.Cancel();

            for (FileTransferStatus status = transferJob.Status; status == FileTransferStatus.Pausing || status == FileTransferStatus.Running || status == FileTransferStatus.Waiting; status = transferJob.Status)
            {
                System.Threading.Thread.Sleep(100);
                transferJob.UpdateTransferStatus();
            }
        }
    }
}
