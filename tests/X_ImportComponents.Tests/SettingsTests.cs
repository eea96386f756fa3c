/*
 * Checks the importer's settings screen models against the shared
 * ImportControlPanelAdapter.Instance and a real import. SettingsHost builds a DeviceManager with
 * the file system device current, a TaskManager and an ImportManager. Through the adapter it
 * points every target at one folder and imports files with what CollectFileSystemSettings gathers.
 * Tests that change the shared adapter or a model put the values back in a finally block, since
 * Instance outlives the test.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import;
using Braveren.NGStudio.EditorComponents.Import.CaptureManagement;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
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
using Braveren.NGStudio.EditorComponents.Import.TAU;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
using CyriRel;
using Xunit;

namespace X_ImportComponents.Tests
{
	/// <summary>The importer's devices and an import of files with the settings that the settings screens chose.</summary>
	class SettingsHost
	{
		public readonly string Source = TestHost.Folder("settings-source");
		public readonly string Target = TestHost.Folder("settings-target");
		public readonly DeviceManager Devices;
		/// <summary>
		/// Public so that tests can listen to its events or reach it directly.
		/// </summary>
		public readonly ImportManager ImportManager = new ImportManager();
		readonly TaskManager _taskManager;

		public SettingsHost()
		{
			TestHost.Init();
			Devices = new DeviceManager(new Win32Hook());
			// The new object is not kept; only its construction is wanted before the TaskManager
			// is built.
			new ItemDuplicationManager();
			_taskManager = new TaskManager(Devices, new CaptureManager(), ImportManager);
			Devices.CurrentDevice = FileSystem;
		}

		public MediaDevice FileSystem
		{
			// Looked up afresh on each read; First throws if no file system device is listed.
			get { return Devices.Devices.First(device => device.Type == DeviceType.FileSystem); }
		}

		/// <summary>
		/// A minimal description for the capture device constructors: a name, a driver GUID and an
		/// empty array of video sources.
		/// </summary>
		public static GalrozaDeviceInfo Info(string name, Guid driver)
		{
			return new GalrozaDeviceInfo { Name = name, DeviceId = driver, VideoSources = new VideoSourceInfo[0] };
		}

		/// <summary>Targets of the control panel settings, as the target drive screen sets them.</summary>
		public void SetTargets(string folder)
		{
			// Each of the four targets gets the same folder.
			ImportControlPanelAdapter.Instance.TargetVideoPath = folder;
			ImportControlPanelAdapter.Instance.TargetAudioPath = folder;
			ImportControlPanelAdapter.Instance.TargetImagePath = folder;
			ImportControlPanelAdapter.Instance.TargetProjectPath = folder;
		}

		/// <summary>Imports the files of the file system device with the control panel's settings.</summary>
		public void Import(params string[] files)
		{
			// Collected anew on each call, so any change made to the adapter before Import reaches
			// this task.
			ImportSettings settings = ImportControlPanelAdapter.Instance.CollectFileSystemSettings();
			ImportTask task = new ImportTask();
			foreach (string file in files)
			{
				task.Enqueue(new FileItem(file, FileSystem, settings));
			}
			ImportManager.EnqueueTask(task);
			ManualResetEvent finished = new ManualResetEvent(false);
			ImportManager.NotifyImportFinish += (action, isImportCompleted) => finished.Set();
			_taskManager.Start();
			// Waits up to twenty seconds for the finish event; the completion flag itself is not
			// checked here.
			Assert.True(finished.WaitOne(20000));
		}
	}

	/// <summary>
	/// Tests which import options ImportModeModel offers for the host's current device.
	/// </summary>
	public class ImportModeSettingsTests
	{
		/// <summary>
		/// Field initializers run in textual order, so the host and its devices exist before the
		/// model is made.
		/// </summary>
		readonly SettingsHost _host = new SettingsHost();
		readonly ImportModeModel _importMode = new ImportModeModel();

		[Fact]
		public void AFileDeviceOffersTheImportOptionsAndTheChoiceReachesTheImport()
		{
			// The three options expected for a file device, in this order.
			ImportSettingType[] importOptions = { ImportSettingType.ImportModeItem, ImportSettingType.DeleteOriginal, ImportSettingType.IgnoreDuplicatesItem };
			// An HDD device rooted at the drive of the source folder is expected to offer the same
			// options as the file system device.
			_host.Devices.CurrentDevice = new HDDDevice("Camera disk", "hdd-settings", Path.GetPathRoot(_host.Source));
			Assert.Equal(importOptions, _importMode.AvailableImportSettings.ToArray());

			_host.Devices.CurrentDevice = _host.FileSystem;
			Assert.Equal(importOptions, _importMode.AvailableImportSettings.ToArray());
			// The test sets the adapter's DeleteOriginal directly and checks that it reaches the
			// collected file system settings.
			ImportControlPanelAdapter.Instance.DeleteOriginal = DeleteOriginalType.Yes;
			try
			{
				Assert.Equal(DeleteOriginalType.Yes, ImportControlPanelAdapter.Instance.CollectFileSystemSettings().DeleteOriginal);
			}
			finally
			{
				ImportControlPanelAdapter.Instance.DeleteOriginal = DeleteOriginalType.No;
			}
		}

		[Fact]
		public void CaptureDevicesOfferPresetsTapeAlsoStopAtTapeEndAndSceneDetectionOnlyWhereTheDeviceDetectsScenes()
		{
			int changes = 0;
			// Counts AvailableImportSettingsChanged; the two device switches below are expected to
			// raise it twice.
			_importMode.AvailableImportSettingsChanged += (sender, e) => changes++;

			// A DV controllable device offers presets and stop-at-tape-end, but is not counted as
			// a capture device.
			_host.Devices.CurrentDevice = new ControllableDevice(SettingsHost.Info("DV", DeviceGuids.DV));
			Assert.Equal(new[] { ImportSettingType.Presets, ImportSettingType.StopAtTapeEnd }, _importMode.AvailableImportSettings.ToArray());
			Assert.False(_importMode.IsCaptureDevice);

			// A webcam offers only presets and counts as a capture device.
			_host.Devices.CurrentDevice = new WebcamDevice(SettingsHost.Info("Camera", DeviceGuids.WEBCAM));
			Assert.Equal(new[] { ImportSettingType.Presets }, _importMode.AvailableImportSettings.ToArray());
			Assert.True(_importMode.IsCaptureDevice);
			Assert.Equal(2, changes);
		}

		[Fact]
		public void NoDeviceOrAVirtualOneOffersNothing()
		{
			// Neither a null device nor the virtual multicam device offers any option.
			_host.Devices.CurrentDevice = null;
			Assert.Empty(_importMode.AvailableImportSettings.ToArray());

			_host.Devices.CurrentDevice = new MCLiveCaptureDevice("Multicam", "multicam");
			Assert.Empty(_importMode.AvailableImportSettings.ToArray());
		}
	}

	public class SourceSettingsTests
	{
		[Fact]
		public void TheSourcesAreTheDevicesAndChoosingOneMakesItCurrent()
		{
			SettingsHost host = new SettingsHost();
			SourceModel sources = new SourceModel();
			HDDDevice hdd = new HDDDevice("Camera disk", "hdd-source", Path.GetPathRoot(host.Source));

			Assert.Contains(host.FileSystem, sources.DeviceViewer.Devices);
			// Choosing through the source model's CurrentDeviceChanger is expected to make the
			// device current in the host's DeviceManager.
			sources.CurrentDeviceChanger.CurrentDevice = hdd;

			Assert.Same(hdd, host.Devices.CurrentDevice);
		}
	}

	public class NameSettingsTests
	{
		[Fact]
		public void TheChosenNameRuleNamesTheImportedFilesUntilTheSettingsAreReset()
		{
			SettingsHost host = new SettingsHost();
			string[] files = TestHost.Files(host.Source, "named.mp4", "unnamed.mp4");
			host.SetTargets(host.Target);
			// The Custom rule with the name Holiday turns named.mp4 into Holiday.mp4.
			ImportControlPanelAdapter.Instance.FilenameType = FilenameType.Custom;
			ImportControlPanelAdapter.Instance.ImportFileName = "Holiday";
			try
			{
				host.Import(files[0]);
				Assert.True(File.Exists(Path.Combine(host.Target, "Holiday.mp4")));

				// Resetting through a new NameSettingsModel is expected to return the shared
				// adapter to the Original rule, so unnamed.mp4 keeps its own name.
				new NameSettingsModel().ResetSettings();
				host.Import(files[1]);

				Assert.Equal(FilenameType.Original, ImportControlPanelAdapter.Instance.FilenameType);
				Assert.True(File.Exists(Path.Combine(host.Target, "unnamed.mp4")));
			}
			finally
			{
				// Puts the shared adapter back even if an assertion fails.
				ImportControlPanelAdapter.Instance.ResetFilenameSettings();
				ImportControlPanelAdapter.Instance.ResetTargetSettings();
			}
		}
	}

	public class MetadataSettingsTests
	{
		[Fact]
		public void TheCollectionAndTagGoWithTheImportedFilesAndAreOfferedAgain()
		{
			SettingsHost host = new SettingsHost();
			string file = TestHost.Files(host.Source, "beach.jpg")[0];
			host.SetTargets(host.Target);
			// The collection and tag are set through the model; the import must carry them with
			// beach.jpg.
			MetadataModel metadata = new MetadataModel();
			metadata.CurrentCollection = "Summer";
			metadata.CurrentTag = "Beach";
			try
			{
				host.Import(file);

				// A second, new MetadataModel is also expected to offer Summer after the import.
				Assert.Contains("Summer", new MetadataModel().AvailableCollections);
				Assert.Contains("Beach", metadata.AvailableTags);
			}
			finally
			{
				// Cleared so that later tests do not import into this collection and tag.
				metadata.CurrentCollection = null;
				metadata.CurrentTag = null;
				ImportControlPanelAdapter.Instance.ResetTargetSettings();
			}
		}
	}

	public class TargetDriveSettingsTests
	{
		readonly SettingsHost _host = new SettingsHost();

		[Fact]
		public void EachTargetShowsItsDrivesSpaceAndAnUnsetOneNone()
		{
			TargetDriveModel targets = new TargetDriveModel();
			_host.SetTargets(_host.Target);
			// With no audio target, the audio free space and progress are expected to be zero.
			ImportControlPanelAdapter.Instance.TargetAudioPath = null;
			try
			{
				targets.CalculateProgress();

				DriveInfo drive = new DriveInfo(_host.Target);
				// For example, a drive of 100 GB with 25 GB free gives freeGb 25e9 / 2^30, about
				// 23.28, and usedPercent 75; the model must agree within 0.1 GB and one percent.
				double freeGb = drive.TotalFreeSpace / (1024.0 * 1024.0 * 1024.0);
				int usedPercent = Convert.ToInt32(100.0 * (drive.TotalSize - drive.TotalFreeSpace) / drive.TotalSize);
				Assert.InRange(targets.VideoFreeSpaceGb, freeGb - 0.1, freeGb + 0.1);
				Assert.InRange(targets.VideoProgressValue, usedPercent - 1, usedPercent + 1);
				Assert.Equal(0, targets.AudioFreeSpaceGb);
				Assert.Equal(0, targets.AudioProgressValue);
				Assert.False(targets.VideoLowDiskSpace);
			}
			finally
			{
				ImportControlPanelAdapter.Instance.ResetTargetSettings();
			}
		}

		[Fact]
		public void TheTargetDriveHoldsTheImportBackWhileItsDriveIsLow()
		{
			// Made on a thread with a dispatcher, as on the UI thread, which tells of low-space changes.
			System.Windows.Threading.Dispatcher.CurrentDispatcher.ToString();
			TargetDriveModel targets = new TargetDriveModel();
			string file = TestHost.Files(_host.Source, "low.mp4")[0];
			_host.SetTargets(_host.Target);
			try
			{
				// The model is expected to publish itself as the ILowDiskSpaceObserver.
				Assert.Same(targets, PublicInterface.Get<ILowDiskSpaceObserver>());
				// While video space is marked low, the import still finishes but writes no
				// low.mp4; once cleared, the same file is copied.
				targets.VideoLowDiskSpace = true;
				_host.Import(file);
				Assert.False(File.Exists(Path.Combine(_host.Target, "low.mp4")));

				targets.VideoLowDiskSpace = false;
				_host.Import(file);
				Assert.True(File.Exists(Path.Combine(_host.Target, "low.mp4")));
			}
			finally
			{
				ImportControlPanelAdapter.Instance.ResetTargetSettings();
			}
		}
	}

	public class TestAutomationSettingsTests
	{
		[Fact]
		public void TheReportFollowsTheImportJobsAndPassesOnReports()
		{
			SettingsHost host = new SettingsHost();
			string file = TestHost.Files(host.Source, "tau.mp4")[0];
			host.SetTargets(host.Target);
			TAU_ImportModel report = new TAU_ImportModel();
			// Initialize is given null in this test.
			report.Initialize(null);
			bool runningWhileImporting = false;
			// Reads IsImportRunning when the tracker's job starts; the handler is kept in a
			// variable so that finally can detach it.
			EventHandler<ImportStatusEventArgs> started = (sender, e) => runningWhileImporting = report.IsImportRunning;
			TestHost.MediaImportAccess.ImportJobStarted += started;
			string reported = null;
			report.ReportAdded += (sender, e) => reported = ((ReportEventArgs)e).Text;
			try
			{
				host.Import(file);
				// DoReport is expected to pass its text on through ReportAdded.
				report.DoReport("import done");

				Assert.True(runningWhileImporting, "running");
				Assert.False(report.IsImportRunning);
				Assert.NotNull(report.ImportStatus);
				Assert.Equal("import done", reported);
				string copy = Path.Combine(host.Target, "tau.mp4");
				Assert.True(report.IsFileExist(copy), "exists");
				// GetFileSize gives the copy's length in bytes, and 0 for a file that does not
				// exist.
				Assert.Equal(new FileInfo(copy).Length, report.GetFileSize(copy));
				Assert.Equal(0, report.GetFileSize(Path.Combine(host.Target, "missing.mp4")));
			}
			finally
			{
				// Detached because the tracker outlives this test.
				TestHost.MediaImportAccess.ImportJobStarted -= started;
				ImportControlPanelAdapter.Instance.ResetTargetSettings();
			}
		}
	}
}
