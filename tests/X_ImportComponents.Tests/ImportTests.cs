/*
 * Runs real imports of files from a source folder into a target folder through the file system
 * device. Each test builds its own DeviceManager, TaskManager and ImportManager. The Import helper
 * queues one ImportTask of FileItems, listens for NotifyImportFinish and starts the TaskManager.
 * It then blocks for up to twenty seconds and returns the completion flag of the finish event.
 * Other tests call ImportTask directly: to group numbered pictures into an animation, to pause and
 * cancel a run on their own thread, or to read the destination path that a FileItem builds from
 * the settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.CaptureManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Hook;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.ItemDuplicationManagement;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
using Xunit;

namespace X_ImportComponents.Tests
{
	/// <summary>The import of a device's files, as the importer joins DeviceManager, TaskManager and ImportManager.</summary>
	public class ImportTests
	{
		readonly DeviceManager _devices;
		/// <summary>
		/// Made in the field initializer, before the constructor body runs, so it is ready when the
		/// TaskManager is handed it below.
		/// </summary>
		readonly ImportManager _importManager = new ImportManager();
		readonly TaskManager _taskManager;
		readonly MediaDevice _device;
		/// <summary>
		/// The tests write their fixture files into _source and check the copies in _target.
		/// </summary>
		readonly string _source = TestHost.Folder("card");
		readonly string _target = TestHost.Folder("target");

		public ImportTests()
		{
			TestHost.Init();
			_devices = new DeviceManager(new Win32Hook());
			// The new object is not kept, so only its construction is wanted here; the duplicate
			// checks below run after it.
			new ItemDuplicationManager();
			_taskManager = new TaskManager(_devices, new CaptureManager(), _importManager);
			// First throws if no listed device has the FileSystem type, so every test needs that
			// device to be present.
			_device = _devices.Devices.First(device => device.Type == DeviceType.FileSystem);
			_devices.CurrentDevice = _device;
		}

		/// <summary>
		/// Points every target folder at _target, copies rather than moves, and skips files seen
		/// before; tests change single fields of the returned object.
		/// </summary>
		ImportSettings Settings()
		{
			return new ImportSettings
			{
				VideoFolder = _target, AudioFolder = _target, PictureFolder = _target, ProjectFolder = _target,
				ItemAction = ItemActions.Copy, IgnoreDuplication = IgnoreDuplicationMode.IgnoreDuplication
			};
		}

		/// <summary>
		/// Returns the isImportCompleted flag of the finish event; a timeout fails the test instead
		/// of returning.
		/// </summary>
		bool Import(ImportSettings settings, params string[] files)
		{
			ImportTask task = new ImportTask();
			foreach (string file in files)
			{
				task.Enqueue(new FileItem(file, _device, settings));
			}
			_importManager.EnqueueTask(task);
			bool completed = false;
			ManualResetEvent finished = new ManualResetEvent(false);
			// A handler is added on each call, so within one test the handlers of earlier calls
			// are still attached.
			_importManager.NotifyImportFinish += (action, isImportCompleted) => { completed = isImportCompleted; finished.Set(); };
			// The task runs through the TaskManager here, while the stop-motion test below starts
			// the ImportManager directly.
			_taskManager.Start();
			Assert.True(finished.WaitOne(20000));
			return completed;
		}

		[Fact]
		public void FilesOfAFolderAreCopiedToTheirTargetFolders()
		{
			string[] files = TestHost.Files(_source, "clip.mp4", "photo.jpg");
			ImportSettings settings = Settings();
			// Videos go under the custom subfolder Holiday; pictures have no subfolder set and are
			// expected in the target root.
			settings.VideoSubfolderType = SubfolderType.Custom;
			settings.VideoSubfolder = "Holiday";

			Assert.Equal(TaskMode.Import, _taskManager.Mode);
			Assert.True(Import(settings, files));

			// The copy keeps the text that TestHost.Files wrote into the source, and with Copy the
			// source at files[0] stays in place.
			Assert.Equal("content of clip.mp4", File.ReadAllText(Path.Combine(_target, "Holiday", "clip.mp4")));
			Assert.True(File.Exists(Path.Combine(_target, "photo.jpg")));
			Assert.True(File.Exists(files[0]));
			Assert.False(_taskManager.IsRunning);
			Assert.Equal(_target, _importManager.ImportPath);
		}

		[Fact]
		public void AStopMotionRunWithoutFramesStillFinishes()
		{
			ManualResetEvent finished = new ManualResetEvent(false);
			_importManager.NotifyImportFinish += (action, isImportCompleted) => finished.Set();

			// A null task is queued, the case of a stop-motion run that has no frames; the run
			// must still raise the finish event.
			_importManager.EnqueueTask(null);
			_importManager.Start();

			Assert.True(finished.WaitOne(20000));
			Assert.False(_importManager.IsRunning);
		}

		[Fact]
		public void FilesImportedBeforeAreSkippedOrCopiedAgainAsTheSettingsSay()
		{
			string[] files = TestHost.Files(_source, "again.jpg");
			Import(Settings(), files);

			// A second import of the same file with IgnoreDuplication must not make a renamed
			// copy, while Autorename makes again(1).jpg.
			Import(Settings(), files);
			Assert.False(File.Exists(Path.Combine(_target, "again(1).jpg")));

			ImportSettings settings = Settings();
			settings.IgnoreDuplication = IgnoreDuplicationMode.Autorename;
			Import(settings, files);
			Assert.True(File.Exists(Path.Combine(_target, "again(1).jpg")));
		}

		[Fact]
		public void OriginalsAreDeletedAfterTheCopyWhenAsked()
		{
			string[] files = TestHost.Files(_source, "moved.mp4");
			ImportSettings settings = Settings();
			settings.DeleteOriginal = DeleteOriginalType.Yes;

			Import(settings, files);

			Assert.False(File.Exists(files[0]));
			Assert.True(File.Exists(Path.Combine(_target, "moved.mp4")));
		}

		[Fact]
		public void AFileThatCouldNotBeCopiedIsListedAsNotImported()
		{
			// gone.mp4 is never written, so its copy fails.
			string gone = Path.Combine(_source, "gone.mp4");
			System.Collections.IList unimported = null;
			// The list names the target paths of the failed items, not their sources; only the
			// last list raised is kept.
			_importManager.GotUnimportedFiles += (sender, e) => unimported = e.NewItems;

			Import(Settings(), gone);

			Assert.Equal(new[] { Path.Combine(_target, "gone.mp4") }, unimported.Cast<string>());
			Assert.DoesNotContain(Path.Combine(_target, "gone.mp4"), TestHost.MediaImportAccess.ImportedFiles);
		}

		[Fact]
		public void AFileThatCouldNotBeReadIsListedAsNotImported()
		{
			string[] files = TestHost.Files(_source, "locked.mp4");
			System.Collections.IList unimported = null;
			_importManager.GotUnimportedFiles += (sender, e) => unimported = e.NewItems;

			// FileShare.None holds the source open with no sharing for the whole import, so the
			// copy cannot read it.
			using (File.Open(files[0], FileMode.Open, FileAccess.ReadWrite, FileShare.None))
			{
				Import(Settings(), files);
			}

			Assert.Equal(new[] { Path.Combine(_target, "locked.mp4") }, unimported.Cast<string>());
			Assert.DoesNotContain(Path.Combine(_target, "locked.mp4"), TestHost.MediaImportAccess.ImportedFiles);
		}

		[Fact]
		public void APictureNamedWithALongNumberIsNoAnimationFrame()
		{
			// The thirteen-digit run in the name is expected not to count as a frame number, so
			// the picture comes back unchanged as a single item.
			string[] files = TestHost.Files(_source, "photo_1714567890123.png");

			var items = ImportTask.GetItemsAsAnimationImport(files.Select(file => (ImportItem)new FileItem(file, _device, Settings())).ToList());

			Assert.Equal(new[] { "photo_1714567890123.png" }, items.Select(item => item.FileName));
		}

		[Fact]
		public void DateSubfoldersAndNameRulesBuildTheDestination()
		{
			string file = TestHost.Files(_source, "day.jpg")[0];
			File.SetCreationTime(file, new DateTime(2020, 1, 2, 3, 4, 5));
			File.SetLastWriteTime(file, new DateTime(2020, 1, 2, 3, 4, 5));
			ImportSettings settings = Settings();
			settings.PictureSubfolderType = SubfolderType.DateMonthly;
			settings.FilenameType = FilenameType.Custom;
			settings.Filename = "Trip";

			// The monthly folder name comes from today's date, not from the file's 2020 date, and
			// the custom name Trip keeps the .jpg extension.
			Assert.Equal(Path.Combine(_target, DateTime.Today.ToString("yyyy-MM"), "Trip.jpg"), new FileItem(file, _device, settings).GetDestinationFilePath());

			settings.PictureSubfolderType = SubfolderType.DateDaily;
			settings.FilenameType = FilenameType.CreationTimeStamp;
			// With CreationTimeStamp, the time 2020-01-02 03:04:05 set above becomes the name
			// "2020-01-02 03-04-05".
			Assert.Equal(Path.Combine(_target, DateTime.Today.ToString("yyyy-MM-dd"), "2020-01-02 03-04-05.jpg"), new FileItem(file, _device, settings).GetDestinationFilePath());

			settings.PictureSubfolderType = SubfolderType.Root;
			// With Root, the ImportSubfolder Snapshot takes the place of a date folder.
			settings.ImportSubfolder = "Snapshot";
			Assert.Equal(Path.Combine(_target, "Snapshot", "2020-01-02 03-04-05.jpg"), new FileItem(file, _device, settings).GetDestinationFilePath());
		}

		[Fact]
		public void ACancelledTaskLeavesNoPartCopyAndAPausedOneWaits()
		{
			string file = Path.Combine(_source, "long.mp4");
			File.WriteAllBytes(file, new byte[4 * 1024 * 1024]);
			ImportTask task = new ImportTask();
			task.Enqueue(new FileItem(file, _device, Settings()));
			// Paused before PerformImport starts, so the run must wait; Join(300) returning false
			// shows that it is still waiting.
			task.PauseRun();
			Thread run = new Thread(() => task.PerformImport());
			run.Start();

			Assert.False(run.Join(300));
			// Cancel must release the paused run within five seconds and leave no partial long.mp4
			// in the target.
			task.Cancel();
			Assert.True(run.Join(5000));

			Assert.True(task.IsCanceled);
			Assert.False(File.Exists(Path.Combine(_target, "long.mp4")));
		}

		[Fact]
		public void NumberedPicturesBecomeOneAnimation()
		{
			// The three numbered shot pictures form one group; single7.png has no siblings and
			// clip.mp4 is no picture, so both stay single items.
			string[] files = TestHost.Files(_source, "shot01.png", "shot02.png", "shot03.png", "single7.png", "clip.mp4");
			ImportSettings settings = Settings();
			settings.AnimationFrameRate = new Braveren.NGStudio.Api.FrameRatePreset { Rate = 25, Scale = 1 };

			var items = ImportTask.GetItemsAsAnimationImport(files.Select(file => (ImportItem)new FileItem(file, _device, settings)).ToList());

			// The sequence item shot.axs is expected first, then clip.mp4 and single7.png.
			Assert.Equal(new[] { "shot.axs", "clip.mp4", "single7.png" }, items.Select(item => item.FileName));
			// The sequence is a file outside the card folder, and it lists its frames by name.
			string sequence = items[0].GetSourceFilePath();
			Assert.NotEqual(_source, Path.GetDirectoryName(sequence));
			Assert.Contains("shot01.png", File.ReadAllText(sequence));
		}

		[Fact]
		public void CopiedPicturesGetTheCorrectedDate()
		{
			string[] files = { Path.Combine(_source, "zone.JPG"), Path.Combine(_source, "fixed.JPG") };
			foreach (string file in files)
			{
				File.WriteAllBytes(file, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
			}
			ImportSettings settings = Settings();
			// Read before the import, so that the expected corrected date can be derived from it.
			DateTime created = new FileItem(files[0], _device, settings).CreationTime;
			// A zone correction of -3 moves the date back three hours: a creation time of 12:00:00
			// is expected as 09:00:00.
			settings.DateCorrectionSettings = new DateCorrectionSettings { DateCorrectionType = DateCorrectionType.CorrectTimeZone, CorrectTimeZone = -3 };
			Import(settings, files[0]);
			settings = Settings();
			settings.DateCorrectionSettings = new DateCorrectionSettings { DateCorrectionType = DateCorrectionType.SpecificDateTime, SpecificDateTime = new DateTime(2020, 1, 15, 10, 0, 0) };
			Import(settings, files[1]);

			// The copy gains an Exif block in little-endian TIFF order, with dates in the Exif
			// form yyyy:MM:dd HH:mm:ss ended by a null character.
			Assert.Contains("Exif\0\0II*\0", File.ReadAllText(Path.Combine(_target, "zone.JPG")));
			Assert.Contains(created.AddHours(-3).ToString("yyyy:MM:dd HH:mm:ss\0"), File.ReadAllText(Path.Combine(_target, "zone.JPG")));
			Assert.Contains("2020:01:15 10:00:00\0", File.ReadAllText(Path.Combine(_target, "fixed.JPG")));
		}
	}
}
