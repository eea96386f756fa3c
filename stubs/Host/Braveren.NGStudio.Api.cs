// Stand-in for the host application's API (Braveren.NGStudio.Api): the media import access of its asset database and the
// types that go with it. MediaImportAccess records the imported files in the asset database and refuses a prepared file
// that is not there. The codec activation (a licence check) stays in force: every file's codec is locked and activation
// is refused. The media library (RichLibraryModel) keeps its project bins and what it was asked to open in the editor.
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
		public bool KeepLatestImportCollection { get; set; }
		public bool SwitchToLatestImportCollection { get; set; }
		public string LatestImportCollectionName { get; set; }
		public PinnacleServices.AssetDb.SystemTagsClass SystemTagsClassType { get; set; }
		public bool IsCapture { get; set; }
	}

	public class MediaImportException : Exception
	{
		public MediaImportException(string message) : base(message)
		{
		}
	}

	/// <summary>How the editor's smart buttons put clips on the timeline.</summary>
	public enum SmartButtonModes
	{
		Overwrite,
		Ripple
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
		string TargetVideoPath { get; set; }
		string TargetVideoSubfolderPath { get; set; }
		Import.ImportManagement.SubfolderType TargetVideoSubfolderType { get; set; }
		string TargetAudioPath { get; set; }
		string TargetAudioSubfolderPath { get; set; }
		Import.ImportManagement.SubfolderType TargetAudioSubfolderType { get; set; }
		string TargetImagePath { get; set; }
		string TargetImageSubfolderPath { get; set; }
		Import.ImportManagement.SubfolderType TargetImageSubfolderType { get; set; }
		string TargetProjectPath { get; set; }
		string TargetProjectSubfolderPath { get; set; }
		Import.ImportManagement.SubfolderType TargetProjectSubfolderType { get; set; }
		string StopMotionProjectFolder { get; set; }
		string StopMotionProjectSubFolderPath { get; set; }
		Import.ImportManagement.SubfolderType StopMotionProjectSubFolderType { get; set; }
		Import.ImportManagement.ImportItemAssetType ItemAssetType { get; set; }
		void SaveChanges();
		void ResetTargetSettings();
	}

	/// <summary>The importer's settings that the host keeps without showing them in its control panel.</summary>
	public interface IImporterInvisibleControlPanelModel
	{
		double AudioVolume { get; set; }
		bool IsAudioMute { get; set; }
		bool IsAudioVolumeSpecified { get; set; }
		bool IsAudioMuteSpecified { get; set; }
		Import.ImportManagement.FilenameType FilenameType { get; set; }
		Import.ImportManagement.FilePrefixType FilePrefixType { get; set; }
		string ImportFileName { get; set; }
		string CaptureFileName { get; set; }
		string SnapshotFileName { get; set; }
		string StopMotionFileName { get; set; }
		string DvdBdFileName { get; set; }
		string CurrentTag { get; set; }
		string CurrentCollection { get; set; }
		int CaptureFormatIndex { get; set; }
		bool FirstTimeRunning { get; set; }
		bool DeleteOriginalItemShowNextTimeFlag { get; set; }
		int SceneDetectionInterval { get; set; }
		int DefaultSceneDetectionInterval { get; }
		Import.ImportManagement.ImportAsAnimationMode ImportAsAnimation { get; set; }
		FrameRatePreset AnimationFrameRate { get; set; }
		bool StopCapturingOnSiganlEnds { get; set; }
		CyriRel.CaptureMode CaptureMode { get; set; }
		CyriRel.CaptureMode DefaultCaptureMode { get; }
		Import.ImportManagement.IgnoreDuplicationMode IgnoreDuplication { get; set; }
		Import.DeviceManagement.ItemActions ItemAction { get; set; }
		Import.ImportManagement.DeleteOriginalType DeleteOriginal { get; set; }
		Import.DeviceManagement.DeviceType LastDeviceType { get; set; }
		List<string> SelectedMediaTypesList { get; set; }
		System.Windows.Rect ImportWindowLastRect { get; set; }
		string GetLastDeviceID(Import.DeviceManagement.DeviceType deviceType);
		void SetLastDeviceID(Import.DeviceManagement.DeviceType deviceType, string deviceID);
		string GetLastDeviceID(Import.ImportMode importMode);
		void SetLastDeviceID(Import.ImportMode importMode, string deviceID);
		void SerializeVideoSettings(List<string> settings);
		List<string> DeserializeVideoSettings();
		void SerializeAudioSettings(List<string> settings);
		List<string> DeserializeAudioSettings();
		void ResetFilenameSettings();
		void SaveChanges();
	}

	public static class ProjectFileTypes
	{
		/// <summary>The document class id of a disc (DVD) project.</summary>
		public const string DVDProjectFileType = "DVDProject";
		/// <summary>The extension of a packed project (the project with its media in one file).</summary>
		public const string ProjectBundleExt = ".axb";
	}

	/// <summary>The host's conversion of a disc project into a sequence project.</summary>
	public interface IConvertDVDToSequence
	{
		string SaveAsSequenceProject(string dvdProjectPath);
	}

	/// <summary>An editor of the host's desktop.</summary>
	public interface IEditor
	{
		bool IsActive { get; set; }
		void Deactivate();
	}

	/// <summary>The host's main window: its current editor, its player, and its closing.</summary>
	public interface IDesktop
	{
		IEditor CurrentEditor { get; }
		event System.ComponentModel.CancelEventHandler PreviewClosing;
		/// <summary>A feature (e.g. a codec) was activated; the value is its id.</summary>
		event Braveren.AppFramework.EventHandlerT<uint> FeatureActivated;
		void StopPlayer();
		/// <summary>Minimizes the main window (to show another program's window).</summary>
		void MinimalizeDeskTop();
	}

	/// <summary>A desktop with no editor and no player open; OnPreviewClosing asks the PreviewClosing handlers whether the
	/// main window may close.</summary>
	public class Desktop : IDesktop
	{
		public IEditor CurrentEditor { get; set; }
		public event System.ComponentModel.CancelEventHandler PreviewClosing;
		public event Braveren.AppFramework.EventHandlerT<uint> FeatureActivated;

		public void StopPlayer()
		{
		}

		public void MinimalizeDeskTop()
		{
		}

		public bool OnPreviewClosing()
		{
			System.ComponentModel.CancelEventArgs args = new System.ComponentModel.CancelEventArgs();
			PreviewClosing?.Invoke(this, args);
			return !args.Cancel;
		}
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
		void EndJob(bool isCanceled, string message, bool showResult);
		/// <summary>Ends the job of a screen capture handed over for import.</summary>
		void EndScreenCaptureJob();
		void PrepareFileImport(string filePath, MediaImportFileMetaData metaData);
		void ImportFile(MediaImportFilePostMetaData postMetaData);
		void ReportProgress(long transferredBytes);
		FileImportCheckResult IsFileAlreadyImported(string filePath, bool fullCheck);
		IEnumerable<string> GetSupportedFileExtensions(AssetImportFileType type);
		/// <summary>The collections and tags given to imported files so far.</summary>
		IEnumerable<string> AvailableCollections { get; }
		IEnumerable<string> AvailableTags { get; }
		IMediaObject GetMediaObjectForFile(string filePath);
		FileImportCheckResult IsMediaImportedFullCrcAndFileCheck(IMediaObject mediaObject);
		Braveren.PinnacleServices.IImageSource GetImageSourceForFile(string filePath);
		bool IsMediaFileFeatureLocked(string filePath);
	}

	/// <summary>A media file as the host's asset database sees it.</summary>
	public interface IMediaObject : Braveren.PinnacleServices.IQueryInterface
	{
		string FilePath { get; }
		/// <summary>The length of timed media; unassigned for a picture or an unread file.</summary>
		Braveren.PinnacleServices.MTime Duration { get; }
		/// <summary>Whether a feature (codec) the file needs is locked; activate asks the host to unlock it.</summary>
		bool IsLocked(bool activate);
	}

	/// <summary>The player of a document's timeline.</summary>
	public interface IPlayer
	{
		Braveren.PinnacleServices.MTime End { get; set; }
		void Seek(double position, bool scrub);
		void Pause();
	}

	/// <summary>The host's player model: plays the document set on it.</summary>
	public interface IBasePlayerModel : System.ComponentModel.INotifyPropertyChanged
	{
		IPlayer Player { get; }
		bool IsPlaying { get; }
		bool ForceRescaleForPreview { get; set; }
		Braveren.PinnacleServices.PlaybackQuality PlaybackQualityMode { get; set; }
		Braveren.PinnacleServices.MTime EndPos { get; set; }
		void SetDocument(Braveren.PinnacleServices.IDocument document);
		void Play();
		bool IsFullScreen { get; }
		bool EnableDoubleClick { get; set; }
		System.Windows.Input.ICommand FullScreenCommand { get; }
	}

	public enum LoopState
	{
		None
	}

	/// <summary>The transport (position, looping) of a player.</summary>
	public interface ITransportModel
	{
		LoopState LoopState { get; }
		Braveren.PinnacleServices.MTime Position { get; set; }
	}

	public interface IEditorModelManager
	{
		bool IsRecoveryMode { get; }
	}

	/// <summary>The host's media library: its project bins and the editor it opens items in.</summary>
	public interface IRichLibraryModel
	{
		void AddFilesToProjectBin(List<string> files, string projectBinName);
		void OpenItemsInEditor(List<Braveren.PinnacleServices.AssetDb.IDbObject> items, object editor, Braveren.PinnacleServices.MTime position);
	}

	/// <summary>The host's media library: the files of each project bin, and the items it was asked to open in the editor
	/// (there is no editor here to open them in).</summary>
	public class RichLibraryModel : IRichLibraryModel
	{
		public readonly Dictionary<string, List<string>> ProjectBins = new Dictionary<string, List<string>>();
		public readonly List<Braveren.PinnacleServices.AssetDb.IDbObject> ItemsOpenedInEditor = new List<Braveren.PinnacleServices.AssetDb.IDbObject>();

		public void AddFilesToProjectBin(List<string> files, string projectBinName)
		{
			List<string> bin;
			if (!ProjectBins.TryGetValue(projectBinName, out bin))
			{
				ProjectBins.Add(projectBinName, bin = new List<string>());
			}
			bin.AddRange(files.Except(bin));
		}

		public void OpenItemsInEditor(List<Braveren.PinnacleServices.AssetDb.IDbObject> items, object editor, Braveren.PinnacleServices.MTime position)
		{
			ItemsOpenedInEditor.AddRange(items);
		}
	}

	public class ImportStatusEventArgs : EventArgs
	{
	}

	public class ImportJobEndedEventArgs : EventArgs
	{
	}

	/// <summary>The host's watch on its import jobs.</summary>
	public interface IMediaImportTracker
	{
		event EventHandler<ImportStatusEventArgs> ImportJobStarted;
		event EventHandler<ImportStatusEventArgs> ImportProgressChanged;
		event EventHandler<ImportJobEndedEventArgs> ImportJobEnded;
		bool IsImportActive { get; }
	}

	/// <summary>The host's asset database as far as the importer sees it: it records the files imported into it
	/// and tells its trackers when a job starts, progresses and ends.</summary>
	public class MediaImportAccess : IMediaImportAccess, IMediaImportTracker
	{
		public MediaImportAccess() : this(new Braveren.PinnacleServices.AssetDb.AssetDatabase())
		{
		}

		public MediaImportAccess(Braveren.PinnacleServices.AssetDb.AssetDatabase assetDatabase)
		{
			AssetDatabase = assetDatabase;
		}

		/// <summary>The database the imported files are recorded in.</summary>
		public Braveren.PinnacleServices.AssetDb.AssetDatabase AssetDatabase { get; private set; }

		static readonly Dictionary<AssetImportFileType, string[]> _extensions = new Dictionary<AssetImportFileType, string[]>
		{
			{ AssetImportFileType.Video, new[] { ".avi", ".mpg", ".mpeg", ".mp4", ".mov", ".mts", ".m2ts", ".wmv", ".vob", ".mkv" } },
			{ AssetImportFileType.Audio, new[] { ".wav", ".mp3", ".wma", ".aac", ".m4a", ".ogg" } },
			{ AssetImportFileType.PictureStill, new[] { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" } },
			{ AssetImportFileType.NonMedia, new[] { ".axp", ".axs" } }
		};

		public readonly List<string> ImportedFiles = new List<string>();

		public string CurrentImportFile { get; private set; }

		public event EventHandler<ImportStatusEventArgs> ImportJobStarted;
		public event EventHandler<ImportStatusEventArgs> ImportProgressChanged;
		public event EventHandler<ImportJobEndedEventArgs> ImportJobEnded;
		public bool IsImportActive { get; private set; }

		public void BeginJob(MediaImportJobSummary summary)
		{
			IsImportActive = true;
			ImportJobStarted?.Invoke(this, new ImportStatusEventArgs());
		}

		public void EndJob()
		{
			IsImportActive = false;
			ImportJobEnded?.Invoke(this, new ImportJobEndedEventArgs());
		}

		public void EndJob(bool isCanceled, string message, bool showResult)
		{
			EndJob();
		}

		public void EndScreenCaptureJob()
		{
			EndJob();
		}

		public void PrepareFileImport(string filePath, MediaImportFileMetaData metaData)
		{
			CurrentImportFile = filePath;
		}

		/// <summary>Reads the prepared file into the database; a prepared file that is not there is refused.</summary>
		public void ImportFile(MediaImportFilePostMetaData postMetaData)
		{
			Braveren.PinnacleServices.AssetDb.DbFileRecord record = null;
			if (!AssetDatabase.ImportFile(CurrentImportFile, false, null, ref record))
			{
				throw new MediaImportException("Prepared file is missing: " + CurrentImportFile);
			}
			ImportedFiles.Add(CurrentImportFile);
			if (postMetaData != null)
			{
				_collections.AddRange((postMetaData.Collections ?? new List<string>()).Except(_collections));
				_tags.AddRange((postMetaData.Tags ?? new List<string>()).Except(_tags));
			}
		}

		readonly List<string> _collections = new List<string>();
		readonly List<string> _tags = new List<string>();

		public IEnumerable<string> AvailableCollections
		{
			get { return _collections; }
		}

		public IEnumerable<string> AvailableTags
		{
			get { return _tags; }
		}

		public void ReportProgress(long transferredBytes)
		{
			ImportProgressChanged?.Invoke(this, new ImportStatusEventArgs());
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

		/// <summary>The file type of a path by its extension; Unknown for another extension.</summary>
		public static AssetImportFileType GetFileType(string filePath)
		{
			string extension = Path.GetExtension(filePath).ToLowerInvariant();
			return _extensions.Where(e => e.Value.Contains(extension)).Select(e => e.Key).FirstOrDefault();
		}

		/// <summary>The media object of an existing file; null for a file that is not there.</summary>
		public IMediaObject GetMediaObjectForFile(string filePath)
		{
			return File.Exists(filePath) ? new MediaObject(filePath) : null;
		}

		/// <summary>DuplicateInBin when a file of the same name and bytes was imported, plus DuplicateInContainer when
		/// it was this very file.</summary>
		public FileImportCheckResult IsMediaImportedFullCrcAndFileCheck(IMediaObject mediaObject)
		{
			FileImportCheckResult result = IsFileAlreadyImported(mediaObject.FilePath, true);
			return ImportedFiles.Contains(mediaObject.FilePath) ? result | FileImportCheckResult.DuplicateInContainer : result;
		}

		/// <summary>The host's thumbnail source of a file: there is no thumbnail engine here, so none.</summary>
		public Braveren.PinnacleServices.IImageSource GetImageSourceForFile(string filePath)
		{
			return null;
		}

		/// <summary>The codec activation (a licence check): no codec is activated here, so every file is locked.</summary>
		public bool IsMediaFileFeatureLocked(string filePath)
		{
			return true;
		}

		class MediaObject : IMediaObject
		{
			public MediaObject(string filePath)
			{
				FilePath = filePath;
			}

			public string FilePath { get; private set; }

			/// <summary>No media is read here: unassigned.</summary>
			public Braveren.PinnacleServices.MTime Duration { get { return default(Braveren.PinnacleServices.MTime); } }

			/// <summary>Locked: activation is refused here.</summary>
			public bool IsLocked(bool activate)
			{
				return true;
			}

			/// <summary>No thumbnail or playback engine is behind the file here: only the media object itself answers.</summary>
			public T As<T>() where T : class
			{
				return this as T;
			}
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
		Cloud,
		MCLiveCapture,
		Wpd,
		// Sources of other editions; no detector here finds one.
		DirectoryWatcher,
		MediaBrowser,
		ExternalSearch,
		Project,
		Aaf,
		Xml
	}

	public enum ItemActions
	{
		Undefined,
		Copy,
		Move,
		Import,
		Link,
		OnlyShowResult,
		// Hand the items to the library without importing them (no device here offers it).
		Transfer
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
		BraverenConsumer,
		// The folder of the stop-motion project.
		Project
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

	/// <summary>How stop-motion frames are imported: a new clip each time, onto the last clip, or as a numbered sequence.</summary>
	public enum StopMotionImportMode
	{
		AlwaysNewClip,
		AppendLastClip,
		AutoIncrementFileNameChangedSequence
	}

	public enum DeleteOriginalType
	{
		No,
		Yes,
		Confirm
	}

	/// <summary>Whether a picture series is imported as one animation: no, yes, or when motion analysis finds one.</summary>
	public enum ImportAsAnimationMode
	{
		No,
		Yes,
		AnalyzeMotion
	}

	public enum IgnoreDuplicationMode
	{
		IgnoreDuplication,
		Autorename,
		ViewAllFiles
	}

	/// <summary>Kind of an item in the import browser. The media filter lists the first five in this order.</summary>
	public enum ImportItemAssetType
	{
		All,
		Picture,
		Audio,
		Video,
		Project,
		Unknown,
		Folder,
		BraverenMoxFiles,
		DVDBDClip
	}
}

namespace Braveren.NGStudio.Api.Import
{
	/// <summary>What the host's quick import command is given: the asset types to offer first and where the files go.</summary>
	public class ImportCommandParameters
	{
		public ICollection<uint> AssetTypes { get; set; }
		public string TargetCollection { get; set; }
		public PinnacleServices.AssetDb.SystemTagsClass SystemTagsClassType { get; set; }
	}

	/// <summary>The kind of import the host asks the importer to open with.</summary>
	public enum ImportMode
	{
		None,
		Generic,
		AnalogCapture,
		DigitalVideo,
		DigitalCamera,
		DvdBd,
		StopMotion
	}
}
