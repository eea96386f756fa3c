using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.ItemDuplicationManagement;

namespace Braveren.NGStudio.EditorComponents.Import.ImportManagement
{
	/// <summary>
	/// One item of an import task: it knows where it goes (folder by media type, sub-folder rule,
	/// name rule), copies or imports itself in place, corrects the date of the copy, records
	/// itself against duplicates and removes the original when the settings ask for it.
	/// </summary>
	public abstract class ImportItem
	{
		#region Constructor

		protected ImportItem(MediaDevice device, ImportSettings settings)
		{
			this._device = device;
			this._settings = settings;
			this._mediaImportAccess = PublicInterface.Get<IMediaImportAccess>();
			this._itemDuplicationChanger = PublicInterface.Get<IItemDuplicationChanger>();
			this._lowDiskSpaceObserver = PublicInterface.Get<ILowDiskSpaceObserver>();
		}
		#endregion

		#region Properties

		public abstract ImportItemType ItemType { get; }

		public abstract MediaImportFileMetaData FileMetaData { get; }

		public abstract long Size { get; }

		public abstract DateTime CreationTime { get; }

		public abstract string FileName { get; }

		public ImportSettings Settings
		{
			get { return this._settings; }
		}

		public MediaDevice Device
		{
			get { return this._device; }
		}

		/// <summary>
		/// The media type by the extension of the file name, as the host's asset database knows it.
		/// </summary>
		public virtual AssetImportFileType MediaType
		{
			get
			{
				string extension = Path.GetExtension(this.FileName);
				foreach (AssetImportFileType type in new[] { AssetImportFileType.Video, AssetImportFileType.Audio, AssetImportFileType.PictureStill })
				{
					if (this._mediaImportAccess != null && this._mediaImportAccess.GetSupportedFileExtensions(type).Contains(extension, StringComparer.OrdinalIgnoreCase))
					{
						return type;
					}
				}
				return AssetImportFileType.NonMedia;
			}
		}

		public bool IsCanceled
		{
			get { return this._isCanceled; }
		}

		public bool IsPaused { get; set; }

		/// <summary>
		/// True when the drive of this item's media type is too full to take it.
		/// </summary>
		public bool IsLowDiskSpace
		{
			get
			{
				ILowDiskSpaceObserver observer = this._lowDiskSpaceObserver;
				if (observer == null)
				{
					return false;
				}
				switch (this.MediaType)
				{
					case AssetImportFileType.Video:
						return observer.VideoLowDiskSpace;
					case AssetImportFileType.Audio:
						return observer.AudioLowDiskSpace;
					case AssetImportFileType.PictureStill:
						return observer.PhotoLowDiskSpace;
					default:
						return observer.ProjectLowDiskSpace;
				}
			}
		}

		protected int BufferSize
		{
			get { return CopyBufferSize; }
		}

		protected long FileSize { get; set; }

		#endregion

		#region Function members

		public virtual bool ItemDuplicationCheck()
		{
			return false;
		}

		public bool IsAlreadyImported()
		{
			return this.ItemDuplicationCheck();
		}

		public virtual void AddIgnoreDuplicateItem()
		{
		}

		public virtual string GetSourceFilePath()
		{
			return null;
		}

		/// <summary>
		/// The free path that the copy goes to: an existing file of that name gets an index "(n)".
		/// </summary>
		public virtual string GetDestinationFilePath()
		{
			string destFilePath = this.GenerateFilePath(true);
			this.IncrementFilePathIfExist(ref destFilePath);
			return destFilePath;
		}

		public void Cancel()
		{
			this._isCanceled = true;
		}

