/*
 * Import item for a scan-for-media device. Files are imported in place through the media-import
 * access, one at a time, and nothing is copied to a destination. PerformImport handles the single
 * path given at construction. DoImportLoop walks a folder tree depth first: it imports each file,
 * then recurses into sub-folders until the item is cancelled or disk space runs low. Size is
 * measured once at construction. Pausing holds each file import until the item is resumed or
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Braveren.NGStudio.Api;
using System.Threading;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.Api.Import.DeviceManagement;

namespace Braveren.NGStudio.EditorComponents.Import.ImportManagement
{
    public class ScanForMediaItem : ImportItem
    {
        private String _mediaItemPath;
        private long _size;

        public ScanForMediaItem(ScanForMediaDevice device, String mediaItemPath, ImportSettings settings)
            : base(device, settings)
        {
            // Sets the action to Move on the settings object passed in, so every holder of that
            // settings instance sees Move.
            Settings.ItemAction = Api.Import.DeviceManagement.ItemActions.Move;
            _mediaItemPath = mediaItemPath;
            // Runs after the path is stored, because CalculateSize reads it.
            CalculateSize();
        }

        public override ImportItemType ItemType
        {
            get { return ImportItemType.ScanForMedia; }
        }

        public override string FileName
        {
            // The item has no file name of its own; the files it imports are named by their paths.
            get { return String.Empty; }
        }

        public override long Size
        {
            get { return _size; }
        }

        public override DateTime CreationTime
        {
            get { return DateTime.Now; }
        }

        public override MediaImportFileMetaData FileMetaData
        {
            get { return new MediaImportFileMetaData(); }
        }

        public override void PerformImport()
        {
            // Replaces the base flow, so no duplicate check, copy, date correction or removal of
            // the original happens for this item.
            if (IsCanceled || IsLowDiskSpace)
                return;

            if (_mediaItemPath != null)
                ImportFile(_mediaItemPath);
        }

        public override void AddIgnoreDuplicateItem()
        {
        }

        /// <summary>
        /// Hides the base Device property with the cast device. The constructor takes a
        /// ScanForMediaDevice, so the cast succeeds.
        /// </summary>
        private ScanForMediaDevice Device
        {
            get { return _device as ScanForMediaDevice; }
        }

        private void CalculateSize()
        {
            // A file the device rejects leaves the size at zero.
            if (Device.IsValidImportFile(_mediaItemPath))
            {
                MediaImportFileMetaData fileMetaData = GetFileMetaData(_mediaItemPath);
                _size += fileMetaData.FileSize;
            }
        }

        private bool DoImportLoop(string folderPath)
        {

            // A false result stops every level of the recursion, so the whole walk ends at once.
            if (IsCanceled || IsLowDiskSpace)   // need to cancel or free disk space insufficient.
                return false;                   // Recursion need break.

            // A missing, disallowed or unreadable folder returns true, so its sibling folders are
            // still scanned.
            if (!Directory.Exists(folderPath))
                return true;

            // media for NOT media.braveren folder default cam SYS_VOLUME_INFORMATION folder
            // not need to be added
            if (!Device.IsDirectoryAccessAllowed(folderPath))
                return true;

            string[] files;
            try
            {
                files = Directory.GetFiles(folderPath);
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }

            // The files of a folder are imported before any of its sub-folders is entered.
            foreach (string filePath in files)
            {
                ImportFile(filePath);
            }

            string[] folders = Directory.GetDirectories(folderPath);
            if (folders == null || folders.Length == 0)
                return true;

            foreach (string currFolderPath in folders)
            {
                if (DoImportLoop(currFolderPath) == false)
                    return false;
            }

            return true;
        }

        /// <param name="filePath">absolute path</param>
        private void ImportFile(String filePath)
        {
            // Polls every 20 ms while paused. Cancellation also ends the wait, and then nothing is
            // imported.
            while (IsCanceled == false && IsPaused)
            {
                Thread.Sleep(20);
            }

            if (!IsCanceled)
            {
                if (Device.IsValidImportFile(filePath) == false)
                    return; // skipping.

                // The meta-data holds only the file length, read again from disk here.
                MediaImportFileMetaData fileMetaData = GetFileMetaData(filePath);

                _mediaImportAccess.PrepareFileImport(filePath, fileMetaData);

                // The base Import reports this item's whole Size as progress. The line further
                // down then reports the length of this one file.
                MediaImportFilePostMetaData postMetaData = Import();

                if (!String.IsNullOrEmpty(Settings.CurrentCollection))
                    postMetaData.Collections = new List<String>(new[] { Settings.CurrentCollection });

                if (!String.IsNullOrEmpty(Settings.CurrentTag))
                    postMetaData.Tags = new List<String>(new[] { Settings.CurrentTag });

                _mediaImportAccess.ImportFile(postMetaData);

                SetTransferedBytesCount(fileMetaData.FileSize);
            }
        }

        private MediaImportFileMetaData GetFileMetaData(String filePath)
        {
            MediaImportFileMetaData metaData = new MediaImportFileMetaData();
            // FileInfo.Length throws FileNotFoundException when the file does not exist.
            FileInfo fi = new FileInfo(filePath);
            metaData.FileSize = fi.Length;
            return metaData;
        }
    }
}
