// Stand-in for the host's control-panel models (Braveren.NGStudio.EditorComponents.ControlPanelComponents): the
// importer's visible and invisible settings. Values live in the model; SaveChanges keeps the current values as the
// saved ones (what the host would read again at the next start). A stored audio volume or mute is marked specified.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.CyriRel;
using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.Api.Import.ImportManagement;

namespace Braveren.NGStudio.EditorComponents.ControlPanelComponents
{
	/// <summary>A control-panel model: named values that raise PropertyChanged when they change.</summary>
	public class InspectorControlPanelModel : INotifyPropertyChanged
	{
		readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>The values as they were at the last SaveChanges.</summary>
		public Dictionary<string, object> SavedValues { get; private set; } = new Dictionary<string, object>();

		protected T Get<T>(T defaultValue = default(T), [CallerMemberName] string name = null)
		{
			object value;
			return _values.TryGetValue(name, out value) ? (T)value : defaultValue;
		}

		protected void Set<T>(T value, [CallerMemberName] string name = null)
		{
			object old;
			if (_values.TryGetValue(name, out old) && Equals(old, value))
				return;
			_values[name] = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		protected void Reset(params string[] names)
		{
			foreach (string name in names)
				if (_values.Remove(name))
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		public void SaveChanges()
		{
			SavedValues = new Dictionary<string, object>(_values);
		}
	}

	public class ImporterControlPanelModel : InspectorControlPanelModel, IImporterControlPanelModel
	{
		public SceneDetectMethod SceneDetectMethod { get { return Get<SceneDetectMethod>(); } set { Set(value); } }
		public string TargetVideoPath { get { return Get<string>(); } set { Set(value); } }
		public string TargetVideoSubfolderPath { get { return Get<string>(); } set { Set(value); } }
		public SubfolderType TargetVideoSubfolderType { get { return Get<SubfolderType>(); } set { Set(value); } }
		public string TargetAudioPath { get { return Get<string>(); } set { Set(value); } }
		public string TargetAudioSubfolderPath { get { return Get<string>(); } set { Set(value); } }
		public SubfolderType TargetAudioSubfolderType { get { return Get<SubfolderType>(); } set { Set(value); } }
		public string TargetImagePath { get { return Get<string>(); } set { Set(value); } }
		public string TargetImageSubfolderPath { get { return Get<string>(); } set { Set(value); } }
		public SubfolderType TargetImageSubfolderType { get { return Get<SubfolderType>(); } set { Set(value); } }
		public string TargetProjectPath { get { return Get<string>(); } set { Set(value); } }
		public string TargetProjectSubfolderPath { get { return Get<string>(); } set { Set(value); } }
		public SubfolderType TargetProjectSubfolderType { get { return Get<SubfolderType>(); } set { Set(value); } }
		public string StopMotionProjectFolder { get { return Get<string>(); } set { Set(value); } }
		public string StopMotionProjectSubFolderPath { get { return Get<string>(); } set { Set(value); } }
		public SubfolderType StopMotionProjectSubFolderType { get { return Get<SubfolderType>(); } set { Set(value); } }
		public ImportItemAssetType ItemAssetType { get { return Get<ImportItemAssetType>(); } set { Set(value); } }

		public void ResetTargetSettings()
		{
			Reset("TargetVideoPath", "TargetVideoSubfolderPath", "TargetVideoSubfolderType", "TargetAudioPath", "TargetAudioSubfolderPath",
				"TargetAudioSubfolderType", "TargetImagePath", "TargetImageSubfolderPath", "TargetImageSubfolderType", "TargetProjectPath",
				"TargetProjectSubfolderPath", "TargetProjectSubfolderType");
		}
	}

	public class ImporterInvisibleControlPanelModel : InspectorControlPanelModel, IImporterInvisibleControlPanelModel
	{
		readonly Dictionary<string, string> _lastDeviceIDs = new Dictionary<string, string>();

		public double AudioVolume { get { return Get<double>(); } set { Set(value); IsAudioVolumeSpecified = true; } }
		public bool IsAudioMute { get { return Get<bool>(); } set { Set(value); IsAudioMuteSpecified = true; } }
		public bool IsAudioVolumeSpecified { get { return Get<bool>(); } set { Set(value); } }
		public bool IsAudioMuteSpecified { get { return Get<bool>(); } set { Set(value); } }
		public FilenameType FilenameType { get { return Get<FilenameType>(); } set { Set(value); } }
		public FilePrefixType FilePrefixType { get { return Get<FilePrefixType>(); } set { Set(value); } }
		public string ImportFileName { get { return Get(string.Empty); } set { Set(value); } }
		public string CaptureFileName { get { return Get(string.Empty); } set { Set(value); } }
		public string SnapshotFileName { get { return Get(string.Empty); } set { Set(value); } }
		public string StopMotionFileName { get { return Get(string.Empty); } set { Set(value); } }
		public string DvdBdFileName { get { return Get(string.Empty); } set { Set(value); } }
		public string CurrentTag { get { return Get<string>(); } set { Set(value); } }
		public string CurrentCollection { get { return Get<string>(); } set { Set(value); } }
		public int CaptureFormatIndex { get { return Get<int>(); } set { Set(value); } }
		/// <summary>True until the settings have been saved once (or the importer says otherwise).</summary>
		public bool FirstTimeRunning { get { return Get(SavedValues.Count == 0); } set { Set(value); } }
		public bool DeleteOriginalItemShowNextTimeFlag { get { return Get<bool>(); } set { Set(value); } }
		public int SceneDetectionInterval { get { return Get<int>(); } set { Set(value); } }
		public int DefaultSceneDetectionInterval { get { return default(int); } }
		public ImportAsAnimationMode ImportAsAnimation { get { return Get<ImportAsAnimationMode>(); } set { Set(value); } }
		public FrameRatePreset AnimationFrameRate { get { return Get<FrameRatePreset>(); } set { Set(value); } }
		public bool StopCapturingOnSiganlEnds { get { return Get<bool>(); } set { Set(value); } }
		public CaptureMode CaptureMode { get { return Get<CaptureMode>(); } set { Set(value); } }
		public CaptureMode DefaultCaptureMode { get { return default(CaptureMode); } }
		public IgnoreDuplicationMode IgnoreDuplication { get { return Get<IgnoreDuplicationMode>(); } set { Set(value); } }
		public ItemActions ItemAction { get { return Get<ItemActions>(); } set { Set(value); } }
		public DeleteOriginalType DeleteOriginal { get { return Get<DeleteOriginalType>(); } set { Set(value); } }
		public DeviceType LastDeviceType { get { return Get<DeviceType>(); } set { Set(value); } }
		public List<string> SelectedMediaTypesList { get { return Get(new List<string>()); } set { Set(value); } }
		public Rect ImportWindowLastRect { get { return Get<Rect>(); } set { Set(value); } }

		public string GetLastDeviceID(DeviceType deviceType) { return LastDeviceID("type:" + deviceType); }
		public void SetLastDeviceID(DeviceType deviceType, string deviceID) { _lastDeviceIDs["type:" + deviceType] = deviceID; }
		public string GetLastDeviceID(ImportMode importMode) { return LastDeviceID("mode:" + importMode); }
		public void SetLastDeviceID(ImportMode importMode, string deviceID) { _lastDeviceIDs["mode:" + importMode] = deviceID; }

		string LastDeviceID(string key)
		{
			string id;
			return _lastDeviceIDs.TryGetValue(key, out id) ? id : null;
		}

		public void SerializeVideoSettings(List<string> settings) { Set(new List<string>(settings), "VideoSettings"); }
		public List<string> DeserializeVideoSettings() { return new List<string>(Get(new List<string>(), "VideoSettings")); }
		public void SerializeAudioSettings(List<string> settings) { Set(new List<string>(settings), "AudioSettings"); }
		public List<string> DeserializeAudioSettings() { return new List<string>(Get(new List<string>(), "AudioSettings")); }

		public void ResetFilenameSettings()
		{
			Reset("FilenameType", "FilePrefixType", "ImportFileName", "CaptureFileName", "SnapshotFileName", "StopMotionFileName", "DvdBdFileName");
		}
	}
}
