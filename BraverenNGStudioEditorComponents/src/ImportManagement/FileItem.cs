using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Security.Principal;
using System.Security.AccessControl;

using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices.AssetDb;
using Braveren.NGStudio.EditorComponents.Import.ItemDuplicationManagement;
using Braveren.NGStudio.JohanssonTools;

namespace Braveren.NGStudio.EditorComponents.Import.ImportManagement
{
	/// <summary>
	/// File item.
	/// </summary>
	public class FileItem : ImportItem
	{
		#region Constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="inputPath">Input file path.</param>
		public FileItem(string inputPath, DeviceManagement.Devices.MediaDevice device, ImportSettings settings) : base(device, settings)
		{
			this._fileInfo = new FileInfo(inputPath);
			this._fileMetaData = this.GetMetaData();
			this.DuplicationContainerCheck = true;
			this.DuplicationDBCheck = true;
		}
		#endregion

		#region Properties

		/// <summary>
		/// the file info which located in local file system
		/// </summary>
		public override MediaImportFileMetaData FileMetaData
		{
			get
			{
				return this._fileMetaData;
			}
		}
		/// <summary>
		/// Get the type of the import item.
		/// </summary>
		public override ImportItemType ItemType
		{
			get { return ImportItemType.File; }
		}

		/// <summary>
		/// Get the size of the file.
		/// </summary>
		public override long Size
		{
			get
			{
				if (this._fileInfo.Exists)
				{
					return this._fileInfo.Length;
				}
				return 0;
			}
		}

		/// <summary>
		/// Get the creation time of the file.
		/// </summary>
		public override DateTime CreationTime
		{
			get { return GetFileCreationTime(_fileInfo); }
		}

		/// <summary>
		/// Get the full name of the file.
		/// </summary>
		public override string FileName
		{
			get { return _fileInfo.Name; }
		}

		public bool DuplicationContainerCheck { get; set; }
		public bool DuplicationDBCheck { get; set; }

		#endregion

		#region Function members

		/// <summary>
		/// output all the file duplication base on existing bin or container
		/// </summary>
		/// <returns></returns>
		public override bool ItemDuplicationCheck()
		{
			bool isExist = false;
			if (this.DuplicationDBCheck)
			{
				FileImportCheckResult checkResult = this._mediaImportAccess.IsFileAlreadyImported(this._fileInfo.FullName, true);
				// Only the bin and container duplicate flags count; any other flag set in the
				// result is masked out here.
				isExist = ((checkResult & FileImportCheckResult.DuplicateInBin) | (checkResult & FileImportCheckResult.DuplicateInContainer)) != FileImportCheckResult.Pass;
			}

			// When both checks are enabled, this container result is combined with the database result.
			if (this.DuplicationContainerCheck)
			{
				DeviceDuplicationContainer container = this._itemDuplicationChanger.GetDuplicationContainer(this._device);

				if (container != null)
				{
					string folder = string.Empty;
					string directoryName = Path.GetDirectoryName(this._fileInfo.FullName);
					string pathRoot = Path.GetPathRoot(directoryName);
					if (!string.IsNullOrEmpty(pathRoot))
					{
						// The drive root is stripped so the key is a root-relative folder, e.g.
						// "C:\Photos\2" becomes "Photos\2".
						folder = directoryName.Replace(pathRoot, string.Empty);
					}
					string itemIdentifier = Path.GetFileName(this._fileInfo.FullName);
					// Folder and file name must be built the same way as in
					// AddIgnoreDuplicateItem, or recorded items will not match.
					isExist = isExist || container.ItemExist(folder, itemIdentifier);
				}
			}
			return isExist;
		}

		/// <summary>
		/// Add item for ignoring import duplicated item.
		/// </summary>
		public override void AddIgnoreDuplicateItem()
		{
			string srcFilePath = this.GetSourceFilePath();
			FileInfo fileInfo = new FileInfo(srcFilePath);

			// A source that no longer exists is not recorded as imported.
			if (fileInfo.Exists)
			{
				string txtFileName = Path.GetFileName(fileInfo.FullName);
				string txtFolder = string.Empty;
				if (fileInfo.Directory != null)
				{
					DirectoryInfo di = fileInfo.Directory;
					if (di.Root != null)
					{
						txtFolder = di.FullName.Replace(di.Root.FullName, string.Empty);
					}
				}
				this._itemDuplicationChanger.AddImportedItem(this._device, txtFolder, txtFileName, this._mediaImportAccess.CurrentImportFile);
			}
		}

		/// <summary>
		/// Get Source File Path.
		/// </summary>
		/// <returns></returns>
		public override string GetSourceFilePath()
		{
			return _fileInfo.FullName;
		}

		/// <summary>
		/// Import the file.
		/// </summary>
		/// <returns>Files' post meta data.</returns>
		protected override MediaImportFilePostMetaData Import()
		{
			MediaImportFilePostMetaData metaData = new MediaImportFilePostMetaData();

			metaData.SystemTagsClassType = SystemTagsClass.ProjectBin;
			List<string> coll = new List<string>();
			coll.Add(BraverenStudio.ImportProjectBinsTag);

			metaData.Collections = coll;
			// Importing in place copies no bytes, so progress is set straight to the full file
			// length.
			SetTransferedBytesCount(_fileInfo.Length);
			return metaData;
		}

