/*
 * Checks the import browser's rules under xUnit: which media type a file extension maps to, and
 * how CheckCollection and ImportSourceModel keep the count, size and date range of checked
 * records. It also covers when a device record counts as imported before, and how FileNameUtils
 * names new folders and files and compares folder paths. Records come from Record, which places
 * them under a relative "card" folder on a day of one fixed month, so their dates order by day
 * alone. The duplication test publishes a DeviceViewer as IDeviceViewer and ICurrentDeviceChanger
 * before it builds the ItemDuplicationManager and checks records.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Braveren.AppFramework;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.NGStudio.EditorComponents.Import.Device.Wpd;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.ItemDuplicationManagement;
using Xunit;

namespace X_ImportComponents.Tests
{
	/// <summary>The import browser: media types by extension, checked items and their totals, items imported before,
	/// and the naming of a new folder in the tree.</summary>
	public class BrowserTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so TestHost.Init runs before every test and
		/// not once for the class.
		/// </summary>
		public BrowserTests()
		{
			TestHost.Init();
		}

		/// <summary>
		/// Only day and size vary between records: days 1, 3 and 9 give the MinDate and MaxDate the
		/// tests expect, and size feeds TotalSize and PictureSize.
		/// </summary>
		static ImportFileRecord Record(string name, ImportItemAssetType type, int day, long size)
		{
			return new ImportFileRecord(Path.Combine("card", name), type, new DateTime(2024, 5, day), size);
		}

		/// <summary>
		/// The extension alone decides the type, in any letter case (CLIP.MP4) and with a folder
		/// part in front; a project file counts as an asset, while an unknown extension or none at
		/// all does not.
		/// </summary>
		[Fact]
		public void TheMediaTypeOfAFileComesFromItsExtension()
		{
			FileExtHelper helper = FileExtHelper.Instance;

			Assert.Equal(ImportItemAssetType.Video, helper.GetFileAssetType(@"card\CLIP.MP4"));
			Assert.Equal(ImportItemAssetType.Picture, helper.GetFileAssetType("photo.jpg"));
			Assert.Equal(ImportItemAssetType.Audio, helper.GetFileAssetType("voice.wav"));
			Assert.Equal(ImportItemAssetType.Project, helper.GetFileAssetType("movie.axp"));
			Assert.Equal(ImportItemAssetType.Unknown, helper.GetFileAssetType("notes.txt"));
			Assert.True(helper.FileIsAsset("movie.axp"));
			Assert.False(helper.FileIsAsset("notes.txt"));
			Assert.False(helper.FileIsAsset("no-extension"));
		}

		[Fact]
		public void CheckedItemsGiveTheirCountSizeAndDates()
		{
			ImportSourceModel model = new ImportSourceModel(null);
			List<string> changes = new List<string>();
			model.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);
			ImportFileRecord clip = Record("clip.mp4", ImportItemAssetType.Video, 3, 1000);
			ImportFileRecord photo = Record("photo.jpg", ImportItemAssetType.Picture, 1, 200);
			ImportFileRecord voice = Record("voice.wav", ImportItemAssetType.Audio, 9, 30);

			// Worked totals: 1000 + 200 + 30 = 1230 bytes over three records, of which only the
			// photo counts toward PictureSize (200), and the dates span day 1 to day 9. Checking
			// clip again after the list was set leaves the count at 3.
			model.SetCheckItems(new List<ImportRecord> { clip, photo, voice }, true, true);
			model.CheckItem(clip);

			CheckCollection items = model.CheckedItems;
			Assert.Equal(3, items.Count);
			Assert.Equal(1230, items.TotalSize);
			Assert.Equal(200, items.PictureSize);
			Assert.Equal(new DateTime(2024, 5, 1), items.MinDate);
			Assert.Equal(new DateTime(2024, 5, 9), items.MaxDate);
			// Over both calls the model raises exactly one PropertyChanged, and it is named
			// CheckedItem.
			Assert.Equal(new[] { "CheckedItem" }, changes);

			// Removing the 30-byte audio record drops TotalSize to 1200 and pulls MaxDate back to
			// the clip's day 3, so the dates follow what stays checked; the model keeps the
			// removed record's Id.
			model.UnCheckItem(voice);
			Assert.Equal(1200, items.TotalSize);
			Assert.Equal(new DateTime(2024, 5, 3), items.MaxDate);
			Assert.Equal(voice.Id, model.LastUnCheckedOneItem);
		}

		[Fact]
		public void ItemsOfTheSameTimeWithoutANameAreAddedInEitherOrder()
		{
			// Both sort directions get the same tie: two records of day 3 with no DisplayName,
			// both of which must still reach AssetItemView, so equal keys with null names neither
			// fail nor drop a record.
			foreach (bool reversed in new[] { false, true })
			{
				ImportSourceModel model = new ImportSourceModel(null);
				model.IsReversedSortBrowser = reversed;
				ImportFileRecord first = Record("first.mp4", ImportItemAssetType.Video, 3, 10);
				ImportFileRecord second = Record("second.mp4", ImportItemAssetType.Video, 3, 20);
				first.DisplayName = null;
				second.DisplayName = null;

				model.AddItems(new List<IImportObject> { new ImportFileObject(first), new ImportFileObject(second) });

				Assert.Equal(2, model.AssetItemView.Count);
			}
		}

		[Fact]
		public void OnlyPicturesAudioAndVideoAddToTheSize()
		{
			CheckCollection items = new CheckCollection();

			// A project record is counted and sets MaxDate to day 2, yet adds nothing to
			// TotalSize; AddList returns false for it.
			Assert.False(items.AddList(new List<ImportRecord> { Record("movie.axp", ImportItemAssetType.Project, 2, 500) }));
			Assert.Equal(1, items.Count);
			Assert.Equal(0, items.TotalSize);
			Assert.Equal(new DateTime(2024, 5, 2), items.MaxDate);
		}

		[Fact]
		public void RemovingTheLastItemClearsTheDates()
		{
			CheckCollection items = new CheckCollection();
			ImportFileRecord clip = Record("clip.mp4", ImportItemAssetType.Video, 3, 1000);
			items.Add(clip);

			// A second record for the same path, though of another day, is refused with false.
			Assert.False(items.Add(Record("clip.mp4", ImportItemAssetType.Video, 4, 1000)));
			// RemoveList returns true here, where one Id was checked and the other never was.
			// Removing the same Id again returns false, and once nothing is left the dates clear:
			// MinDate is null and MaxDateAsString is empty.
			Assert.True(items.RemoveList(new List<string> { clip.Id, "not-checked" }));
			Assert.False(items.Remove(clip.Id));
			Assert.Equal(0, items.Count);
			Assert.Null(items.MinDate);
			Assert.Equal("", items.MaxDateAsString);
		}

		[Fact]
		public void AFileImportedFromTheDeviceBeforeIsMarkedAsImported()
		{
			// Two files sit in the source folder and a copy of clip.mp4 sits in a separate library
			// folder; the HDD device is rooted at the drive of the source folder.
			string card = TestHost.Folder("hdd");
			string[] files = TestHost.Files(card, "clip.mp4", "new.mp4");
			string copy = TestHost.Files(TestHost.Folder("library"), "clip.mp4")[0];
			HDDDevice hdd = new HDDDevice("Camera disk", "hdd-1", Path.GetPathRoot(card));
			DeviceViewer viewer = new DeviceViewer(hdd);
			PublicInterface.Publish<IDeviceViewer>(viewer);
			PublicInterface.Publish<ICurrentDeviceChanger>(viewer);
			// Built only for what its constructor does; the test keeps no reference.
			new ItemDuplicationManager();
			// Registers the library copy and then records files[0] as imported from this device.
			// new.mp4 gets neither, which is why only the first record is marked.
			TestHost.MediaImportAccess.PrepareFileImport(copy, null);
			new FileItem(files[0], hdd, new ImportSettings()).AddIgnoreDuplicateItem();

			ImportFileRecord imported = new ImportFileRecord(files[0], ImportItemAssetType.Video);
			ImportFileRecord fresh = new ImportFileRecord(files[1], ImportItemAssetType.Video);
			imported.DeviceDuplicationCheck();
			fresh.DeviceDuplicationCheck();

			Assert.True(imported.IsDuplicated);
			Assert.False(fresh.IsDuplicated);

			// Once the library copy is gone, a fresh check clears the mark, so the mark depends on
			// that copy still existing.
			File.Delete(copy);
			imported.DeviceDuplicationCheck();
			Assert.False(imported.IsDuplicated);
		}

		[Fact]
		public void ADeviceFileIsCopiedToACacheOfItsOwnAndAFailedCopyEndsStopped()
		{
			WpdDevice phone = new WpdDevice("Phone", "phone");
			// The same name IMG_0001.jpg in two device folders (DCIM and Camera) must map to
			// different paths, so each object gets a cache file of its own.
			IFilePathRequest first = new WpdImportRecord(new WpdFileDeviceItem(phone, "o1", "DCIM", "IMG_0001.jpg", 1, DateTime.Now), ImportItemAssetType.Picture).FilePathRequest;
			IFilePathRequest second = new WpdImportRecord(new WpdFileDeviceItem(phone, "o2", "Camera", "IMG_0001.jpg", 1, DateTime.Now), ImportItemAssetType.Picture).FilePathRequest;
			Assert.NotEqual(first.FilePath, second.FilePath);

			// The stand-in reaches no device, so the copy fails.
			ManualResetEvent ended = new ManualResetEvent(false);
			// The handler is attached before Start so the move out of Running is not missed. Any
			// state other than Running ends the wait, which is capped at 5000 ms, and the test
			// then demands Stopped in particular.
			first.StateChanged += (sender, e) => { if (first.State != FilePathRequestState.Running) ended.Set(); };
			first.Start();
			Assert.True(ended.WaitOne(5000));
			Assert.Equal(FilePathRequestState.Stopped, first.State);
		}

		[Fact]
		public void ANewFolderTakesTheNextFreeName()
		{
			string parent = TestHost.Folder("tree");

			// Worked names: with no folder present, the base name comes back as is; with "New
			// folder" taken, the next is "(2)"; once "(7)" exists, the result is "(8)", one above
			// the highest number, although (2) to (6) are still free.
			Assert.Equal("New folder", FileNameUtils.GenerateNextFolderName(parent, "New folder"));
			Directory.CreateDirectory(Path.Combine(parent, "New folder"));
			Assert.Equal("New folder (2)", FileNameUtils.GenerateNextFolderName(parent, "New folder"));
			Directory.CreateDirectory(Path.Combine(parent, "New folder (7)"));
			Assert.Equal("New folder (8)", FileNameUtils.GenerateNextFolderName(parent, "New folder"));
		}

		[Fact]
		public void ANumberedFileOfANameWithBracketsTakesTheNextFreeNumber()
		{
			string folder = TestHost.Folder("captures");
			TestHost.Files(folder, "Trip (1).avi", "Trip (1)_001.avi");

			// "Trip (1)" is kept whole as the base name, so its brackets are not read as a
			// counter: with _001 present, the next free number is _002.
			Assert.Equal("Trip (1)_002.avi", FileNameUtils.GenerateNextFileName(folder, "Trip (1)", ".avi"));
		}

		[Fact]
		public void FolderPathsMatchWhateverTheirCaseSlashesAndEnd()
		{
			// Letter case, slash direction and a trailing separator do not matter, but "Trip" and
			// "Trip 2" differ, so a path that is a prefix of another is no match. IsFDD is true
			// for drive A and false for drive C.
			Assert.True(FileNameUtils.CompareDir(@"C:\Media\Trip\", "c:/media/trip"));
			Assert.False(FileNameUtils.CompareDir(@"C:\Media\Trip", @"C:\Media\Trip 2"));
			Assert.True(FileNameUtils.IsFDD("A:/"));
			Assert.False(FileNameUtils.IsFDD(@"C:\"));
		}

		/// <summary>The host's device list as the duplication manager sees it: one device, which is the current one.</summary>
		class DeviceViewer : IDeviceViewer, ICurrentDeviceChanger
		{
			/// <summary>
			/// Set once in the constructor to the single device the test hands in, which also
			/// starts as CurrentDevice.
			/// </summary>
			readonly MediaDevice[] _devices;

			public DeviceViewer(MediaDevice device)
			{
				_devices = new[] { device };
				CurrentDevice = device;
			}

			public IEnumerable<MediaDevice> Devices
			{
				get { return _devices; }
			}

			public MediaDevice CurrentDevice { get; set; }

			public event DeviceManager.ImportDeviceChangedEventHandler DeviceChanged;
			public event EventHandler CurrentDeviceBeginChange;
			public event EventHandler CurrentDeviceEndChange;

			public void Refresh()
			{
			}
		}
	}
}
