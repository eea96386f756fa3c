using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.NGStudio.EditorComponents.Import.Device.FileSystem;
using Braveren.NGStudio.EditorComponents.Import.Device.HDDDevice;
using Braveren.NGStudio.EditorComponents.Import.Device.Wpd;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Xunit;

namespace X_ImportComponents.Tests
{
	/// <summary>
	/// The rules of the device screens that run without WPF. Activating a screen builds its folder tree and building
	/// a task asks for the ImportModel, and both need PresentationCore, which Mono lacks.
	/// </summary>
	public class DeviceScreensTests
	{
		public DeviceScreensTests()
		{
			TestHost.Init();
		}

		[Fact]
		public void ACardImportIsOfferedForCheckedItemsWhoseDriveHasRoom()
		{
			// Made on a thread with a dispatcher, as on the UI thread, which tells of low-space changes.
			System.Windows.Threading.Dispatcher.CurrentDispatcher.ToString();
			TargetDriveModel targets = new TargetDriveModel();
			HDDDeviceModel model = new HDDDeviceModel();
			Assert.False(model.ModelActionEnabled);

			model.SourceModel.CheckItem(new ImportFileRecord("/card/DCIM/clip.mpg", ImportItemAssetType.Video, DateTime.Now, 10));
			Assert.True(model.ModelActionEnabled);
			Assert.Equal(10, model.GetImportSize(AssetImportFileType.Video));

			try
			{
				targets.PhotoLowDiskSpace = true;
				Assert.True(model.ModelActionEnabled);
				targets.VideoLowDiskSpace = true;
				Assert.False(model.ModelActionEnabled);
			}
			finally
			{
				targets.PhotoLowDiskSpace = false;
				targets.VideoLowDiskSpace = false;
			}
		}

		[Fact]
		public void ImportItemsAreQueuedOldestFirstThenByName()
		{
			WpdDevice phone = new WpdDevice("Phone", "phone");
			DateTime noon = new DateTime(2020, 5, 1, 12, 0, 0);
			List<ImportItem> items = new List<ImportItem>();
			foreach (var file in new[] { Tuple.Create("b.jpg", noon), Tuple.Create("a.jpg", noon), Tuple.Create("c.jpg", noon.AddHours(-1)) })
			{
				items.Add(new WpdItem(phone, new WpdFileDeviceItem(phone, file.Item1, "DCIM", file.Item1, 1, file.Item2), new ImportSettings()));
			}

			items.Sort(FileSystemModel.CompareImportObjectByCreateTime);

			Assert.Equal(new[] { "c.jpg", "a.jpg", "b.jpg" }, items.Select(item => item.FileName));
		}
	}
}
