/*
 * Tests three parts of the importer: the ImportCommands that open the import tool, the
 * ImportControlPanelAdapter that turns panel values into ImportSettings and CaptureSettings, and
 * the MediaDevice selection that a handler may refuse. The command tests publish an
 * ImportToolProbe as IImportTool, which records each call it gets as a string so that the order of
 * the calls can be asserted. The settings tests publish their own panel models and build a fresh
 * adapter over them, filled with the same values before each test. Each test then checks what a
 * Collect method carries over, overrides or falls back to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.CyriRel;
using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.ControlPanelComponents;
using Braveren.NGStudio.EditorComponents.Import;
using Braveren.NGStudio.EditorComponents.Import.CaptureManagement;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Hook;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Braveren.PinnacleServices.AssetDb;
using Xunit;

namespace X_ImportComponents.Tests
{
	/// <summary>The host's import commands (ImportCommands), each opening the import tool in its mode.</summary>
	public class ImporterCommandsTests
	{
		/// <summary>
		/// Static, so that the commands, set up once in the static constructor, and every test of
		/// the class share the same probe.
		/// </summary>
		static readonly ImportToolProbe Tool = new ImportToolProbe();

		static ImporterCommandsTests()
		{
			// The commands get a tracker of their own: on each import job they ask WPF to look at the commands again,
			// which cannot load here, so they must not hear the jobs of the other tests.
			TestHost.Init();
			// Both are published before RunClassConstructor forces the type initializer of
			// ImportCommands to run now, while they are in place.
			PublicInterface.Publish<IImportTool>(Tool);
			PublicInterface.Publish<IMediaImportTracker>(new MediaImportAccess());
			RuntimeHelpers.RunClassConstructor(typeof(ImportCommands).TypeHandle);
			TestHost.Init();
		}

		public ImporterCommandsTests()
		{
			TestHost.Init();
			// Calls is cleared for each test, since the probe outlives them.
			Tool.Calls.Clear();
		}

		[Theory]
		[InlineData("ImportAnalogCapture", ImportMode.AnalogCapture)]
		[InlineData("ImportDvCapture", ImportMode.DigitalVideo)]
		[InlineData("ImportDvd", ImportMode.DvdBd)]
		[InlineData("ImportDigiCam", ImportMode.DigitalCamera)]
		[InlineData("ImportStopMotion", ImportMode.StopMotion)]
		[InlineData("ImportGeneral", ImportMode.Generic)]
		public void EachCommandOpensTheImporterInItsMode(string command, ImportMode mode)
		{
			// Each command is a static property read by name through reflection; GetProperty
			// returns null for a name that does not match, and the test then fails on a null
			// reference.
			ICommand registered = (ICommand)typeof(ImportCommands).GetProperty(command).GetValue(null, null);

			// A null parameter carries no collection or project, so only the Open call is
			// expected.
			registered.Execute(null);

			Assert.Equal(new[] { "Open " + mode }, Tool.Calls);
		}

		[Fact]
		public void GeneralImportIntoACollectionSetsTheCollectionAndStaysOnUntilTheToolCloses()
		{
			// A successful Open is what the test expects to turn the command's State on; the field
			// is set back to false at the end because the probe is shared.
			Tool.OpenResult = true;

			// A string parameter is taken as a collection name, which is set before the tool is
			// opened.
			ImportCommands.ImportGeneral.Execute("Holiday");

			Assert.Equal(new[] { "Collection Holiday", "Open Generic" }, Tool.Calls);
			Assert.True(ImportCommands.ImportGeneral.State);
			// Close raises ImportToolClosed, and State is expected to go off only then.
			Tool.Close();
			Assert.False(ImportCommands.ImportGeneral.State);
			Tool.OpenResult = false;
		}

		[Fact]
		public void GeneralImportOfAnImportedProjectRecordOpensStopMotionWithThatProject()
		{
			string project = TestHost.Files(TestHost.Folder("projects"), "Clay.axps")[0];
			// The project is run through the tracker so that the asset database holds a record for
			// it, whose id is then looked up.
			TestHost.MediaImportAccess.PrepareFileImport(project, null);
			TestHost.MediaImportAccess.ImportFile(null);
			uint id;
			Assert.True(PublicInterface.Get<IAssetDbQuery>().FindRecord(new DbFileRecordKeyPattern(project), out id));

			// Given a record id instead of a string, the command is expected to pass the record's
			// path as the project and to open StopMotion.
			ImportCommands.ImportGeneral.Execute(id);

			Assert.Equal(new[] { "Project " + project, "Open StopMotion" }, Tool.Calls);
		}

		/// <summary>Stands in for the import tool: records what the commands ask of it.</summary>
		class ImportToolProbe : IImportTool
		{
			/// <summary>
			/// Holds the entries "Open &lt;mode&gt;", "Collection &lt;name&gt;" and "Project
			/// &lt;path&gt;" in the order they arrived.
			/// </summary>
			public readonly List<string> Calls = new List<string>();
			/// <summary>
			/// What Open returns; it stays false unless a test sets it.
			/// </summary>
			public bool OpenResult;

			public event Action ImportToolClosed;

			public void Close()
			{
				ImportToolClosed?.Invoke();
			}

			/// <summary>
			/// Records only the mode; johanssonUIMode is ignored.
			/// </summary>
			public bool Open(ImportMode importMode, bool johanssonUIMode)
			{
				Calls.Add("Open " + importMode);
				return OpenResult;
			}

			public bool Open(ImportMode importMode)
			{
				// The one-argument overload passes true and records through the other overload.
				return Open(importMode, true);
			}

			public void SetCurrentCollectionName(string name)
			{
				Calls.Add("Collection " + name);
			}

			public void SetStopMotionProjectFile(string filePath)
			{
				Calls.Add("Project " + filePath);
			}

			public bool IsImporterRunning()
			{
				return false;
			}

			public void Clear()
			{
			}
		}
	}

	/// <summary>The importer's settings in the host's control panel, as ImportControlPanelAdapter collects them for a task.
	/// Each test has panels and an adapter of its own, so the importer's shared adapter is left as it is.</summary>
	public class ImporterSettingsTests : IDisposable
	{
		readonly ImporterControlPanelModel _panel = new ImporterControlPanelModel();
		readonly ImporterInvisibleControlPanelModel _invisiblePanel = new ImporterInvisibleControlPanelModel();
		readonly ImportControlPanelAdapter _adapter;

		public ImporterSettingsTests()
		{
			// The shared adapter is made (once) over the host's panels before these tests publish their own.
			TestHost.Init();
			RuntimeHelpers.RunClassConstructor(typeof(ImportControlPanelAdapter).TypeHandle);
			PublicInterface.Publish<IImporterControlPanelModel>(_panel);
			PublicInterface.Publish<IImporterInvisibleControlPanelModel>(_invisiblePanel);
			// Built after the publishing, so that it works over this test's _panel and
			// _invisiblePanel.
			_adapter = new ImportControlPanelAdapter();
			_adapter.TargetVideoPath = @"D:\Video";
			_adapter.TargetVideoSubfolderPath = "Trip";
			_adapter.TargetVideoSubfolderType = SubfolderType.Custom;
			_adapter.TargetImagePath = @"D:\Photos";
			_adapter.TargetImageSubfolderType = SubfolderType.DateDaily;
			_adapter.TargetAudioPath = @"D:\Music";
			_adapter.TargetProjectPath = @"D:\Projects";
			// Move, Yes and Autorename are values that some Collect methods are expected to
			// override.
			_adapter.ItemAction = ItemActions.Move;
			_adapter.DeleteOriginal = DeleteOriginalType.Yes;
			_adapter.IgnoreDuplication = IgnoreDuplicationMode.Autorename;
			_adapter.FilenameType = FilenameType.Custom;
			_adapter.CurrentCollection = "Holiday";
			_adapter.CurrentTag = "Beach";
			_adapter.ImportFileName = "Trip";
			// These names are empty, so the stop-motion, snapshot and capture settings are
			// expected to fall back to "StopMotion", "Snapshot" and "Capture".
			_adapter.StopMotionFileName = string.Empty;
			_adapter.SnapshotFileName = string.Empty;
			_adapter.CaptureFileName = string.Empty;
			_adapter.DvdBdFileName = string.Empty;
		}

		public void Dispose()
		{
			// Init runs again after the test, since the constructor published panels of its own.
			TestHost.Init();
		}

		[Fact]
		public void AnImportTaskTakesThePanelsTargetsNamingAndCollectionButAlwaysImports()
		{
			ImportSettings settings = _adapter.CollectImportSettings();

			Assert.Equal(@"D:\Video", settings.VideoFolder);
			Assert.Equal("Trip", settings.VideoSubfolder);
			Assert.Equal(SubfolderType.Custom, settings.VideoSubfolderType);
			Assert.Equal(@"D:\Photos", settings.PictureFolder);
			Assert.Equal(SubfolderType.DateDaily, settings.PictureSubfolderType);
			Assert.Equal(@"D:\Music", settings.AudioFolder);
			Assert.Equal("Trip", settings.Filename);
			Assert.Equal(FilenameType.Custom, settings.FilenameType);
			// The adapter holds Move, but an import task always gets Import.
			Assert.Equal(ItemActions.Import, settings.ItemAction);
			Assert.Equal(DeleteOriginalType.Yes, settings.DeleteOriginal);
			Assert.Equal(IgnoreDuplicationMode.Autorename, settings.IgnoreDuplication);
			Assert.Equal("Holiday", settings.CurrentCollection);
			Assert.Equal("Beach", settings.CurrentTag);
			// The project target is left out of an import task, unlike in
			// CollectFileSystemSettings.
			Assert.Null(settings.ProjectFolder);
		}

		[Fact]
		public void WithoutAFileNameTheDefaultNameOfTheImportIsUsed()
		{
			_adapter.ImportFileName = string.Empty;

			// With an empty ImportFileName, each collector gives a fixed default string; the
			// DVD/BD collector has one of its own.
			Assert.Equal("Braveren.NGStudio.EditorComponents.Import.ControlPanelAdpter.ImportFileName", _adapter.CollectImportSettings().Filename);
			Assert.Equal("Braveren.NGStudio.EditorComponents.Import.ControlPanelAdpter.ImportFileName", _adapter.CollectFileSystemSettings().Filename);
			Assert.Equal("Braveren.NGStudio.EditorComponents.Import.ControlPanelAdpter.ImportFileNameDVD", _adapter.CollectDVDBDSettings().Filename);
		}

		[Fact]
		public void AFileSystemImportKeepsTheActionAndCarriesTheProjectFolderAndAnimation()
		{
			_adapter.ImportAsAnimation = ImportAsAnimationMode.Yes;

			ImportSettings settings = _adapter.CollectFileSystemSettings();

			// Unlike CollectImportSettings, the file system settings keep the adapter's Move and
			// its project folder.
			Assert.Equal(ItemActions.Move, settings.ItemAction);
			Assert.Equal(@"D:\Projects", settings.ProjectFolder);
			Assert.True(settings.ImportAsAnimation);
			// Only ImportAsAnimationMode.Yes sets the flag; AnalyzeMotion leaves it false.
			_adapter.ImportAsAnimation = ImportAsAnimationMode.AnalyzeMotion;
			Assert.False(_adapter.CollectFileSystemSettings().ImportAsAnimation);
		}

		[Fact]
		public void DiscFramesAndSnapshotsNeverDeleteOriginalsAndIgnoreDuplicates()
		{
			ImportSettings disc = _adapter.CollectDVDBDSettings();
			ImportSettings frames = _adapter.CollectStopMotionSettings();
			ImportSettings snapshots = _adapter.CollectSnapshotSettings();

			Assert.Equal(FilenameType.Custom, disc.FilenameType);
			Assert.Equal(FilePrefixType.None, disc.FilePrefixType);
			// The adapter's Yes and Autorename are overridden to No and IgnoreDuplication for all
			// three kinds.
			foreach (ImportSettings settings in new[] { disc, frames, snapshots })
			{
				Assert.Equal(DeleteOriginalType.No, settings.DeleteOriginal);
				Assert.Equal(IgnoreDuplicationMode.IgnoreDuplication, settings.IgnoreDuplication);
			}
			// Frames and snapshots are named by creation time, and each uses its kind's name both
			// as the file name and as the subfolder.
			Assert.Equal(FilenameType.CreationTimeStamp, frames.FilenameType);
			Assert.Equal("StopMotion", frames.Filename);
			Assert.Equal("StopMotion", frames.ImportSubfolder);
			Assert.Equal(FilenameType.CreationTimeStamp, snapshots.FilenameType);
			Assert.Equal("Snapshot", snapshots.Filename);
			Assert.Equal("Snapshot", snapshots.ImportSubfolder);
		}

		[Fact]
		public void ACaptureGoesToTheVideoTargetWithTheSceneDetection()
		{
			_adapter.SceneDetectMethod = SceneDetectMethod.Manual;
			_adapter.SceneDetectionInterval = 30;

			CaptureSettings settings = _adapter.CollectCaptureSettings();

			// A capture takes the video target, subfolder and subfolder type, and the empty
			// CaptureFileName falls back to "Capture".
			Assert.Equal(@"D:\Video", settings.FolderPath);
			Assert.Equal("Trip", settings.Subfolder);
			Assert.Equal(SubfolderType.Custom, settings.SubfolderType);
			Assert.Equal("Capture", settings.CaptureFileName);
			Assert.Equal("Holiday", settings.CurrentCollection);
			Assert.Equal(SceneDetectMethod.Manual, settings.SceneDetectionSettings.Method);
			Assert.Equal(30, settings.SceneDetectionSettings.Interval);
		}

		[Fact]
		public void ShutdownSavesBothPanelsWithTheDevicesAudioSettings()
		{
			_adapter.AudioSettings["Webcam 1"] = new AudioSettings
			{
				DeviceName = "Webcam 1", Volume = new CyriRel.DeviceParameter { Value = 80 }, Balance = new CyriRel.DeviceParameter()
			};

			// Shutdown writes the adapter's values into SavedValues, some into the visible panel
			// and some into the invisible one.
			_adapter.Shutdown();

			DeviceSettingsDictionary<AudioSettings> saved = new DeviceSettingsDictionary<AudioSettings>();
			// The audio settings are saved as a list of strings and read back through Deserialize;
			// a volume of 80 must survive the trip.
			saved.Deserialize((List<string>)_invisiblePanel.SavedValues["AudioSettings"]);
			Assert.Equal(80, saved["Webcam 1"].Volume.Value);
			Assert.Equal(@"D:\Video", _panel.SavedValues["TargetVideoPath"]);
			Assert.Equal("Holiday", _invisiblePanel.SavedValues["CurrentCollection"]);
		}
	}

	/// <summary>Choosing an item of a source: the importer's screen may refuse the change (ImportView answers
	/// SelectedItemChanging through IsSelectionChangingValid).</summary>
	public class ImporterSourceSelectionTests
	{
		readonly MediaDevice _device;

		public ImporterSourceSelectionTests()
		{
			TestHost.Init();
			// The first device listed; the test only needs some MediaDevice.
			_device = new DeviceManager(new Win32Hook()).Devices.First();
		}

		[Fact]
		public void ARefusedChangeKeepsTheSelectedItemUntilAChangeIsAllowed()
		{
			object first = new object();
			object second = new object();
			// Set before the handlers are attached, so this change is not counted.
			_device.SelectedItem = first;
			bool refuse = true;
			int changes = 0;
			_device.SelectedItemChanged += (sender, e) => changes++;
			// The Changing handler answers through the sender's IsSelectionChangingValid; while
			// refuse is true, the new value is dropped and SelectedItemChanged does not fire.
			_device.SelectedItemChanging += (sender, e) => ((MediaDevice)sender).IsSelectionChangingValid = !refuse;

			_device.SelectedItem = second;
			Assert.Same(first, _device.SelectedItem);
			Assert.Equal(0, changes);

			refuse = false;
			// Once it is allowed, the same assignment goes through and SelectedItemChanged fires
			// exactly once.
			_device.SelectedItem = second;
			Assert.Same(second, _device.SelectedItem);
			Assert.Equal(1, changes);
		}
	}
}
