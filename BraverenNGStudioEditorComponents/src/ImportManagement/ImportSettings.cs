/*
 * Holds import choices that are passed to import items; CloudDownloadItem, for one, hands its
 * instance to the ImportItem base. Each property reads and writes its own field with no
 * validation, change notification or cross-checks, so strings stay null and enums stay at their
 * zero value until a caller assigns them. Destinations come in four parallel groups, video, audio,
 * picture and project, each made of a folder, a subfolder and a SubfolderType.
 */
using Braveren.NGStudio.Api.Import.ImportManagement;

namespace Braveren.NGStudio.EditorComponents.Import.ImportManagement
{
	/// <summary>
	/// Plain holder of the user's import choices; every setting starts at its type default except
	/// IgnoreDuplicationVerification, which starts true.
	/// </summary>
	public class ImportSettings
	{
		#region Filed

		/// <summary>
		/// Each media kind keeps the same trio of folder, subfolder and SubfolderType; this class
		/// never joins them into a path, so building the final path is left to the code that reads
		/// them.
		/// </summary>
		private string _videoFolder;
		private string _videoSubfolder;
		private SubfolderType _videoSubfolderType;

		private string _audioFolder;
		private string _audioSubfolder;
		private SubfolderType _audioSubfolderType;

		private string _pictureFolder;
		private string _pictureSubfolder;
		private SubfolderType _pictureSubfolderType;

		private string _projectFolder;
		private string _projectSubfolder;
		private SubfolderType _projectSubfolderType;

		/// <summary>
		/// The file name and its two type enums are set independently; nothing here keeps them
		/// consistent, so a caller changing FilenameType should also check Filename.
		/// </summary>
		private string _fileName;
		private FilenameType _filenameType;
		private FilePrefixType _filePrefixType;

		private DateCorrectionSettings _dateCorrectionSettings;

		/// <summary>
		/// Starts at the ItemActions zero value until set; nothing here checks it against the
		/// actions a device offers, such as the single Copy of DVDBDDevice.
		/// </summary>
		private Braveren.NGStudio.Api.Import.DeviceManagement.ItemActions _itemAction;
		private DeleteOriginalType _deleteOriginalType;

		/// <summary>
		/// Tag and collection are plain strings with no lookup; null means none was set.
		/// </summary>
		private string _currentTag;
		private string _currentCollection;

		/// <summary>
		/// ImportSubfolder is separate from the four per-kind subfolders above and from the
		/// stop-motion AddProjectName option; nothing here decides which one applies.
		/// </summary>
		private string _importSubfolder;

		/// <summary>
		/// The duplication mode and the IgnoreDuplicationVerification flag are independent:
		/// changing one leaves the other as it was.
		/// </summary>
		private IgnoreDuplicationMode _ignoreDuplication;
		#endregion

		#region Presetions
		public bool IgnoreDuplicationVerification
		{
			get
			{
				return _ignoreDuplicationVerification;
			}
			set
			{
				_ignoreDuplicationVerification = value;
			}
		}
		/// <summary>
		/// Defaults to true, unlike the other settings.
		/// </summary>
		private bool _ignoreDuplicationVerification = true;
		public DateCorrectionSettings DateCorrectionSettings
		{
			get
			{
				return _dateCorrectionSettings;
			}
			set
			{
				_dateCorrectionSettings = value;
			}
		}
		public string Filename
		{
			get
			{
				return _fileName;
			}
			set
			{
				_fileName = value;
			}
		}
		public string ImportSubfolder
		{
			get
			{
				return _importSubfolder;
			}
			set
			{
				_importSubfolder = value;
			}
		}
		public FilenameType FilenameType
		{
			get
			{
				return _filenameType;
			}
			set
			{
				_filenameType = value;
			}
		}
		public FilePrefixType FilePrefixType
		{
			get
			{
				return _filePrefixType;
			}
			set
			{
				_filePrefixType = value;
			}
		}
		public string VideoFolder
		{
			get
			{
				return _videoFolder;
			}
			set
			{
				_videoFolder = value;
			}
		}
		public string VideoSubfolder
		{
			get
			{
				return _videoSubfolder;
			}
			set
			{
				_videoSubfolder = value;
			}
		}
		public SubfolderType VideoSubfolderType
		{
			get
			{
				return _videoSubfolderType;
			}
			set
			{
				_videoSubfolderType = value;
			}
		}
		public string AudioFolder
		{
			get
			{
				return _audioFolder;
			}
			set
			{
				_audioFolder = value;
			}
		}
		public string AudioSubfolder
		{
			get
			{
				return _audioSubfolder;
			}
			set
			{
				_audioSubfolder = value;
			}
		}
		public SubfolderType AudioSubfolderType
		{
			get
			{
				return _audioSubfolderType;
			}
			set
			{
				_audioSubfolderType = value;
			}
		}
		public string PictureFolder
		{
			get
			{
				return _pictureFolder;
			}
			set
			{
				_pictureFolder = value;
			}
		}
		public string PictureSubfolder
		{
			get
			{
				return _pictureSubfolder;
			}
			set
			{
				_pictureSubfolder = value;
			}
		}
		public SubfolderType PictureSubfolderType
		{
			get
			{
				return _pictureSubfolderType;
			}
			set
			{
				_pictureSubfolderType = value;
			}
		}
		public string ProjectFolder
		{
			get
			{
				return _projectFolder;
			}
			set
			{
				_projectFolder = value;
			}
		}
		public string ProjectSubfolder
		{
			get
			{
				return _projectSubfolder;
			}
			set
			{
				_projectSubfolder = value;
			}
		}
		public SubfolderType ProjectSubfolderType
		{
			get
			{
				return _projectSubfolderType;
			}
			set
			{
				_projectSubfolderType = value;
			}
		}
		public DeleteOriginalType DeleteOriginal
		{
			get
			{
				return _deleteOriginalType;
			}
			set
			{
				_deleteOriginalType = value;
			}
		}
		public Braveren.NGStudio.Api.Import.DeviceManagement.ItemActions ItemAction
		{
			get
			{
				return _itemAction;
			}
			set
			{
				_itemAction = value;
			}
		}
		public string CurrentCollection
		{
			get
			{
				return _currentCollection;
			}
			set
			{
				_currentCollection = value;
			}
		}
		public string CurrentTag
		{
			get
			{
				return _currentTag;
			}
			set
			{
				_currentTag = value;
			}
		}
		public IgnoreDuplicationMode IgnoreDuplication
		{
			get
			{
				return _ignoreDuplication;
			}
			set
			{
				_ignoreDuplication = value;
			}
		}
		/// <summary>
		/// The animation and stop-motion options are auto-properties, so they start at false, the
		/// enum's zero value, null and false until assigned.
		/// </summary>
		public bool ImportAsAnimation { get; set; }
		public Braveren.NGStudio.Api.FrameRatePreset AnimationFrameRate { get; set; }
		/// <summary>
		/// Name (without extension) of the stop-motion project the imported frames belong to.
		/// </summary>
		public string StopMotionProjectName { get; set; }
		/// <summary>
		/// Files go into a subfolder named after StopMotionProjectName.
		/// </summary>
		public bool AddProjectName { get; set; }
		#endregion
	}
}
