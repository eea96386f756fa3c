/*
 * Checks the device side of the import editor: which devices DeviceManager lists and in what
 * order, and that the cloud source stays offline. It also checks that audio and video settings,
 * with a custom capture profile, survive Serialize and Deserialize, that a removed
 * CurrentDeviceEndChange handler is no longer called, and what the autoplay handler answers. The
 * last tests cover how a disc folder is read and where CaptureManager looks for its capture file.
 * Each DeviceManager is built over a new Win32Hook.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.CaptureManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.CancelAutoplay;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Hook;
using Braveren.NGStudio.ElromexTools;
using Xunit;

namespace X_ImportComponents.Tests
{
	/// <summary>Device detection, device settings, discs and the capture destination.</summary>
	public class DeviceTests
	{
		/// <summary>
		/// Runs before each test, as xUnit builds a fresh instance per test; this is also why
		/// _deviceChanges starts at zero in every test.
		/// </summary>
		public DeviceTests()
		{
			TestHost.Init();
		}

		[Fact]
		public void TheDeviceManagerListsTheFileSystemAndNoHardware()
		{
			DeviceManager devices = new DeviceManager(new Win32Hook());
			DeviceType[] types = devices.Devices.Select(device => device.Type).ToArray();

			// Only the file system and media scan sources are listed; no Wia, Wpd or capture-array
			// hardware appears.
			Assert.Contains(DeviceType.FileSystem, types);
			Assert.Contains(DeviceType.ScanForMedia, types);
			Assert.DoesNotContain(DeviceType.Wia, types);
			Assert.DoesNotContain(DeviceType.Wpd, types);
			Assert.DoesNotContain(DeviceType.PinnacleCaptureArray, types);
			// The list must equal its own OrderBy result, so devices come in ascending order of
			// their DeviceType value.
			Assert.Equal(types.OrderBy(type => type).ToArray(), types);
		}

		[Fact]
		public void TheCloudSourceIsOfflineWithoutAServer()
		{
			// Single also asserts that the list holds exactly one CloudDevice.
			CloudDevice cloud = new DeviceManager(new Win32Hook()).Devices.OfType<CloudDevice>().Single();

			cloud.Activate();

			// Activating the source with no server to reach leaves IsInternetOnline false.
			Assert.False(cloud.IsInternetOnline);
		}

		[Fact]
		public void DeviceSettingsAreStoredAndReadBack()
		{
			DeviceSettingsDictionary<AudioSettings> settings = new DeviceSettingsDictionary<AudioSettings>();
			AudioSettings card = new AudioSettings { DeviceName = "Capture card", AudioSourceIndex = 2 };
			card.Volume = new CyriRel.DeviceParameter { Value = 70, Default = 50 };
			card.Balance = new CyriRel.DeviceParameter();
			// Entries are keyed by DeviceName, and the test reads them back by that same key from
			// a second dictionary that starts empty.
			settings.Add(card.DeviceName, card);

			DeviceSettingsDictionary<AudioSettings> read = new DeviceSettingsDictionary<AudioSettings>();
			read.Deserialize(settings.Serialize());

			Assert.Equal(2, read["Capture card"].AudioSourceIndex);
			Assert.Equal(70, read["Capture card"].Volume.Value);

			// As PinnacleDevice.VideoSettings builds them and VideoDeviceModel adds the custom profile before storing.
			DeviceSettingsDictionary<VideoSettings> video = new DeviceSettingsDictionary<VideoSettings>();
			VideoSettings webcam = new VideoSettings { DeviceName = "Webcam", VideoSourceIndex = 1, VideoStandard = VideoStandard.PAL, AspectRatio = CyriRel.AspectRatio.Wide };
			webcam.Brightness = new CyriRel.DeviceParameter { Value = 60, Default = 50 };
			// The chained assignment gives four properties one shared DeviceParameter object;
			// after the round trip, Sharpness still reads 5.
			webcam.Contrast = webcam.Hue = webcam.ColorSaturation = webcam.Sharpness = new CyriRel.DeviceParameter { Value = 5 };
			CaptureProfile profile = new CaptureProfile { VideoBitrate = 8000000 };
			profile.SetAudioEncodingFormats(new[] { 0, 4 });
			// The profile is stored inside the webcam's settings; ApplyCustomProfiles later copies
			// its bitrate and audio formats onto a new profile.
			webcam.SetCustomProfiles(profile);
			video.Add(webcam.DeviceName, webcam);
			// A second entry without a custom profile shows that such settings round-trip too,
			// keeping NTSC.
			VideoSettings noProfile = new VideoSettings { DeviceName = "Card", VideoStandard = VideoStandard.NTSC, AspectRatio = CyriRel.AspectRatio.Normal };
			noProfile.Brightness = noProfile.Contrast = noProfile.Hue = noProfile.ColorSaturation = noProfile.Sharpness = new CyriRel.DeviceParameter { Value = 7 };
			video.Add(noProfile.DeviceName, noProfile);

			DeviceSettingsDictionary<VideoSettings> readVideo = new DeviceSettingsDictionary<VideoSettings>();
			readVideo.Deserialize(video.Serialize());
			VideoSettings readWebcam = readVideo["Webcam"];
			Assert.Equal(new object[] { 1, VideoStandard.PAL, CyriRel.AspectRatio.Wide, 60, 5 },
				new object[] { readWebcam.VideoSourceIndex, readWebcam.VideoStandard, readWebcam.AspectRatio, readWebcam.Brightness.Value, readWebcam.Sharpness.Value });
			CaptureProfile applied = new CaptureProfile();
			readWebcam.ApplyCustomProfiles(applied);
			Assert.Equal(8000000, applied.VideoBitrate);
			// The integer codes passed to SetAudioEncodingFormats come back as this enum list, in
			// the same order.
			Assert.Equal(new List<CyriRel.AudioEncodingFormat> { CyriRel.AudioEncodingFormat.PCM, CyriRel.AudioEncodingFormat.MP3 }, applied.AudioEncodingFormats);
			Assert.Equal(VideoStandard.NTSC, readVideo["Card"].VideoStandard);
		}

		[Fact]
		public void AProfileWithoutAudioFormatsIsApplied()
		{
			CaptureProfile stored = new CaptureProfile { VideoBitrate = 8000000 };
			// An empty code array still lets ApplyFromProfile copy the bitrate, and it yields an
			// empty format list instead of an error.
			stored.SetAudioEncodingFormats(new int[0]);
			CaptureProfile applied = new CaptureProfile();

			applied.ApplyFromProfile(stored);

			Assert.Equal(8000000, applied.VideoBitrate);
			Assert.Empty(applied.AudioEncodingFormats);
		}

		int _deviceChanges;

		void OnCurrentDeviceEndChange(object sender, EventArgs e)
		{
			_deviceChanges++;
		}

		[Fact]
		public void ARemovedDeviceChangeHandlerIsNoLongerCalled()
		{
			DeviceManager devices = new DeviceManager(new Win32Hook());
			// Worked count: the first change runs with the handler attached and counts 1, and the
			// change after -= adds nothing, so the total is exactly 1.
			devices.CurrentDeviceEndChange += OnCurrentDeviceEndChange;
			devices.CurrentDevice = devices.Devices.First();
			devices.CurrentDeviceEndChange -= OnCurrentDeviceEndChange;
			devices.CurrentDevice = devices.Devices.Last();

			Assert.Equal(1, _deviceChanges);
		}

		[Fact]
		public void ACameraEventThatIsCancelledStopsAutoplay()
		{
			VideoCameraAutoplayHandler handler = new VideoCameraAutoplayHandler();
			// The call goes through IHWEventHandler, as the shell makes it. The device and event
			// are the same each time, so only CancelAutoplayByDefault changes the code returned.
			IHWEventHandler shell = handler;

			// As the import editor asks while it is open.
			handler.CancelAutoplayByDefault = true;
			Assert.Equal(1, shell.HandleEvent(new StringBuilder("camera"), new StringBuilder(), new StringBuilder("DeviceArrival"))); // S_FALSE
			handler.CancelAutoplayByDefault = false;
			Assert.Equal(0, shell.HandleEvent(new StringBuilder("camera"), new StringBuilder(), new StringBuilder("DeviceArrival"))); // S_OK
		}

		[Fact]
		public void ADiscTitleReadNeedsTheRegistration()
		{
			string dvd = TestHost.Folder("dvd");
			// An empty VIDEO_TS folder is enough for the folder to be read as a disc title, and
			// that read gives Purchase; a folder holding only a loose movie.mpg is read as
			// FileSystem.
			Directory.CreateDirectory(Path.Combine(dvd, "VIDEO_TS"));
			DVDBDSubdevice disc = new DVDBDSubdevice("DVD", 1, dvd);
			disc.Activate();
			Assert.Equal(DVDBDReadResult.Purchase, disc.ReadResult);

			string folder = TestHost.Folder("files");
			TestHost.Files(folder, "movie.mpg");
			DVDBDSubdevice files = new DVDBDSubdevice("Folder", 2, folder);
			files.Activate();
			Assert.Equal(DVDBDReadResult.FileSystem, files.ReadResult);
		}

		[Fact]
		public void CapturesGoToTheFolderOfTheSubfolderRule()
		{
			string target = TestHost.Folder("capture");
			CaptureManager capture = new CaptureManager();
			capture.Settings = new CaptureSettings { FolderPath = target, SubfolderType = SubfolderType.DateDaily };
			capture.CaptureFileName = "Capture.avi";
			// Before any file exists, the length is -1 and not 0.
			Assert.Equal(-1, capture.CaptureFileLength);

			// DateDaily puts the file in a folder named by today's date as yyyy-MM-dd under
			// FolderPath; the 5 bytes written come back as the length.
			string today = Path.Combine(target, DateTime.Today.ToString("yyyy-MM-dd"));
			Directory.CreateDirectory(today);
			File.WriteAllText(Path.Combine(today, "Capture.avi"), "12345");
			Assert.Equal(5, capture.CaptureFileLength);

			// Assigning new Settings moves the lookup at once: a Custom rule uses Subfolder as
			// given, and the 3-byte file there is found.
			capture.Settings = new CaptureSettings { FolderPath = target, SubfolderType = SubfolderType.Custom, Subfolder = "Tapes" };
			Directory.CreateDirectory(Path.Combine(target, "Tapes"));
			File.WriteAllText(Path.Combine(target, "Tapes", "Capture.avi"), "123");
			Assert.Equal(3, capture.CaptureFileLength);
		}
	}
}
