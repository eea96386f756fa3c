/*
 * Imports a file that is already on local disk from a cloud device. PerformImport moves the file
 * into a destination folder and then registers it through _mediaImportAccess, adding the current
 * collection and tag from the settings. The destination comes from the base GenerateFilePath, with
 * a per-media-type folder as fallback. If a file already exists there, the user chooses between
 * overwriting and auto-naming, and a remembered "don't ask again" answer keyed by DontAskID can
 * skip the prompt. Size and creation time are read from the source path on each access, so they no
 * longer describe the file once it has been moved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Braveren.ULServices;
using System.Windows;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;

namespace Braveren.NGStudio.EditorComponents.Import.ImportManagement
{
    public class CloudImportItem : ImportItem
    {
        /// <summary>
        /// Source path; PerformImport moves the file away from here, after which Size reads a
        /// missing file and returns 0.
        /// </summary>
        private string _fileImportPath;
        private string _fileName;
        private MediaType _fileMediaType;
        /// <summary>
        /// Key for the remembered overwrite answer; it stays null unless the caller assigns
        /// DontAskID.
        /// </summary>
        private string _dontAskID;

        public CloudImportItem(CloudDevice device, ImportSettings settings, string fileImportPath, MediaType fileMediaType)
            : base(device, settings)
        {
            _fileImportPath = fileImportPath;
            // Taken once from the source path, so FileName keeps the original name even when the
            // move auto-names the destination.
            _fileName = Path.GetFileName(_fileImportPath);
            _fileMediaType = fileMediaType;
        }
        
        #region Properties

        public override ImportItemType ItemType
        {
            get
            {
                return ImportItemType.File;
            }
        }

        public override string FileName
        {
            get
            {
                return _fileName;
            }
        }

        /// <summary>
        /// Recomputed on every read; 0 when the path is empty or the file is gone.
        /// </summary>
        public override long Size
        {
            get
            {
                return GetFileSize(_fileImportPath);
            }
        }

        public override DateTime CreationTime
        {
            get
            {
                FileInfo fileInfo = new FileInfo(_fileImportPath);
                return GetFileCreationTime(fileInfo);
            }
        }

        public override Braveren.NGStudio.Api.MediaImportFileMetaData FileMetaData
        {
            get
            {
                // Returns a new empty metadata object on each access; metadata with a real size is
                // only built inside PerformImport.
                return new Braveren.NGStudio.Api.MediaImportFileMetaData();
            }
        }

        public override void PerformImport()
        {
           // Cancellation and low disk space are checked only once, before the move; nothing is
           // rechecked afterwards.
           if(IsCanceled || IsLowDiskSpace)
               return;

            // A missing source file ends the import silently, with no error raised.
            if (String.IsNullOrEmpty(_fileImportPath) || !File.Exists(_fileImportPath))
                return;

            // The move happens before PrepareFileImport. If the move fails inside MoveFile, the
            // path is still returned, and the metadata built from it then reports size 0.
            string outputFilePath = MoveFileToCategoryFolder(_fileImportPath, _fileMediaType);

           Braveren.NGStudio.Api.MediaImportFileMetaData fileMetaData = GetFileMetaData(outputFilePath);

            _mediaImportAccess.PrepareFileImport(outputFilePath, fileMetaData);
            Braveren.NGStudio.Api.MediaImportFilePostMetaData postMetadata = Import();
            // Any collections or tags the import produced are replaced by single-item lists
            // holding the current setting.
            if (!string.IsNullOrEmpty(Settings.CurrentCollection))
                postMetadata.Collections = new List<String>(new string[] { Settings.CurrentCollection });
            if (!string.IsNullOrEmpty(Settings.CurrentTag))
                postMetadata.Tags = new List<String>(new string[] { Settings.CurrentTag });
            _mediaImportAccess.ImportFile(postMetadata);
        }

        public override void AddIgnoreDuplicateItem()
        {
            // do nothing
        }
        
        public string DontAskID
        {
            get
            {
                return _dontAskID;
            }
            set
            {
                _dontAskID = value;
            }
        }

        #endregion

        #region File Handling

        private Braveren.NGStudio.Api.MediaImportFileMetaData GetFileMetaData(string filePath)
        {
            Braveren.NGStudio.Api.MediaImportFileMetaData metaData = new Braveren.NGStudio.Api.MediaImportFileMetaData()
                                                                 {
                                                                     FileSize = GetFileSize(filePath)
                                                                 };
            return metaData;
        }

        private long GetFileSize(string filePath)
        {
            bool isFileValid = !String.IsNullOrEmpty(filePath) && File.Exists(filePath);
            if (!isFileValid)
                return 0;

            FileInfo fileInfo = new FileInfo(filePath);
            return fileInfo.Length;
        }

        private string MoveFileToCategoryFolder(string sourceFileName, MediaType fileType)
        {
            // The per-type fallback is used only when the base returns an empty path; if both are
            // empty, the path stays empty and the move fails inside MoveFile's catch.
            string destinationPath = base.GenerateFilePath(false);

            // get file path
            if (String.IsNullOrEmpty(destinationPath) && !String.IsNullOrEmpty(GetFolderByType(fileType)))
                destinationPath = Path.Combine(GetFolderByType(fileType), Path.GetFileName(sourceFileName));

            // if file is exist in target folder - autoname it
            if (File.Exists(destinationPath))
            {
                // check whether user has already checked "Do not ask again" checkbox
                MessageBoxResult overwriteFileResult = MessageBoxResult.Yes;

                MessageBoxResult dontAskAgainResult = Braveren.AppFramework.WPF.BraverenMessageBox.GetDontAskAgain(_dontAskID);
                // A stored answer is used directly and no dialog is shown.
                if (dontAskAgainResult != MessageBoxResult.None)
                {
                    overwriteFileResult = dontAskAgainResult;
                }
                else
                {
                    // Dispatcher.Invoke runs the dialog on the UI thread and blocks until it
                    // closes, so this can be called from a worker thread; the default answer is
                    // No.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        overwriteFileResult = Braveren.AppFramework.WPF.BraverenMessageBox.Show(
                            _dontAskID,
                            MessageBoxResult.No,
                            System.Windows.Application.Current.MainWindow,
                            String.Format(Braveren.LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.Cloud.CloudImportItem.OverwriteFile"), destinationPath),
                            "Importer",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question,
                            MessageBoxResult.No);
                    }));

                    // The user's answer is stored under the key only if the dialog recorded a
                    // don't-ask value for it.
                    if (Braveren.AppFramework.WPF.BraverenMessageBox.GetDontAskAgain(_dontAskID) != MessageBoxResult.None)
                    {
                        Braveren.AppFramework.WPF.BraverenMessageBox.SetDontAskAgain(_dontAskID, overwriteFileResult);
                    }
                }

                // No keeps both files by auto-naming the new one with a "({0})" suffix pattern.
                // Any other answer deletes the existing file first, because File.Move will not
                // overwrite a destination.
                if (overwriteFileResult == MessageBoxResult.No)
                {
                    destinationPath = Braveren.AppFramework.FileUtil.AutonameFile(destinationPath, "({0})");
                }
                else
                {
                    Braveren.AppFramework.FileUtil.SafeRemoveFile(destinationPath);
                }
            }

            MoveFile(sourceFileName, destinationPath);
            return destinationPath;
        }

        private string GetFolderByType(MediaType fileType)
        {
            // Starts from the video folder, so any media type not listed below also lands there;
            // FOOTAGE maps to the same folder explicitly.
            string folderPath = Settings.VideoFolder;
            switch (fileType)
            {
                case Braveren.ULServices.MediaType.PICTURE:
                    folderPath = Settings.PictureFolder;
                    break;
                case Braveren.ULServices.MediaType.AUDIO:
                    folderPath = Settings.AudioFolder;
                    break;
                case Braveren.ULServices.MediaType.PROJECT:
                    folderPath = Settings.ProjectFolder;
                    break;
                case Braveren.ULServices.MediaType.FOOTAGE:
                    folderPath = Settings.VideoFolder;
                    break;
            }
            return folderPath;
        }

        private void MoveFile(string sourceFilePath, string destinationFilePath)
        {
            try
            {
                // The target directory is created if needed; any exception from this or from the
                // move is swallowed, which leaves the file at its source.
                string filePath = Path.GetDirectoryName(destinationFilePath);
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }

                File.Move(sourceFilePath, destinationFilePath);
            }
            catch (Exception)
            {
                // we cannot do anything in this case
            }
        }
        #endregion
    }
}