		/// <summary>
		/// Skips a duplicate when the settings ignore duplicates, copies the item (or links it in
		/// place), corrects the date of the copy, hands it to the asset database and removes the
		/// original when the settings ask for it.
		/// </summary>
		public virtual void PerformImport()
		{
			if (this.IsCanceled || this.IsLowDiskSpace)
			{
				return;
			}

			if (this._settings.IgnoreDuplication == IgnoreDuplicationMode.IgnoreDuplication && this.ItemDuplicationCheck())
			{
				return;
			}

			// Only a link imports the item where it is; every other action copies it first.
			bool copy = this._settings.ItemAction != ItemActions.Link;
			string importedFilePath = copy ? this.GetDestinationFilePath() : this.GetSourceFilePath();

			this._mediaImportAccess.PrepareFileImport(importedFilePath, this.FileMetaData);
			MediaImportFilePostMetaData postMetaData = copy ? this.Copy() : this.Import();

			if (this.IsCanceled)
			{
				// A cancelled copy is not kept.
				if (copy)
				{
					FileUtil.SafeRemoveFile(importedFilePath);
				}
				return;
			}

			if (!String.IsNullOrEmpty(this._settings.CurrentCollection))
			{
				postMetaData.Collections = new List<String>(new[] { this._settings.CurrentCollection });
			}
			if (!String.IsNullOrEmpty(this._settings.CurrentTag))
			{
				postMetaData.Tags = new List<String>(new[] { this._settings.CurrentTag });
			}

			if (copy)
			{
				this.CorrectDate(importedFilePath);
			}

			this._mediaImportAccess.ImportFile(postMetaData);
			this.AddIgnoreDuplicateItem();

			if (copy && this._settings.DeleteOriginal != DeleteOriginalType.No)
			{
				this.RemoveDeviceItem();
			}
		}

		/// <summary>
		/// Imports the item where it is: no bytes are copied.
		/// </summary>
		protected virtual MediaImportFilePostMetaData Import()
		{
			this.SetTransferedBytesCount(this.Size);
			return new MediaImportFilePostMetaData();
		}

		/// <summary>
		/// Copies the item to GetDestinationFilePath().
		/// </summary>
		protected virtual MediaImportFilePostMetaData Copy()
		{
			File.Copy(this.GetSourceFilePath(), this.GetDestinationFilePath());
			this.SetTransferedBytesCount(this.Size);
			return new MediaImportFilePostMetaData();
		}

		protected virtual void RemoveDeviceItem()
		{
		}

		/// <summary>
		/// Reports the bytes of this item copied so far.
		/// </summary>
		protected void SetTransferedBytesCount(long bytes)
		{
			if (this._mediaImportAccess != null)
			{
				this._mediaImportAccess.ReportProgress(bytes);
			}
		}

		protected DateTime GetFileCreationTime(FileInfo fileInfo)
		{
			return fileInfo.CreationTime;
		}

		/// <summary>
		/// Builds the destination: the target folder of the item's media type, its sub-folder
		/// rule, and the name rule of the settings.
		/// </summary>
		/// <param name="createFolder">Creates the destination folder when it is missing.</param>
		public string GenerateFilePath(bool createFolder)
		{
			string folder = GetMediaFilePath(this.MediaType);
			if (String.IsNullOrEmpty(folder))
			{
				return null;
			}

			if (createFolder)
			{
				Directory.CreateDirectory(folder);
			}

			string extension = Path.GetExtension(this.FileName);
			string name;
			switch (this._settings.FilenameType)
			{
				case FilenameType.Custom:
					name = String.IsNullOrEmpty(this._settings.Filename) ? this.FileName : this._settings.Filename + extension;
					break;
				case FilenameType.CreationTimeStamp:
					name = this.CreationTime.ToString("yyyy-MM-dd HH-mm-ss") + extension;
					break;
				default:
					name = this.FileName;
					break;
			}
			if (!String.IsNullOrEmpty(this.SpecifyFileName))
			{
				name = this.SpecifyFileName;
			}
			return Path.Combine(folder, name);
		}

		/// <summary>
		/// The name the file gets at its destination instead of the name rule of the settings.
		/// </summary>
		public string SpecifyFileName { get; set; }

