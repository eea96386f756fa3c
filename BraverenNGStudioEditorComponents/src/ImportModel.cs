/*
 * Runs the import screen: it builds one nested model per source kind, follows the device manager's
 * current device and hands the active device to the matching nested model, and starts or stops
 * import, capture and download work through the task manager. Device changes arrive as a begin/end
 * event pair: the begin handler deactivates the old model and the end handler activates the new
 * one, but only while this model is active. The IsActive setter does the same for a device chosen
 * while inactive. The import, capture and shortcut managers are static and shared by every
 * instance, while each constructor replaces the static device and duplication managers. Init must
 * supply the UI dispatcher before any handler that marshals to it runs.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using Braveren.AppFramework;
using DebugLog = CyriRel.DebugLog;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.NGStudio.EditorComponents.Import.CaptureManagement;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.Device;
using Braveren.NGStudio.EditorComponents.Import.Device.Cloud;
using Braveren.NGStudio.EditorComponents.Import.Device.DVDBD;
using Braveren.NGStudio.EditorComponents.Import.Device.FileSystem;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.Snapshot;
using Braveren.NGStudio.EditorComponents.Import.Device.HDDDevice;
using Braveren.NGStudio.EditorComponents.Import.Device.MCLiveCapture;
using Braveren.NGStudio.EditorComponents.Import.Device.Preview;
using Braveren.NGStudio.EditorComponents.Import.Device.ScanForMedia;
using Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice;
using Braveren.NGStudio.EditorComponents.Import.Device.Wpd;
using Braveren.NGStudio.EditorComponents.Import.Device.Wia;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Hook;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.Metadata;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.NameSettings;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.ItemDuplicationManagement;
using Braveren.NGStudio.EditorComponents.Import.Source;
using Braveren.NGStudio.EditorComponents.Import.Source.DeviceSource;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
using Braveren.NGStudio.EditorComponents.Import.VolumeManagement;
using Braveren.NGStudio.JohanssonTools;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.StopMotionSettings;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion;
using Braveren.NGStudio.EditorComponents.Import.Utils;
using Button = System.Windows.Controls.Button;

using Dialogs = System.Windows.Forms;

namespace Braveren.NGStudio.EditorComponents.Import
{
	/// <summary>
	/// Implements IImportModel and publishes itself through PublicInterface in the constructor, so
	/// other components reach this instance with PublicInterface.Get&lt;IImportModel&gt;.
	/// </summary>
	public class ImportModel : EditorModel, IImportModel
	{
		/// <summary>
		/// Relayed from the current device model's ModelActionStateChanged, and raised only while a
		/// device model is current.
		/// </summary>
		public event EventHandler CurrentModelActionStateChanged = null;
		/// <summary>
		/// Raised only when no import is running and the current device model refuses a change;
		/// handlers answer by setting ValidationResult on the event args.
		/// </summary>
		public event EventHandler IsDeviceChangingValidInvoke = null;

		/// <summary>
		/// ImportClosing handlers can cancel Close by setting Cancel; ImportClose fires only after
		/// the close went ahead and the current device was cleared.
		/// </summary>
		public event EventHandler ImportClose = null;
		public event System.ComponentModel.CancelEventHandler ImportClosing = null;

		/// <summary>
		/// Signature used to marshal the unimported-files list onto the UI dispatcher in
		/// OnUnimportedFiles.
		/// </summary>
		private delegate void UnImportedfiles(System.Collections.IList list);

		/// <summary>
		/// These static managers are created once, when the type is first used, and shared by all
		/// ImportModel instances; the constructor passes them into each new TaskManager.
		/// </summary>
		private static ImportManager _importManager = new ImportManager();
		private static Braveren.NGStudio.EditorComponents.Import.CaptureManagement.CaptureManager _captureManager = new Braveren.NGStudio.EditorComponents.Import.CaptureManagement.CaptureManager();
		private static ShortcutManager _shortcutManager = new ShortcutManager();

		/// <summary>
		/// Win32 message hook: the device manager gets it in the constructor, and
		/// InitializeHwndSource later binds it to a window and wraps it for the playback mixer.
		/// </summary>
		private readonly Win32Hook _hook = new Win32Hook();

		private IPixieHelper _isFetureEnabled;
		private Source.ISourceModel _sourceModel;
		private IDeviceModel _currentDeviceModel;
		/// <summary>
		/// Static, but assigned again in every constructor, so all instances see the device manager
		/// of the most recently constructed ImportModel.
		/// </summary>
		private static DeviceManager _deviceManager;
		private static ItemDuplicationManager _itemDuplicateManager;
		private readonly VolumeManager _volumeManager;
		private TaskManager _taskManager;

		private ModelCommand _refreshCmd;
		private ModelCommand _doTaskCmd;
		private ModelCommand _editInTimeLineCmd;
		private ModelCommand _importFileCommand;

		private IErrorHandler _errorHandler;
		private bool _isDeviceRecordType;
		private Api.Import.ImportMode _activeMode = Api.Import.ImportMode.None;
		private double _leftContentHeight;
		private Visibility _importButtonVis;
		/// <summary>
		/// Folder of the last file chosen in the stop-motion import dialog, kept in settings under
		/// Import/ImportPath; when empty, GetImportPath builds a folder from the control panel
		/// instead.
		/// </summary>
		private string _importPath;
		private ISettings _settings;
		private double drawingCanvasWidth;
		private double drawingCanvasHeight;
		/// <summary>
		/// When true, DoTaskExecute starts the video device countdown instead of the task, and
		/// OnCountdownComplete starts the task once the countdown ends.
		/// </summary>
		private bool _isCaptureCountdownOn = false;
		private Visibility _countdownButtonVis = Visibility.Collapsed;
		
		/// <summary>
		/// The device manager is built before the task manager because TaskManager takes it as an
		/// argument. The saved import path is read last; if no ISettings is published it stays
		/// empty.
		/// </summary>
		public ImportModel()
		{
			_importPath = string.Empty;
			_volumeManager = new VolumeManager(new VolumeSettingsManager());

			_deviceManager = new DeviceManager(_hook);
			_deviceManager.CurrentDeviceBeginChange += OnDeviceManagerCurrentDeviceBeginChange;
			_deviceManager.CurrentDeviceEndChange += OnDeviceManagerCurrentDeviceEndChange;
			_deviceManager.ImportWindowCloseCallBack += OnImportWindowClose;

			// Static event of the countdown control; its callback starts the task manager.
			Util.CountdownControl.CaptureCountdownCallBackEvent += OnCountdownComplete;

			_itemDuplicateManager = new ItemDuplicationManager();

			_taskManager = new TaskManager(_deviceManager,_captureManager,_importManager);

			_refreshCmd = new ModelCommand(RefreshExecute);
			_doTaskCmd = new ModelCommand(DoTaskExecute);
			_editInTimeLineCmd = new ModelCommand(EditInTimeLineExecute);
			_importFileCommand = new ModelCommand(ExecuteImportFile);

			_importManager.CancelImportRequested += OnCancelImportRequested;
			PublicInterface.Publish<IImportModel>(this);
			TAUManager.RegisterObject("ImportModel", this);

			// Hooks the main window's closing so that a running import can ask the user and veto
			// application exit.
			PublicInterface.Get<IDesktop>().PreviewClosing += MainWindowPreviewClosing;

			_importManager.NotifyImportFinish += OnNotifyImportFinish;

			_settings = PublicInterface.Get<ISettings>();
			if (_settings != null)
			{
				_importPath = _settings.ReadSettingString("Import", "ImportPath", string.Empty);
			}
		}
		

		/// <summary>
		/// Supplies UIDispatcher; OnImportWindowClose, OnUnimportedFiles and OnNotifyImportFinish
		/// all call through it, so this must run before any of them fires.
		/// </summary>
		public void Init(System.Windows.Threading.DispatcherObject element)
		{
			UIDispatcher = element.Dispatcher;            
		}

		public void InitHostWnd(Window window)
		{
			HostWnd = window;
		}

		/// <summary>
		/// Asks only while an import is running and the task mode is not Capture; during capture
		/// the window closes without a prompt. Yes stops the import and lets the close go ahead,
		/// while No, the default, or any other answer cancels the close. It relies on
		/// _errorHandler, which Initialize sets.
		/// </summary>
		private void MainWindowPreviewClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (ImportManager.IsRunning)
			{
				if (_taskManager.Mode != TaskMode.Capture)
				{
					ErrorModalResponse response = _errorHandler.ReportModalError(System.Windows.Application.Current.MainWindow, "Importer",
					LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.ImportModel.AppCancelImportMessage"),
					LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.ImportModel.AppCancelImportCaption"),
					ErrorModalOptions.YesNo, ErrorModalResponse.No);
					switch (response)
					{
						case ErrorModalResponse.Yes:
							ImportManager.Stop();
							break;
						case ErrorModalResponse.No:
						default:
							e.Cancel = true;
							break;
					}
				}
			}
		}
	

		/// <summary>
		/// Notifies only on a real change, so setting the same mode again raises nothing.
		/// </summary>
		public Api.Import.ImportMode ActiveMode
		{
			get { return _activeMode; }
			set
			{
				if (_activeMode != value)
				{
					_activeMode = value;
					OnPropertyChanged("ActiveMode");
				}
			}
		}

		public double LeftContentHeight
		{
			get { return _leftContentHeight; }
			set
			{
				// Unlike most setters here, this one notifies on every set, even when the value is
				// unchanged.
				_leftContentHeight = value;
				OnPropertyChanged("LeftContentHeight");
			}
		}

		public Visibility ImportButtonVis
		{
			get { return _importButtonVis; }
			set
			{
				// The export, edit and import-file visibilities are computed from ImportButtonVis
				// or CurrentDeviceModel and have no fields of their own, so they are re-announced
				// here.
				if (_importButtonVis != value)
				{
					_importButtonVis = value;
					OnPropertyChanged("ImportButtonVis");
					OnPropertyChanged("ExportButtonVis");
					OnPropertyChanged("EditButtonVis");
					OnPropertyChanged("ImportFileButtonVis");
				}
			}
		}

		/// <summary>
		/// Export and Edit are the inverse of ImportButtonVis. For example, when RefreshButtonVis
		/// collapses the import button for a stop-motion device, these two become Visible.
		/// </summary>
		public Visibility ExportButtonVis	{ get { return ImportButtonVis != Visibility.Visible ? Visibility.Visible : Visibility.Collapsed; } }
		/// <summary>
		/// Visible only while the current device model is a StopMotionModel.
		/// </summary>
		public Visibility ImportFileButtonVis { get { return (CurrentDeviceModel != null && CurrentDeviceModel is StopMotionModel) ? Visibility.Visible : Visibility.Collapsed; } }
		public Visibility EditButtonVis { get { return ImportButtonVis != Visibility.Visible ? Visibility.Visible : Visibility.Collapsed; } }

		public Visibility CountdownButtonVis
		{
			get {return _countdownButtonVis; }
			set
			{
				if (_countdownButtonVis != value)
				{
					_countdownButtonVis = value;
					OnPropertyChanged("CountdownButtonVis");
				}
			}
		}

		public bool JohanssonUIMode
		{
			// Stored in the static ImportEnvironment, so the value is shared and raises no
			// property change.
			get { return ImportEnvironment.JohanssonUIMode; }
			set { ImportEnvironment.JohanssonUIMode = value; }
		}

		public TaskManager TaskManager
		{
			get { return _taskManager; }
		}

		public ShortcutManager ShortcutManager
		{
			get { return _shortcutManager; }
		}

		public VolumeManager VolumeManager
		{
			get { return _volumeManager; }
		}

		public IPixieHelper IsFeatureEnabled
		{
			// Resolved on first read and cached; if PublicInterface returns null, the ?? sees null
			// again on the next read and retries the lookup.
			get { return _isFetureEnabled ?? (_isFetureEnabled = PublicInterface.Get<IPixieHelper>()); }
		}

		/// <summary>
		/// Set by the device end-change handler to true when the new device's group is
		/// DeviceGroup.DeviceGroup.
		/// </summary>
		public bool IsDeviceRecordType
		{
			get
			{
				return _isDeviceRecordType;
			}
			set
			{
				if (_isDeviceRecordType != value)
				{
					_isDeviceRecordType = value;
					OnPropertyChanged("IsDeviceRecordType");
				}
			}
		}

		/// <summary>
		/// Width and height raise no notification themselves; the view calls
		/// DrawingCanvasSizeChanged after setting both.
		/// </summary>
		public double DrawingCanvasWidth
		{
			get
			{
				return drawingCanvasWidth;
			}
			set
			{
				drawingCanvasWidth = value;
			}
		}

		public double DrawingCanvasHeight
		{
			get
			{
				return drawingCanvasHeight;
			}
			set
			{
				drawingCanvasHeight = value;
			}
		}
		#region Stop Motion
		/// <summary>
		/// Read when the model becomes active: if the device is stop-motion, this project is opened
		/// and the path is cleared, so it opens only once.
		/// </summary>
		public string StopMotionProjectFilePath { get; set; }

		public bool IsCaptureCountdownOn {
			get {
				return _isCaptureCountdownOn;
			}
			set {
				if (_isCaptureCountdownOn != value) {
					_isCaptureCountdownOn = value;
					OnPropertyChanged ("IsCaptureCountdownOn");
				}
			}
		}

		#endregion

		public string Description
		{
			get { return "Import model"; }
		}

		/// <summary>
		/// Creates the nested models through ClassTypeImplementingInterface. Models fetched with
		/// "as Model" are optional and added only when non-null; the rest are cast and added
		/// unconditionally. The error handler is resolved before base.Initialize, so a missing
		/// IErrorHandler throws InvalidOperationException and base initialization never runs.
		/// </summary>
		public override void Initialize(MVCInfo info)
		{
			// Kept in a field as well as among the nested models.
			_sourceModel = ClassTypeImplementingInterface.CreateInstance<ISourceModel>();
			AddNestedModel((IModel)_sourceModel);
			AddNestedModel((IModel)ClassTypeImplementingInterface.CreateInstance<IPreviewModel>());
			AddNestedModel((IModel)ClassTypeImplementingInterface.CreateInstance<ITargetDriveModel>());
			AddNestedModel((IModel)ClassTypeImplementingInterface.CreateInstance<IProjectBinsTagTreeModel>());
			AddNestedModel((IModel)ClassTypeImplementingInterface.CreateInstance<IProjectBinsTagModel>());
			AddNestedModel((IModel)ClassTypeImplementingInterface.CreateInstance<IMetadataModel>());
			AddNestedModel((IModel)ClassTypeImplementingInterface.CreateInstance<IImportModeModel>());
			AddNestedModel((IModel)ClassTypeImplementingInterface.CreateInstance<INameSettingsModel>());
			Model deviceItemsSourceModel = ClassTypeImplementingInterface.CreateInstance<IDeviceItemsSourceModel>() as Model;
			if (deviceItemsSourceModel != null)
			{
				AddNestedModel(deviceItemsSourceModel);
			}
			AddNestedModel((IModel)ClassTypeImplementingInterface.CreateInstance<IDVDBDModel>());

			 var _videoDeviceModel = ClassTypeImplementingInterface.CreateInstance<IVideoDeviceModel>() as VideoDeviceModel;
			AddNestedModel(_videoDeviceModel);
			// Keeps the video device's command buttons in step with every task manager state
			// change.
			_taskManager.StateChanged += _videoDeviceModel.UpdateCommandButtons;

			AddNestedModel((IModel)ClassTypeImplementingInterface.CreateInstance<IFileSystemModel>());
			AddNestedModel((IModel)ClassTypeImplementingInterface.CreateInstance<IWpdModel>());
			AddNestedModel((IModel)ClassTypeImplementingInterface.CreateInstance<IWiaModel>());
			Model scanForMediaModel = ClassTypeImplementingInterface.CreateInstance<IScanForMediaModel>() as Model;
			if (scanForMediaModel != null)
			{
				AddNestedModel(scanForMediaModel);
			}

			Model cloudModel = ClassTypeImplementingInterface.CreateInstance<ICloudModel>() as Model;
			if (cloudModel != null)
			{
				AddNestedModel(cloudModel);
			}
			Model stopMotionModel = ClassTypeImplementingInterface.CreateInstance<IStopMotionModel>() as Model;
			if (stopMotionModel != null)
			{
				AddNestedModel(stopMotionModel);
			}
			Model stopMotionSettingsModel = ClassTypeImplementingInterface.CreateInstance<IStopMotionSettingsModel>() as Model;
			if (stopMotionSettingsModel != null)
			{
				AddNestedModel(stopMotionSettingsModel);
			}
			AddNestedModel((IModel)ClassTypeImplementingInterface.CreateInstance<ISnapshotModel>());
			AddNestedModel((IModel)ClassTypeImplementingInterface.CreateInstance<IHDDDeviceModel>());
			AddNestedModel((IModel)ClassTypeImplementingInterface.CreateInstance<IMCLiveCaptureModel>());

			//ITAU_Import must be the last IModel child of ImportModel
			Model tauImportModel = ClassTypeImplementingInterface.CreateInstance<EditorComponents.Import.TAU.ITAU_ImportModel>() as Model;
			if (tauImportModel != null)
			{
				AddNestedModel(tauImportModel);
			}
			_errorHandler = PublicInterface.Get<IErrorHandler>();
			if (_errorHandler == null)
			{
				throw new InvalidOperationException("IErrorHandler implementation is not found");
			}

			base.Initialize(info);
		}

		/// <summary>
		/// With no device model the change is allowed. While an import runs the device model is not
		/// consulted and the result stays true. Otherwise a refusal from the device model is passed
		/// to IsDeviceChangingValidInvoke handlers, and their ValidationResult decides. When the
		/// change is allowed and the device is stop-motion, its selected item is updated and its
		/// image record removed before returning.
		/// </summary>
		public bool IsDeviceChangingValid()
		{
			if (_currentDeviceModel == null)
			{
				return true;
			}
			bool result = true;
			if((!ImportManager.IsRunning) && (!_currentDeviceModel.IsDeviceChangingValid()))
			{				
				ValidationCallbackEventArgs callbackArgs = new ValidationCallbackEventArgs();
				if (IsDeviceChangingValidInvoke != null)
				{
					IsDeviceChangingValidInvoke(this, callbackArgs);
				}
				result = callbackArgs.ValidationResult;
			}
			if (result && CurrentDeviceModel is StopMotionModel) {
				var _stopMotionModel = CurrentDeviceModel as StopMotionModel;
				_stopMotionModel.UpdateSelectedItem();
				_stopMotionModel.RemoveImageRecord ();
			}
			return result;
		}

		/// <summary>
		/// Several device types share one mode: Webcam and SDigital give AnalogCapture, and Hdd,
		/// Wpd and Wia give DigitalCamera. Types not listed, such as FileSystem, Cloud or
		/// GrabFrame, give None.
		/// </summary>
		public Api.Import.ImportMode GetImportMode(Api.Import.DeviceManagement.DeviceType deviceType)
		{
			Api.Import.ImportMode result = Api.Import.ImportMode.None;
			switch (deviceType)
			{
				case Api.Import.DeviceManagement.DeviceType.Webcam:
				case Api.Import.DeviceManagement.DeviceType.SDigital:
					result = Api.Import.ImportMode.AnalogCapture;
					break;
				case Api.Import.DeviceManagement.DeviceType.Hdd:
				case Api.Import.DeviceManagement.DeviceType.Wpd:
				case Api.Import.DeviceManagement.DeviceType.Wia:
					result = Api.Import.ImportMode.DigitalCamera;
						break;
				case Api.Import.DeviceManagement.DeviceType.DVDBD:
					result = Api.Import.ImportMode.DvdBd;
					break;
				case Api.Import.DeviceManagement.DeviceType.StopMotion:
					result = Api.Import.ImportMode.StopMotion;
					break;
				case Api.Import.DeviceManagement.DeviceType.Controllable:
					result = Api.Import.ImportMode.DigitalVideo;
					break;
			}
		
			return result;
		}

		/// <summary>
		/// Any device type not listed falls into DeviceGroup.NotExistent.
		/// </summary>
		public DeviceGroup GetDeviceGroup(Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType deviceType)
		{
			DeviceGroup result = DeviceGroup.NotExistent;
			switch (deviceType)
			{
				case Api.Import.DeviceManagement.DeviceType.Controllable:
				case Api.Import.DeviceManagement.DeviceType.SDigital:
				case Api.Import.DeviceManagement.DeviceType.Wpd:
				case Api.Import.DeviceManagement.DeviceType.Wia:
				case Api.Import.DeviceManagement.DeviceType.Hdd:
				case Api.Import.DeviceManagement.DeviceType.Webcam:
					result = DeviceGroup.DeviceGroup;
					break;
				case Api.Import.DeviceManagement.DeviceType.FileSystem:
				case Api.Import.DeviceManagement.DeviceType.DVDBD:
					result = DeviceGroup.AbstractDeviceGroup;
					break;
				case Api.Import.DeviceManagement.DeviceType.GrabFrame:
				case Api.Import.DeviceManagement.DeviceType.StopMotion:
				case Api.Import.DeviceManagement.DeviceType.ScanForMedia:
					result = DeviceGroup.VirtualDeviceGroup;
					break;

				default:
					break;
			}

			return result;
		}

		/// <summary>
		/// Only DvdBd, StopMotion and DigitalVideo map to a specific device type; every other mode
		/// gives Unknown.
		/// </summary>
		public Api.Import.DeviceManagement.DeviceType GetExplicitDeviceType(Api.Import.ImportMode importMode)
		{
			// The three modes handled here are the ones that GetImportMode produces from a single
			// device type, so they map back one to one. DigitalCamera, shared by Hdd, Wpd and Wia,
			// and AnalogCapture, shared by Webcam and SDigital, give Unknown.
			Api.Import.DeviceManagement.DeviceType result = Api.Import.DeviceManagement.DeviceType.Unknown;

			switch (importMode)
			{
				case Api.Import.ImportMode.DvdBd:
					result = Api.Import.DeviceManagement.DeviceType.DVDBD;
					break;
				case Api.Import.ImportMode.StopMotion:
					result = Api.Import.DeviceManagement.DeviceType.StopMotion;
					break;
				case Api.Import.ImportMode.DigitalVideo:
					result = Api.Import.DeviceManagement.DeviceType.Controllable;
					break;

				default:
					break;
			}
			
			return result;
		}	

		/// <summary>
		/// Listeners can count on CurrentDeviceModel being non-null whenever this event is raised.
		/// </summary>
		public void RaiseCurrentModelActionStateChanged()
		{
			if (_currentDeviceModel != null)
			{
				if (CurrentModelActionStateChanged != null)
				{
					CurrentModelActionStateChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Raises a change under the name "DrawingCanvasSizeChanged"; views that listen for that
		/// name react after the width and height have been set.
		/// </summary>
		public void DrawingCanvasSizeChanged()
		{
			OnPropertyChanged("DrawingCanvasSizeChanged");
		}

		/// <summary>
		/// A saved _importPath wins and is returned as it is. Otherwise the folder is the control
		/// panel's target image path plus a subfolder chosen by its subfolder type. If no control
		/// panel is published, the result is an empty string.
		/// </summary>
		private string GetImportPath()
		{
			if (_importPath == null || _importPath == string.Empty)
			{
				IImporterControlPanelModel model = PublicInterface.Get<IImporterControlPanelModel>();
				if (model == null)
					return string.Empty;

				string folder = model.TargetImagePath;

				switch (model.TargetImageSubfolderType)
				{
					case Api.Import.ImportManagement.SubfolderType.Custom:
						folder = Path.Combine(folder, model.TargetImageSubfolderPath);
						break;
					case Api.Import.ImportManagement.SubfolderType.DateDaily:
					case Api.Import.ImportManagement.SubfolderType.BraverenConsumer:
						DateTime time = DateTime.Today;
						// For 2024-03-07 this gives "2024-03-07". BraverenConsumer produces
						// the same day-only folder name here.
						string path = string.Format("{0:d4}-{1:d2}-{2:d2}", time.Year, time.Month, time.Day);
						folder = Path.Combine(folder, path);
						break;
					case Api.Import.ImportManagement.SubfolderType.DateMonthly:
						DateTime time2 = DateTime.Today;
						// The format swaps its arguments: {1} is the year and {0} the month, so
						// March 2024 gives "2024-03".
						string path2 = string.Format("{1:d4}-{0:d2}", time2.Month, time2.Year);
						folder = Path.Combine(folder, path2);
						break;
					default:
						break;
				}
				return folder;
			}
			// _importPath is non-empty here, so its own string is returned.
			return _importPath==null?_importPath:_importPath.ToString();
		}

		
		/// <summary>
		/// Called by DoTaskExecute just before TaskManager.Stop, and only does work in Capture mode
		/// while a capture device is set.
		/// </summary>
		public void PrepareForStop()
		{
			if (_taskManager.Mode == TaskMode.Capture && _captureManager.Device != null)
			{
				// save current settings to the capture manager to enable post-capture operations
				_captureManager.Settings = ImportControlPanelAdapter.Instance.CollectCaptureSettings();
			}
		}

		/// <summary>
		/// Prepares the work for the current TaskMode and returns false when nothing can run.
		/// Import, StopMotion, ScanAndImport and Snapshot enqueue the device model's import task;
		/// Capture sets up the capture manager; DownloadAndImport enqueues a download task followed by an import
		/// task.
		/// </summary>
		public bool InitializeTask()
		{
			// Import, StopMotion, ScanAndImport and Snapshot all take the current device model's
			// single import task, so a current device model is required here.
			if (_taskManager.Mode == TaskMode.Import || (_taskManager.Mode == TaskMode.StopMotion) || (_taskManager.Mode == TaskMode.ScanAndImport) || (_taskManager.Mode == TaskMode.Snapshot))
			{
				ImportTask importTask = _currentDeviceModel.GetImportTask();
				// A StopMotionModel skips the emptiness check, so its task is queued as returned;
				// for other models a null or empty task makes the start fail.
				if ((CurrentDeviceModel is StopMotionModel) || (importTask != null && importTask.IsEmpty == false))
				{
					_importManager.EnqueueTask(importTask);
				}
				else
				{
					return false;
				}
			}
			else if (_taskManager.Mode == TaskMode.Capture)
			{
				// Capture needs the current device to be a PinnacleDevice; any other device type,
				// or no device, gives null here and the start fails.
				_captureManager.Device = _deviceManager.CurrentDevice as PinnacleDevice;
				if (_captureManager.Device == null)
				{
					return false;
				}

				CaptureSettings settings = ImportControlPanelAdapter.Instance.CollectCaptureSettings();
				// The profile chosen in the nested VideoDeviceModel replaces the one collected
				// from the control panel.
				VideoDeviceModel viewModel = FindModel(typeof(VideoDeviceModel), true) as VideoDeviceModel;
				settings.Profile = viewModel.Profile;
				
				_captureManager.Settings = settings;
			}
			else if (_taskManager.Mode == TaskMode.DownloadAndImport)
			{
				CloudModel cloudModel = _currentDeviceModel as CloudModel;
				if (cloudModel == null)
				{
					return false;
				}


				ImportTask downloadTask = cloudModel.GetDownloadTask();
				ImportTask importTask = cloudModel.GetImportTask();
				// Both tasks must be non-empty. The download is queued first so that the import
				// works on the downloaded items; if either task is empty, nothing is queued.
				if ((downloadTask != null && downloadTask.IsEmpty == false) && (importTask != null && importTask.IsEmpty == false))
				{
					_importManager.EnqueueTask(downloadTask);
					_importManager.EnqueueTask(importTask);
				}
				else
				{
					return false;
				}
			}

			// Modes not handled above fall through to true without queuing anything.
			return true;
		}

		/// <summary>
		/// Returns null for device types with no dedicated model, such as Unknown. Callers skip
		/// the device work in that case.
		/// </summary>
		private IModel GetModel(Api.Import.DeviceManagement.DeviceType deviceType)
		{
			IModel model = null;

			// Controllable, Webcam and SDigital devices all share the one VideoDeviceModel.
			switch (deviceType)
			{

				case Api.Import.DeviceManagement.DeviceType.DVDBD:
					model = FindModel(typeof(DVDBDModel), true);
					break;
				case Api.Import.DeviceManagement.DeviceType.Wpd:
					model = FindModel(typeof(WpdModel), true);
					break;
				case Api.Import.DeviceManagement.DeviceType.Wia:
					model = FindModel(typeof(WiaModel), true);
					break;
				case Api.Import.DeviceManagement.DeviceType.FileSystem:
					model = FindModel(typeof(FileSystemModel), true);
					break;
				case Api.Import.DeviceManagement.DeviceType.Controllable:
				case Api.Import.DeviceManagement.DeviceType.Webcam:
				case Api.Import.DeviceManagement.DeviceType.SDigital:
					model = FindModel(typeof(VideoDeviceModel), true);
					break;
				case Api.Import.DeviceManagement.DeviceType.StopMotion:
					model = FindModel (typeof(StopMotionModel), true);
					break;
				case Api.Import.DeviceManagement.DeviceType.MCLiveCapture:
					model = FindModel (typeof(MCLiveCaptureModel), true);
					break;
				case Api.Import.DeviceManagement.DeviceType.GrabFrame:{
					model = FindModel(typeof(SnapshotModel), true);
					break;
				}
				case Api.Import.DeviceManagement.DeviceType.Hdd:{
					model = FindModel(typeof(HDDDeviceModel), true);
					break;
				}
				case Api.Import.DeviceManagement.DeviceType.ScanForMedia:
					model = FindModel(typeof(ScanForMediaModel), true);
					break;
				case Api.Import.DeviceManagement.DeviceType.Cloud:
					model = FindModel(typeof(CloudModel), true);
					break;
				default:
					break;
			}

			return model;
		}

		void OnCurrentDeviceModelActionStateChanged(object sender, EventArgs e)
		{
			RaiseCurrentModelActionStateChanged();
		}
		
		public IDeviceModel CurrentDeviceModel
		{
			get
			{
				return _currentDeviceModel;
			}
		}

		/// <summary>
		/// Disposes the static duplication and device managers and shuts down the control panel
		/// adapter before the base shutdown.
		/// </summary>
		public override bool Shutdown()
		{
			_itemDuplicateManager.Dispose();
			_deviceManager.Dispose();
			ImportControlPanelAdapter.Instance.Shutdown();
			return base.Shutdown();
		}

		/// <summary>
		/// Passing true forces the import button Visible and leaves the countdown state untouched.
		/// With no current device, the buttons are Visible and the countdown is also left as it is.
		/// A stop-motion device collapses the import button, which makes Export and Edit visible. A
		/// CaptureDevice shows the countdown button and turns the countdown on by default.
		/// </summary>
		public void RefreshButtonVis(bool bSetToVis = false)
		{
			if (bSetToVis)
			{
				ImportButtonVis = Visibility.Visible;
				return;
			}

			Visibility buttonGroupVisibility;
			if (_deviceManager.CurrentDevice == null)
			{
				buttonGroupVisibility = Visibility.Visible;
			}
			else
			{
				if(GetModel (_deviceManager.CurrentDevice.Type) is StopMotionModel)
				{
					buttonGroupVisibility = Visibility.Collapsed;
				}
				else
				{
					buttonGroupVisibility = Visibility.Visible;
				}
				if (_deviceManager.CurrentDevice is CaptureDevice) {
					CountdownButtonVis = Visibility.Visible;
					IsCaptureCountdownOn = true;
				} else {
					CountdownButtonVis = Visibility.Collapsed;
					IsCaptureCountdownOn = false;
				}
			}
			
			ImportButtonVis = buttonGroupVisibility;
		}

		/// <summary>
		/// The device manager may raise this off the UI thread, so Close is posted asynchronously
		/// to the dispatcher, and its result is discarded.
		/// </summary>
		void OnImportWindowClose(object sender, EventArgs e)
		{
			UIDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
					new System.Action(() =>
						{
							this.Close();
						}));
		}

		/// <summary>
		/// Runs when the countdown control reports completion; it starts the task that
		/// DoTaskExecute held back.
		/// </summary>
		void OnCountdownComplete()
		{
			TaskManager.Start();
		}

		/// <summary>
		/// Ignored while the model is inactive; the IsActive setter activates the device later
		/// through UpdateDeviceModel. The new model becomes current and is announced before
		/// Activate runs. It gets the device manager and is subscribed for action-state relays, and
		/// its async-load property changes are forwarded. Button visibility is refreshed even when
		/// no model matches the device type.
		/// </summary>
		void OnDeviceManagerCurrentDeviceEndChange(object sender, EventArgs e)
		{
			if (IsActive)
			{
				if (_deviceManager.CurrentDevice != null)
				{
					IModel model = GetModel(_deviceManager.CurrentDevice.Type);
					if (model != null)
					{
						IAsyncLoad asyncLoad = model as IAsyncLoad;
						if (asyncLoad != null)
						{
							asyncLoad.PropertyChanged += OnAsyncLoadPropertyChanged;
						}

						IDeviceModel deviceModel = model as IDeviceModel;
						if (deviceModel != null)
						{
							_currentDeviceModel = deviceModel;
							this.OnPropertyChanged("CurrentDeviceModel");
							deviceModel.DeviceManage = _deviceManager;
							deviceModel.Activate(_deviceManager.CurrentDevice);
							_currentDeviceModel.ModelActionStateChanged += OnCurrentDeviceModelActionStateChanged;
							RaiseCurrentModelActionStateChanged();
							IsDeviceRecordType = _deviceManager.CurrentDevice.Group == DeviceGroup.DeviceGroup;
						}
					}
					RefreshButtonVis();
				}
			}
		}

		/// <summary>
		/// Re-activates the model for the current device without checking IsActive. Unlike the
		/// end-change handler, it assigns no device manager, adds no subscriptions and does not
		/// refresh the buttons or IsDeviceRecordType.
		/// </summary>
		public void UpdateDeviceManagerCurrentDevice()
		{
			if (_deviceManager.CurrentDevice != null)
			{
				IModel model = GetModel(_deviceManager.CurrentDevice.Type);
				if (model != null)
				{
					IDeviceModel deviceModel = model as IDeviceModel;
					if (deviceModel != null)
					{
						_currentDeviceModel = deviceModel;
						this.OnPropertyChanged("CurrentDeviceModel");
						deviceModel.Activate(_deviceManager.CurrentDevice);
						RaiseCurrentModelActionStateChanged();
					}
				}
			}
		}

		/// <summary>
		/// Runs while the outgoing device is still current. It clears the capture device, removes
		/// the relay from the current model and deactivates the model for the outgoing device's
		/// type. _currentDeviceModel keeps its old value until the end-change handler replaces it.
		/// </summary>
		void OnDeviceManagerCurrentDeviceBeginChange(object sender, EventArgs e)
		{
			if (_deviceManager.CurrentDevice != null)
			{
				_captureManager.Device = null;

				IModel model = GetModel(_deviceManager.CurrentDevice.Type);
				if (model != null)
				{
					IDeviceModel deviceModel = model as IDeviceModel;
					if (deviceModel != null)
					{
						if (_currentDeviceModel != null)
						{
							_currentDeviceModel.ModelActionStateChanged -= OnCurrentDeviceModelActionStateChanged;
						}
						deviceModel.Deactivate();
					}

					IAsyncLoad asyncLoad = model as IAsyncLoad;
					if (asyncLoad != null)
					{
						asyncLoad.PropertyChanged -= OnAsyncLoadPropertyChanged;
					}

				}
			}
		}

		/// <summary>
		/// Used only by the IsActive setter. Activation makes the device's model current without
		/// adding event subscriptions, and deactivation also detaches the capture device.
		/// </summary>
		private void UpdateDeviceModel(bool isActivate)
		{
			if (_deviceManager.CurrentDevice != null)
			{
				IModel model = GetModel(_deviceManager.CurrentDevice.Type);
				if (model != null)
				{
					IDeviceModel deviceModel = model as IDeviceModel;
					if (deviceModel != null)
					{
						if (isActivate)
						{
							_currentDeviceModel = deviceModel;
							this.OnPropertyChanged("CurrentDeviceModel");
							deviceModel.Activate(_deviceManager.CurrentDevice);
							RaiseCurrentModelActionStateChanged();
						}
						else
						{
							deviceModel.Deactivate();
							_captureManager.Device = null;
						}
					}
				}
			}
		}

		/// <summary>
		/// Re-raises async-load property names as this model's own changes, so views bound here see
		/// progress from the device model.
		/// </summary>
		void OnAsyncLoadPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnPropertyChanged(e.PropertyName);
		}

		public ICommand RefreshCommand { get { return _refreshCmd; } }

		private void RefreshExecute(object parameter)
		{
			_deviceManager.Refresh();
		}

		/// <summary>
		/// Handler for the close routed command; it ignores whether an ImportClosing handler
		/// cancelled.
		/// </summary>
		public void OnCloseImportExecute(object sender, ExecutedRoutedEventArgs e)
		{
			this.Close();
		}

		public ICommand ImportFileCommand { get { return _importFileCommand; } }
		/// <summary>
		/// Works only for a stop-motion device. The filter has three entries: all media (video and
		/// picture patterns joined), video only, and picture only. Extension lists are
		/// comma-separated for display and turned into semicolons for the pattern; for example,
		/// "a,b" becomes "Video (a,b)|a;b". The folder of the first chosen file is saved for next
		/// time, and then all chosen files go to the stop-motion model.
		/// </summary>
		private void ExecuteImportFile (object param) {
			var stopMotionModel = CurrentDeviceModel as StopMotionModel;
			if (stopMotionModel == null) {
				return;
			}
			var dialog = new Dialogs.OpenFileDialog();
			StringBuilder keyValueBuilder = new StringBuilder(1024);
			keyValueBuilder.Append(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportItemAssetType/Unknown"));
			keyValueBuilder.AppendFormat("|{0};{1}|", FileExtHelper.Instance.VideoExtensionsString.Replace(',', ';'), FileExtHelper.Instance.PictureExtensionsString.Replace(',',';'));
			keyValueBuilder.Append(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportItemAssetType/Video"));
			keyValueBuilder.AppendFormat(" ({0})|{1}|", FileExtHelper.Instance.VideoExtensionsString, FileExtHelper.Instance.VideoExtensionsString.Replace(',', ';'));
			keyValueBuilder.Append(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportItemAssetType/Picture"));
			keyValueBuilder.AppendFormat(" ({0})|{1}" , FileExtHelper.Instance.PictureExtensionsString, FileExtHelper.Instance.PictureExtensionsString.Replace(',',';'));
			dialog.Filter = keyValueBuilder.ToString();
			dialog.FilterIndex = 0;
			dialog.Multiselect = true;
			dialog.InitialDirectory = GetImportPath();
			if (dialog.ShowDialog () == Dialogs.DialogResult.OK) {
				if (dialog.FileNames.Count() > 0)
				{
					_importPath = Path.GetDirectoryName(dialog.FileNames[0]);
					if (_settings != null)
					{
						_settings.WriteSettingString("Import", "ImportPath", _importPath);
					}
				}
				stopMotionModel.ImportFile (dialog.FileNames);
			}
		}

		public ICommand EditInTimeLineCommand { get { return _editInTimeLineCmd; } }

		/// <summary>
		/// Sets the flag and then takes the normal start/stop path, so if a task is already running
		/// this stops it instead of starting one.
		/// </summary>
		private void EditInTimeLineExecute(object parameter)
		{
			var stopMotionModel = CurrentDeviceModel as StopMotionModel;
			if (stopMotionModel == null) {
				return;
			}
			stopMotionModel.EditInTimeLine = true;
			DoTaskExecute (null);
		}
		/// <summary>
		/// The command for starting / stopping the task manager
		/// </summary>
		public ICommand DoTaskCommand { get { return _doTaskCmd; } }

		/// <summary>
		/// Executes the task manager
		/// </summary>
		/// <param name="parameter">Not used</param>
		private void DoTaskExecute(object parameter)
		{
			// operations that should be performed before the task start/stop
			var stopMotionModel = CurrentDeviceModel as StopMotionModel;
			if (stopMotionModel != null) {
				stopMotionModel.OnSaveClick ();
			}

			if (TaskManager.IsRunning)
			{
				PrepareForStop();
				TaskManager.Stop();
			}
			else
			{
				if ((CurrentDeviceModel is StopMotionModel) && 
						!(CurrentDeviceModel as StopMotionModel).CanSave (true)) {
					return;
				}

				
				
				// DownloadAndImport mode does not go through InitializeTask here; the cloud model starts the
				// sync through its own start-button path.
				if(TaskManager.Mode == TaskMode.DownloadAndImport)
				{
					var cloudModel = _currentDeviceModel as CloudModel;
					if (cloudModel == null)
					{
						return;
					}
					cloudModel.SimulateStartButtonClick();
					return;
				}

				if (InitializeTask()==true)
				{
					UEIPReportImporter();
					CheckSelectedProjectBins();
					if (TaskManager.Mode == TaskMode.ScanAndImport || TaskManager.Mode== TaskMode.Import)
					{
						//订阅不成功的文件添加事件
						ImportManager.GotUnimportedFiles -= OnUnimportedFiles;
						// Removing before adding keeps exactly one subscription when imports are
						// started repeatedly; ShowUnImportedFiles removes it again after the first
						// notification.
						ImportManager.GotUnimportedFiles += OnUnimportedFiles;
					}
					else
					{
						//去掉订阅不成功的文件添加事件
						ImportManager.GotUnimportedFiles -= OnUnimportedFiles;
					}

					if (_isCaptureCountdownOn) {
						// The first nested video device model starts its countdown and the method
						// returns; if none is found, the task starts right away.
						foreach(IModel item in NestedModels)
						{
							if(item  is IVideoDeviceModel)
							{
								(item as VideoDeviceModel).CountdownStart ();
								return;
							}
						}
					}
					TaskManager.Start ();
				}
				else
				{
					// A start that could not be prepared still shows the finish window, with
					// isImportCompleted false.
					Api.Import.DeviceManagement.ItemActions _action = Api.Import.DeviceManagement.ItemActions.OnlyShowResult;
					OnNotifyImportFinish( _action,false);
				}
				
			}
		}

		/// <summary>
		///  向UEIP发送报告
		/// </summary>
		private void UEIPReportImporter()
		{
			// The null check covers _deviceManager; CurrentDevice is checked where it is read
			// below.
			if ((_currentDeviceModel == null) || (_deviceManager == null))
			{
				return;
			}

			// The name is the selected item's text, falling back to the device name when that text
			// is empty, and stays empty when there is no device.
			DeviceReportInformation reportInfo = new DeviceReportInformation();
			reportInfo._Name = _deviceManager.CurrentDevice != null && _deviceManager.CurrentDevice.SelectedItem != null ? _deviceManager.CurrentDevice.SelectedItem.ToString() : string.Empty;
			if ("" == reportInfo._Name && _deviceManager.CurrentDevice != null)
				reportInfo._Name = _deviceManager.CurrentDevice.Name;
			
			// Import-mode names are reported only when the ImportModeModel is nested; otherwise
			// those fields keep their defaults.
			ImportModeModel im = FindModel(typeof(ImportModeModel), true) as ImportModeModel;
			if (im != null)
			{
				reportInfo._ImportMode = im.ImportModeSelectedItemName != null ? im.ImportModeSelectedItemName.ToString() : string.Empty;
				reportInfo._ImportAsMode = im.ImportAsModeSelectedItemName != null ? im.ImportAsModeSelectedItemName.ToString() : string.Empty;
			}
			_currentDeviceModel.Report(reportInfo);
		}
	
		/// <summary>
		/// Does nothing when an import tag is already set or no tag tree model exists. Otherwise it
		/// creates a tag from today's date and makes it both the import tag and the selected tag.
		/// </summary>
		private void CheckSelectedProjectBins()
		{
			ProjectBinsTagTreeModel treeViewModel = FindModel(typeof(ProjectBinsTagTreeModel), true) as ProjectBinsTagTreeModel;
			if (treeViewModel != null)
			{
				if (string.IsNullOrEmpty(BraverenStudio.ImportProjectBinsTag))
				{
					string timeValue = DateTime.Now.ToString("yyyy-MM-dd");
					string tagValue = timeValue;
					// The counter is incremented before its first use, so suffixes start at 2. If
					// "2024-03-07" and "2024-03-07(2)" already exist, the new tag is
					// "2024-03-07(3)".
					int i = 1;
					while (treeViewModel.IsContainProjectBinsTag(tagValue))
					{
						i++;
						tagValue = string.Format("{0}({1})", timeValue, i.ToString());
					}
					BraverenStudio.ImportProjectBinsTag = tagValue;
					treeViewModel.AddNewTag(tagValue);
					BraverenStudio.ProjectBinSelectTag = tagValue;
				}
			}
		}
			
		/// <summary>
		/// Returns true when the screen closed. A cancel from any ImportClosing handler leaves the
		/// task, the device and ImportClose untouched.
		/// </summary>
		public bool Close()
		{
			System.ComponentModel.CancelEventArgs args = new System.ComponentModel.CancelEventArgs();
			if (this.ImportClosing != null)
				this.ImportClosing(this, args);

			if (args.Cancel == false)
			{
				// Only a Controllable (DV) device has its task stopped here; for other device
				// types a running task is left as it is when the screen closes.
				if (this.TaskManager != null && this.DeviceManager.CurrentDevice != null && 
						this.DeviceManager.CurrentDevice.Type == Api.Import.DeviceManagement.DeviceType.Controllable)
				{
					this.TaskManager.Stop();
				}
				// Clearing the current device happens on every close that is not cancelled,
				// whatever the device type.
				DeviceManager.CurrentDevice = null;
				if (ImportClose != null)
					ImportClose(this, EventArgs.Empty);
			}
			return args.Cancel == false;
		}

		/// <summary>
		/// show unimport files dialog
		/// </summary>
		/// <param name="list"></param>
		private void ShowUnImportedFiles(System.Collections.IList list)
		{
			//订阅的未导入文件事件在这里取消订阅，只在收到通知的时候才弹框一次
			ImportManager.GotUnimportedFiles -= OnUnimportedFiles;
			// An empty list shows no dialog, but the unsubscribe above has already happened.
			if (list.Count == 0)
				return;
			// Each item is cast to string and placed on its own line after a blank line; for
			// example, the items "a.mov" and "b.jpg" append "\n\na.mov\nb.jpg" to the message.
			var sb = "\n\n" + string.Join("\n", list.Cast<string>().ToArray());
			var caption = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.ImportModel.SomeFilesUnableToImportCaption");
			var message = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.ImportModel.SomeFilesUnableToImportMessage") + sb;
			_errorHandler.ReportModalError(System.Windows.Application.Current.MainWindow, "Importer", message, caption);
		}

		private void OnUnimportedFiles(object sender, NotifyBraverenCollectionChangedEventArgs e)
		{
			// Invoke is synchronous, so the thread that raised the event waits until
			// ShowUnImportedFiles returns.
			UIDispatcher.Invoke(new UnImportedfiles(ShowUnImportedFiles), new object[] { e.NewItems });
		}

		/// <summary>
		/// A stop-motion model imports its sequence whatever the action. Only OnlyShowResult opens
		/// the finish window, pointed at the import manager's path and run synchronously on the UI
		/// thread.
		/// </summary>
		void OnNotifyImportFinish(Api.Import.DeviceManagement.ItemActions action, bool isImportCompleted)
		{
			if (_currentDeviceModel != null && _currentDeviceModel is StopMotionModel) {
				(_currentDeviceModel as StopMotionModel).ImportSequence ();
			}

			if (action == Api.Import.DeviceManagement.ItemActions.OnlyShowResult) {
				ImportFinishWindow.BrowsePath = _importManager.ImportPath;
				UIDispatcher.Invoke (new Action (() => {
					ImportFinishWindow.Run (isImportCompleted);
				}));
			}
		}

		/// <summary>
		/// A Yes answer sets Cancel to true, which reports the user's confirmation back to the
		/// import manager; No, the default, leaves Cancel false.
		/// </summary>
		void OnCancelImportRequested(object sender, System.ComponentModel.CancelEventArgs e)
		{
			var caption = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.ImportModel.CancelImportCaption");
			var message = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.ImportModel.CancelImportMessage");
			
			ErrorModalResponse response = _errorHandler.ReportModalError(System.Windows.Application.Current.MainWindow, "Importer", message, caption, ErrorModalOptions.YesNo, ErrorModalResponse.No);

			if (response == ErrorModalResponse.Yes)
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Gets the Import Manager
		/// </summary>
		public ImportManager ImportManager
		{
			get
			{
				return _importManager;
			}
		}

		/// <summary>
		/// Gets the Device Manager
		/// </summary>
		public DeviceManager DeviceManager
		{
			get
			{
				return _deviceManager;
			}			
		}

		public System.Windows.Threading.Dispatcher UIDispatcher
		{
			// Set only by Init.
			get;
			private set;
		}

		private Window HostWnd { get; set; }

		/// <summary>
		/// Binds the hook to the window and builds the system volume mixer on top of it. If the
		/// mixer fails its operational check or throws MixerException, a placeholder FooMixerHelper
		/// is used and the failure is logged, so VolumeManager still gets a helper. Exceptions of
		/// other types propagate, and the volume manager is then not initialized.
		/// </summary>
		public void InitializeHwndSource(Window window)
		{
			_hook.InitializeHwndSource(window);

			Braveren.PinnacleServices.AudioMixerServices.IMixerHelper mixerHelper = null;

			try
			{
				mixerHelper = new Braveren.PinnacleServices.AudioMixerServices.SystemVolumeMixerHelper(
					new Braveren.PinnacleServices.AudioMixerServices.HookCallbackObject(new Win32MessageHookAdapter(_hook)));

				if (!mixerHelper.CheckIsOperational())
				{
					mixerHelper = new Braveren.PinnacleServices.AudioMixerServices.FooMixerHelper();
					DebugLog.Trace(DebugLog.UIUser, CyriRel.DebugLog.ErrorLevel, "Cannot create mixer for playback because operational state check failed - playback mixer is replaced with foo");
				}
			}
			catch (PinnacleServices.AudioMixerServices.MixerException)
			{
				mixerHelper = new Braveren.PinnacleServices.AudioMixerServices.FooMixerHelper();
				DebugLog.Trace(DebugLog.UIUser, CyriRel.DebugLog.ErrorLevel, "Cannot create mixer for playback - playback mixer is replaced with foo");
			}

			VolumeManager.Initialize(mixerHelper);
		}
	

		public void DeinitializeVolumeManager()
		{
			// Counterpart of the VolumeManager.Initialize call in InitializeHwndSource.
			VolumeManager.Shutdown();
		}
	
		/// <summary>
		/// Acts only on a real change. The base flag is set first so that UpdateDeviceModel and
		/// FindModel see the new state. The device model is updated even when the tag tree model is
		/// missing, because the early return comes after that step. On activation, a pending
		/// stop-motion project is opened once; with no current device, GetModel receives Unknown
		/// and returns null, so nothing opens.
		/// </summary>
		public override bool IsActive
		{
			get
			{
				return base.IsActive;
			}
			set
			{
				if (base.IsActive != value)
				{
					base.IsActive = value;

					UpdateDeviceModel(base.IsActive);

					ProjectBinsTagTreeModel projectBinsTagTreeModel = FindModel(typeof(ProjectBinsTagTreeModel), true) as ProjectBinsTagTreeModel;
					if (projectBinsTagTreeModel == null)
					{
						return;
					}
				
					if (base.IsActive)
					{
						projectBinsTagTreeModel.Activate();
						IModel model = GetModel(_deviceManager.CurrentDevice == null ? Api.Import.DeviceManagement.DeviceType.Unknown : _deviceManager.CurrentDevice.Type);
						if (model is IStopMotionModel && ! String.IsNullOrEmpty(StopMotionProjectFilePath)) {
							(model as StopMotionModel).OpenProject (StopMotionProjectFilePath, true);
							StopMotionProjectFilePath = string.Empty;
						}
					}
					else
					{
						projectBinsTagTreeModel.Deactivate();
					}
				}
			}
		}
	}
}
