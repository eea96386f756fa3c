// Stand-in for the host application's API (Braveren.NGStudio.Api): the media import access of its asset database and the
// types that go with it. MediaImportAccess keeps what it was given (the imported files) and nothing else.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Braveren.NGStudio.Api
{
	[Flags]
	public enum AssetImportFileType
	{
		Unknown = 0,
		Video = 1,
		Audio = 2,
		PictureStill = 4,
		NonMedia = 8
	}

	[Flags]
	public enum FileImportCheckResult
	{
		Pass = 0,
		DuplicateInBin = 1,
		DuplicateInContainer = 2
	}

	/// <summary>Raw pixels of an item's thumbnail.</summary>
	public class FileImportImageBuffer
	{
		public int BufferSize { get; set; }
		public byte[] PixelData { get; set; }
		public int PixelWidth { get; set; }
		public int PixelHeight { get; set; }
	}

	public class MediaImportFileMetaData
	{
		public long FileSize { get; set; }
		public FileImportImageBuffer Thumbnail { get; set; }
		public bool DetectScenes { get; set; }
	}

	public class MediaImportFilePostMetaData
	{
		public List<string> Collections { get; set; }
		public List<string> Tags { get; set; }
		public PinnacleServices.AssetDb.SystemTagsClass SystemTagsClassType { get; set; }
	}

	public class MediaImportJobSummary
	{
		public int TotalFileCount { get; set; }
		public long TotalByteCount { get; set; }
		public bool AddToLatestImportCollection { get; set; }
		public bool IsCapture { get; set; }
	}

	public class MediaImportException : Exception
	{
		public MediaImportException(string message) : base(message)
		{
		}
	}

	public class FrameRatePreset
	{
		public int Rate { get; set; }
		public int Scale { get; set; }
	}

	/// <summary>The importer's settings in the host's control panel.</summary>
	public interface IImporterControlPanelModel
	{
		CyriRel.SceneDetectMethod SceneDetectMethod { get; set; }
	}

	public interface IFolderSettingsInspectorControlPanelModel
	{
		string TempDocumentsFolder { get; }
	}

	public interface IMediaImportAccess
	{
		string CurrentImportFile { get; }
		void BeginJob(MediaImportJobSummary summary);
		void EndJob();
		void PrepareFileImport(string filePath, MediaImportFileMetaData metaData);
		void ImportFile(MediaImportFilePostMetaData postMetaData);
		void ReportProgress(long transferredBytes);
		FileImportCheckResult IsFileAlreadyImported(string filePath, bool fullCheck);
		IEnumerable<string> GetSupportedFileExtensions(AssetImportFileType type);
	}

	/// <summary>The host's asset database as far as the importer sees it: it records the files imported into it.</summary>
	public class MediaImportAccess : IMediaImportAccess
	{
		static readonly Dictionary<AssetImportFileType, string[]> _extensions = new Dictionary<AssetImportFileType, string[]>
		{
			{ AssetImportFileType.Video, new[] { ".avi", ".mpg", ".mpeg", ".mp4", ".mov", ".mts", ".m2ts", ".wmv", ".vob", ".mkv" } },
			{ AssetImportFileType.Audio, new[] { ".wav", ".mp3", ".wma", ".aac", ".m4a", ".ogg" } },
			{ AssetImportFileType.PictureStill, new[] { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" } },
			{ AssetImportFileType.NonMedia, new[] { ".axp", ".axs" } }
		};

		public readonly List<string> ImportedFiles = new List<string>();

		public string CurrentImportFile { get; private set; }

		public void BeginJob(MediaImportJobSummary summary)
		{
		}

		public void EndJob()
		{
		}

		public void PrepareFileImport(string filePath, MediaImportFileMetaData metaData)
		{
			CurrentImportFile = filePath;
		}

		public void ImportFile(MediaImportFilePostMetaData postMetaData)
		{
			ImportedFiles.Add(CurrentImportFile);
		}

		public void ReportProgress(long transferredBytes)
		{
		}

		/// <summary>A file is in the bin when it was imported itself, or (full check) a file of the same name and bytes was.</summary>
		public FileImportCheckResult IsFileAlreadyImported(string filePath, bool fullCheck)
		{
			bool found = ImportedFiles.Contains(filePath) || (fullCheck && ImportedFiles.Any(imported => SameFile(imported, filePath)));
			return found ? FileImportCheckResult.DuplicateInBin : FileImportCheckResult.Pass;
		}

		static bool SameFile(string imported, string filePath)
		{
			return Path.GetFileName(imported) == Path.GetFileName(filePath) && File.Exists(imported) && File.Exists(filePath)
				&& File.ReadAllBytes(imported).SequenceEqual(File.ReadAllBytes(filePath));
		}

		public IEnumerable<string> GetSupportedFileExtensions(AssetImportFileType type)
		{
			return _extensions.Where(e => (type & e.Key) != 0).SelectMany(e => e.Value);
		}
	}
}

namespace Braveren.NGStudio.Api.Import.DeviceManagement
{
	public enum DeviceType
	{
		Unknown,
		Hdd,
		FileSystem,
		Volume,
		PinnacleCaptureArray,
		SDigital,
		Controllable,
		Webcam,
		Wia,
		DVDBD,
		GrabFrame,
		ScanForMedia,
		StopMotion,
		Cloud
	}

	public enum ItemActions
	{
		Undefined,
		Copy,
		Move,
		Import,
		Link,
		OnlyShowResult
	}
}

namespace Braveren.NGStudio.Api.Import.ImportManagement
{
	public enum SubfolderType
	{
		Root,
		Custom,
		DateDaily,
		DateMonthly,
		BraverenConsumer
	}

	public enum FilenameType
	{
		Original,
		Custom,
		CreationTimeStamp
	}

	public enum FilePrefixType
	{
		None
	}

	public enum DeleteOriginalType
	{
		No,
		Yes,
		Confirm
	}

	public enum IgnoreDuplicationMode
	{
		IgnoreDuplication,
		Autorename,
		ViewAllFiles
	}
}