		/// <summary>
		/// The destination folder of files of mediaType: the target folder with the sub-folder
		/// rule of the settings (under Root the import sub-folder, such as "StopMotion"; a date
		/// sub-folder is named after today), then the stop-motion project's folder when
		/// AddProjectName is set. Null when no target folder is set.
		/// </summary>
		public string GetMediaFilePath(AssetImportFileType mediaType)
		{
			string folder;
			string subfolder;
			SubfolderType subfolderType;
			switch (mediaType)
			{
				case AssetImportFileType.Video:
					folder = this._settings.VideoFolder;
					subfolder = this._settings.VideoSubfolder;
					subfolderType = this._settings.VideoSubfolderType;
					break;
				case AssetImportFileType.Audio:
					folder = this._settings.AudioFolder;
					subfolder = this._settings.AudioSubfolder;
					subfolderType = this._settings.AudioSubfolderType;
					break;
				case AssetImportFileType.PictureStill:
					folder = this._settings.PictureFolder;
					subfolder = this._settings.PictureSubfolder;
					subfolderType = this._settings.PictureSubfolderType;
					break;
				default:
					folder = this._settings.ProjectFolder;
					subfolder = this._settings.ProjectSubfolder;
					subfolderType = this._settings.ProjectSubfolderType;
					break;
			}

			if (String.IsNullOrEmpty(folder))
			{
				return null;
			}

			DateTime today = DateTime.Today;
			switch (subfolderType)
			{
				case SubfolderType.Root:
					if (!String.IsNullOrEmpty(this._settings.ImportSubfolder))
					{
						folder = Path.Combine(folder, this._settings.ImportSubfolder);
					}
					break;
				case SubfolderType.Custom:
					if (!String.IsNullOrEmpty(subfolder))
					{
						folder = Path.Combine(folder, subfolder);
					}
					break;
				case SubfolderType.DateDaily:
				case SubfolderType.BraverenConsumer:
					folder = Path.Combine(folder, String.Format("{0:d4}-{1:d2}-{2:d2}", today.Year, today.Month, today.Day));
					break;
				case SubfolderType.DateMonthly:
					folder = Path.Combine(folder, String.Format("{0:d4}-{1:d2}", today.Year, today.Month));
					break;
			}

			if (this._settings.AddProjectName && !String.IsNullOrEmpty(this._settings.StopMotionProjectName))
			{
				folder = Path.Combine(folder, this._settings.StopMotionProjectName.Trim());
			}
			return folder;
		}

		/// <summary>
		/// Gives an existing path the next free index: "a.mp4" becomes "a(1).mp4", then "a(2).mp4".
		/// </summary>
		public void IncrementFilePathIfExist(ref string filePath)
		{
			while (!String.IsNullOrEmpty(filePath) && File.Exists(filePath))
			{
				filePath = FileNameUtils.GenerateNextFileName(filePath);
			}
		}

		private void CorrectDate(string filePath)
		{
			DateCorrectionSettings dateCorrection = this._settings.DateCorrectionSettings;
			if (dateCorrection == null)
			{
				return;
			}
			switch (dateCorrection.DateCorrectionType)
			{
				case DateCorrectionType.CorrectTimeZone:
					FileDateCorrection.CorrectFileDate(filePath, this.CreationTime, dateCorrection.CorrectTimeZone);
					break;
				case DateCorrectionType.SpecificDateTime:
					FileDateCorrection.CorrectFileDate(filePath, dateCorrection.SpecificDateTime);
					break;
			}
		}

		#endregion

		#region Variables

		private const int CopyBufferSize = 64 * 1024;

		protected MediaDevice _device;
		private ImportSettings _settings;
		protected IMediaImportAccess _mediaImportAccess;
		protected IItemDuplicationChanger _itemDuplicationChanger;
		private ILowDiskSpaceObserver _lowDiskSpaceObserver;
		private bool _isCanceled;

		#endregion
	}
}
