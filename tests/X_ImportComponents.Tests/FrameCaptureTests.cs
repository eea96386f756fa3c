/*
 * Checks the rules behind live capture and the frame files of snapshot and stop motion.
 * ControllableDevice's DurationType and CaptureManager.Start cover duration capture, and
 * SceneDetectionSettings covers how scene splitting falls back. MediaFilesUtil covers the frames:
 * Grab writes a small bitmap through UpdateFrameFiles, and because the saved notices arrive
 * through the dispatcher, RunQueued drains it before they are checked. Totals, the frames AVI and
 * the import of frames as files are checked after that. Device info comes from Engine, whose
 * driver Guid goes to PinnacleDevice.Create.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Braveren.NGStudio.Api.CyriRel;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.CaptureManagement;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Hook;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.ItemDuplicationManagement;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
using CyriRel;
using Xunit;

namespace X_ImportComponents.Tests
{
	/// <summary>
	/// The rules live capture rests on (duration capture, scene splitting), and the frames that snapshot and stop
	/// motion grab: their files, their AVI and their import as files. The models themselves hold WPF controls and do
	/// not load here; the capture engine's stand-in lists no device, so no capture starts.
	/// </summary>
	public class FrameCaptureTests
	{
		/// <summary>
		/// The folder that holds the grabbed frames and their AVI.
		/// </summary>
		readonly string _frames = TestHost.Folder("frames");

		public FrameCaptureTests()
		{
			TestHost.Init();
		}

		string Grab(MediaFilesUtil files, int index, int framesCount)
		{
			// The file name always uses the StopMotion prefix and a number counted from 1: index 0
			// gives StopMotion(1).jpg.
			string path = Path.Combine(_frames, "StopMotion(" + (index + 1) + ").jpg");
			using (Bitmap frame = new Bitmap(32, 24))
			{
				// One red pixel at (index, index) makes each frame's content differ from the
				// others.
				frame.SetPixel(index, index, Color.Red);
				// framesCount is the count after the change, and true adds the frame: index 1 of 2
				// appends, while index 1 of 3 is reported as an insertion.
				files.UpdateFrameFiles(frame, path, index, framesCount, true);
			}
			return path;
		}

		/// <summary>Runs what is queued on this thread's dispatcher, as the UI thread does when idle.</summary>
		static void RunQueued()
		{
			// PushFrame runs the dispatcher until the Background item clears Continue. Items
			// queued before it at that priority or above run first, so the saved notices have been
			// delivered when it returns.
			DispatcherFrame frame = new DispatcherFrame();
			Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
			Dispatcher.PushFrame(frame);
		}

		static GalrozaDeviceInfo Engine(string name, Guid driver)
		{
			// Each call makes a new random Id; the driver Guid goes into DeviceId, and a single
			// video source named Composite is listed.
			return new GalrozaDeviceInfo { Name = name, Id = Guid.NewGuid(), DeviceId = driver, VideoSources = new[] { new VideoSourceInfo("Composite") } };
		}

		[Fact]
		public void ADurationCaptureNeedsAnEndAfterItsStart()
		{
			ControllableDevice tape = (ControllableDevice)PinnacleDevice.Create(Engine("DV", DeviceGuids.DV));
			// With no times set, the duration type is Manual.
			Assert.Equal(DurationCaptureType.Manual, tape.DurationType);

			tape.StartCaptureTime = new TimeCode(25 * 60, TimeCode.SystemPAL);
			Assert.Equal(DurationCaptureType.Started, tape.DurationType);
			tape.EndCaptureTime = new TimeCode(25 * 70, TimeCode.SystemPAL);
			Assert.Equal(DurationCaptureType.Started | DurationCaptureType.Ended, tape.DurationType);

			// Worked case: the end, 25*50, lies below the start, 25*60, so the pair is Unknown
			// instead of Started|Ended.
			tape.EndCaptureTime = new TimeCode(25 * 50, TimeCode.SystemPAL);
			Assert.Equal(DurationCaptureType.Unknown, tape.DurationType);
			new TargetDriveModel(); // the import screen's target drive, which the capture watches for low space
			CaptureManager capture = new CaptureManager();
			capture.Device = tape;
			capture.Settings = new CaptureSettings { FolderPath = TestHost.Folder("tape") };
			bool changed = false;
			capture.StateChanged += (sender, e) => changed = true;
			// With an Unknown duration, Start raises no StateChanged and IsRunning stays false.
			capture.Start();
			Assert.False(changed);
			Assert.False(capture.IsRunning);
		}

		[Fact]
		public void StoredAudioSettingsPassOverADeviceWithoutAudioControl()
		{
			// The engine's stand-in makes no capturer, so the activated device gets no audio control.
			PinnacleDevice webcam = PinnacleDevice.Create(Engine("Webcam", DeviceGuids.WEBCAM));
			webcam.Activate();

			// The assignment does not throw, but the getter returns null afterwards, so the device
			// keeps no audio settings.
			webcam.AudioSettings = new AudioSettings { DeviceName = "Webcam", Volume = new DeviceParameter { Value = 70 }, Balance = new DeviceParameter() };

			Assert.Null(webcam.AudioSettings);
		}

		[Fact]
		public void SceneSplittingFallsBackToAMethodTheDeviceSupports()
		{
			SceneDetectionSettings scenes = new SceneDetectionSettings();
			// With no supported methods set, the request falls back to None.
			Assert.Equal(SceneDetectMethod.None, scenes.GetDefaultSupportedMethod(SceneDetectMethod.Content));

			scenes.SupportedMethods = new List<SceneDetectMethod> { SceneDetectMethod.TimeFull, SceneDetectMethod.Manual };
			Assert.Equal(SceneDetectMethod.Manual, scenes.GetDefaultSupportedMethod(SceneDetectMethod.Manual));
			// A supported request (Manual) is kept, and an unsupported one (Content) gets
			// TimeFull.
			Assert.Equal(SceneDetectMethod.TimeFull, scenes.GetDefaultSupportedMethod(SceneDetectMethod.Content));
		}

		[Fact]
		public void GrabbedFramesAreImportedAsFilesIntoTheProjectFolder()
		{
			MediaFilesUtil files = new MediaFilesUtil(_frames, "StopMotion");
			string[] grabbed = { Grab(files, 0, 1), Grab(files, 1, 2) };
			// The total is the sum of the two frame files' lengths.
			Assert.Equal(grabbed.Sum(frame => new FileInfo(frame).Length), files.GetFramesTotalSize());

			DeviceManager devices = new DeviceManager(new Win32Hook());
			new ItemDuplicationManager();
			ImportManager importManager = new ImportManager();
			TaskManager taskManager = new TaskManager(devices, new CaptureManager(), importManager);
			MediaDevice device = devices.Devices.First(d => d.Type == DeviceType.FileSystem);
			devices.CurrentDevice = device;
			string pictures = TestHost.Folder("pictures");
			// Frames are copied into the pictures folder with the project name added; the name
			// "Clay " ends up as the folder "Clay", so its trailing space is dropped.
			ImportSettings settings = new ImportSettings
			{
				PictureFolder = pictures, ItemAction = ItemActions.Copy, StopMotionProjectName = "Clay ", AddProjectName = true
			};
			ImportTask task = new ImportTask { SwitchToProjectBin = true, TagName = "Clay" };
			for (int i = 0; i < grabbed.Length; i++)
			{
				// SpecifyFileName fixes each target name, Clay_000.jpg and Clay_001.jpg, in place
				// of the source name.
				task.Enqueue(new FileItem(grabbed[i], device, settings) { SpecifyFileName = "Clay_00" + i + ".jpg" });
			}
			importManager.EnqueueTask(task);
			ManualResetEvent finished = new ManualResetEvent(false);
			// The handler is attached before taskManager.Start, so the finish notice cannot come
			// before it; the wait allows 20 seconds.
			importManager.NotifyImportFinish += (action, completed) => finished.Set();
			taskManager.Start();

			Assert.True(finished.WaitOne(20000));
			// The copy of the second frame must match its source byte for byte.
			Assert.Equal(File.ReadAllBytes(grabbed[1]), File.ReadAllBytes(Path.Combine(pictures, "Clay", "Clay_001.jpg")));
			Assert.True(File.Exists(Path.Combine(pictures, "Clay", "Clay_000.jpg")));
		}

		[Fact]
		public void AFrameIsInsertedOrRemovedWithItsFileAndAnEarlierSessionIsDeleted()
		{
			MediaFilesUtil files = new MediaFilesUtil(_frames, "Snapshot");
			List<FrameSavedEventArgs> saved = new List<FrameSavedEventArgs>();
			files.CurrentFrameSaved += (sender, e) => saved.Add((FrameSavedEventArgs)e);
			string first = Grab(files, 0, 1);
			string last = Grab(files, 1, 2);
			string middle = Grab(files, 1, 3);
			Assert.Empty(saved); // told once the caller's work on the frame is done
			RunQueued();
			// Two appends come first, then the third grab, at index 1 of 3, is reported as
			// Insertion.
			Assert.Equal(new[] { FrameUpdateType.Appending, FrameUpdateType.Appending, FrameUpdateType.Insertion }, saved.Select(e => e.UpdateType).ToArray());

			long size = files.GetFramesTotalSize();
			// The removing calls pass no bitmap and false: index 1 with 2 frames left is
			// RemoveFromMiddle, then index 1 with 1 left is RemoveFromEnd.
			files.UpdateFrameFiles(null, middle, 1, 2, false);
			files.UpdateFrameFiles(null, last, 1, 1, false);
			RunQueued();
			Assert.Equal(FrameUpdateType.RemoveFromMiddle, saved[3].UpdateType);
			Assert.Equal(FrameUpdateType.RemoveFromEnd, saved[4].UpdateType);
			Assert.False(File.Exists(middle));
			// Only the first frame's bytes still count, which is below the earlier total.
			Assert.Equal(new FileInfo(first).Length, files.GetFramesTotalSize());
			Assert.True(size > files.GetFramesTotalSize());

			// Clear resets the total to 0 but leaves the files on disk; DeleteMediaFiles is what
			// removes them.
			files.Clear();
			Assert.Equal(0, files.GetFramesTotalSize());
			Assert.True(File.Exists(first));
			files.DeleteMediaFiles();
			Assert.False(File.Exists(first));
		}

		[Fact]
		public void TheFramesAviShowsEachFrameOnceAndFollowsTheFrames()
		{
			MediaFilesUtil files = new MediaFilesUtil(_frames, "StopMotion");
			// With no frames there is no AVI, so its size is 0.
			Assert.Equal(0, files.GetAviFileSize());
			string first = Grab(files, 0, 1);
			// Once the framerate is set, the AVI exists and is larger than its single JPEG frame.
			files.SetFramerate(12);
			int oneFrame = files.GetAviFileSize();
			string avi = Path.Combine(_frames, "StopMotion.avi");
			// Read as characters, the first four bytes must be the RIFF header of an AVI file.
			Assert.Equal("RIFF", new string(File.ReadAllBytes(avi).Take(4).Select(b => (char)b).ToArray()));
			Assert.True(oneFrame > new FileInfo(first).Length);

			string second = Grab(files, 1, 2);
			// Adding a frame grows the AVI by at least the new frame's file length.
			Assert.True(files.GetAviFileSize() >= oneFrame + new FileInfo(second).Length);

			// DeleteMediaFiles removes the AVI along with the frames.
			files.DeleteMediaFiles();
			Assert.False(File.Exists(avi));
		}
	}
}