		/// <summary>
		/// Remove device item.
		/// </summary>
		protected override void RemoveDeviceItem()
		{
			try
			{
				if (File.Exists(this._fileInfo.FullName))
				{
					// Delete failures are swallowed, so a locked or read-only source stays without
					// error.
					File.Delete(this._fileInfo.FullName);
				}
			}
			catch (Exception)
			{
			}
		}

		#endregion

		#region Private func members

		private MediaImportFileMetaData GetMetaData()
		{
			MediaImportFileMetaData fileMetaData = new MediaImportFileMetaData();

			if (this._fileInfo.Exists)
			{
				fileMetaData.FileSize = this._fileInfo.Length;
			}
			else
			{
				fileMetaData.FileSize = 0;
			}
			return fileMetaData;
		}

		/// <summary>
		/// Copy the file to destination.
		/// </summary>
		/// <returns>Files' meta info.</returns>
		protected override MediaImportFilePostMetaData Copy()
		{
            MediaImportFilePostMetaData fileInfo = new MediaImportFilePostMetaData();

            string dstFile = this.GetDestinationFilePath();

            // access right test.
            // Only Windows has these access rules; elsewhere no rule denies the copy.
            System.Collections.IEnumerable accessRules = Environment.OSVersion.Platform != PlatformID.Win32NT ? new FileSystemAccessRule[0] :
                (System.Collections.IEnumerable)Directory.GetAccessControl(Path.GetDirectoryName(dstFile)).GetAccessRules(true, true, typeof(SecurityIdentifier));

            // if the dst folder is not denied accessed.
            foreach (FileSystemAccessRule rule in accessRules)
            {
                if (rule.AccessControlType == AccessControlType.Deny)
                {
                    // AccessDenied = Current Logon User.
                    if (WindowsIdentity.GetCurrent().User.Equals(rule.IdentityReference) ||
                        (
                            rule.IdentityReference.Equals(WindowsIdentity.GetCurrent().Owner)
                        )
                    )
                    {
                        // Only a deny rule that covers all Write rights for the current user or
                        // owner stops the copy before any file is created.
                        if ((rule.FileSystemRights & FileSystemRights.Write) == FileSystemRights.Write)
                        {
                            // This exception is thrown before the try block, so it reaches the
                            // caller rather than being logged.
                            throw new MediaImportException("Dst folder Access Denied: " + this._fileInfo.FullName);
                        }
                    }
                }
            }

            try
            {
                // Refresh is needed because Exists and the length are cached when the FileInfo was
                // first read.
                this._fileInfo.Refresh();

                if (this._fileInfo.Exists)
                {
                    // FileMode.Create truncates an existing destination file of the same name.
                    using (FileStream fsOut = File.Open(dstFile, FileMode.Create))
                    using (FileStream fsIn = this._fileInfo.OpenRead())
                    {
                        byte[] buffer = new byte[this.BufferSize];
                        int bytesRead = 0;
                        long bytesSum = 0;

                        do
                        {
                            //Pause if need
                            while (this.IsCanceled == false && this.IsPaused == true)
                            {
                                Thread.Sleep(20);
                            }

                            if (this.IsCanceled == false)
                            {
                                // A read shorter than the buffer ends the loop, so the last
                                // partial block finishes the copy.
                                bytesRead = fsIn.Read(buffer, 0, this.BufferSize);
                                fsOut.Write(buffer, 0, bytesRead);
                                bytesSum += bytesRead;
                                // Progress is cumulative, e.g. after three full 64 KB blocks it
                                // reports 196608 bytes.
                                this.SetTransferedBytesCount(bytesSum);
                            }

                        } while (bytesRead == this.BufferSize && this.IsCanceled == false && this.IsLowDiskSpace == false); //Break while user pressed cancel or encounted low disk space.
                    }
                }

                //Update file system times
                FileInfo dstFileInfo = new FileInfo(dstFile);
                // The source modification time is carried over to the copy; a cancelled copy gets
                // it too.
                dstFileInfo.LastWriteTimeUtc = this._fileInfo.LastWriteTimeUtc;
            }
            //UnauthorizedAccessException(Access denied) Or IOException.
            catch (Exception ex)
            {
                StringBuilder logString = new StringBuilder();
                logString.AppendFormat("ImportManagement.FileItem.Copy(): Files process exception: {0}\r\n", ex.Message);
                logString.AppendLine(ex.StackTrace);
                ResDebug.wPrintf(915u, 6u, logString.ToString());
                throw new MediaImportException("File copy failed, target: " + dstFile);
            }
            return fileInfo;
		}
		#endregion
		#region Variables

		FileInfo _fileInfo;
		MediaImportFileMetaData _fileMetaData;

		#endregion
	}
}
