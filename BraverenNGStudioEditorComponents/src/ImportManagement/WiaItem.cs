using System;
using System.IO;
using System.Threading;

using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices.AssetDb;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems;
using Braveren.NGStudio.EditorComponents.Import.ItemDuplicationManagement;
using Braveren.NGStudio.JohanssonTools;

namespace Braveren.NGStudio.EditorComponents.Import.ImportManagement
{
	/// <summary>
	/// WIA item.
	/// </summary>
	public class WiaItem : ImportItem
	{
		#region Constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		public WiaItem(WiaDevice imageDevice, WiaFileDeviceItem item, ImportSettings settings)
			: base(imageDevice, settings)
		{
			_deviceItem = item;
			_imageDevice = imageDevice;
			// Metadata is read once at construction, so the thumbnail is fetched from the device
			// when the item is created.
			_fileMetaData = this.GetMetaData();
		}

		#endregion

		#region Properties

		/// <summary>
		/// the file info which located in local file system
		/// </summary>
		public override MediaImportFileMetaData FileMetaData
		{
			get
			{
				return _fileMetaData;
			}
		}

		/// <summary>
		/// Get the type of the import item.
		/// </summary>
		public override ImportItemType ItemType
		{
			get { return ImportItemType.Wia; }
		}

		/// <summary>
		/// Get the size of the file.
		/// </summary>
		public override long Size
		{
			get { return _deviceItem.ItemSize; }
		}

		/// <summary>
		/// Get the creation time of the device item.
		/// </summary>
		public override DateTime CreationTime
		{
			get { return _deviceItem.CreationDateTime; }
		}

		/// <summary>
		/// Get the full name of the file.
		/// </summary>
		public override string FileName
		{
			get 
			{
				return string.Format("{0}{1}", _deviceItem.Name, _deviceItem.Extension);
			}
		}

		#endregion

		#region Function members

		/// <summary>
		/// Ignore duplicate file.
		/// </summary>
		/// <returns></returns>
		public override bool ItemDuplicationCheck()
		{
			bool isExist = false;
			// Duplicates are looked up per device by parent and item identifier, the same pair
			// AddIgnoreDuplicateItem records.
			DeviceDuplicationContainer container = this._itemDuplicationChanger.GetDuplicationContainer(this._device);
			if (container != null)
			{
				string itemIdentifier = this._deviceItem.Identifier;
				string parentItemIdentifier = this._deviceItem.ParentIdentifier;
				// The parent identifier is passed first and the item identifier second, matching
				// the order used when recording.
				isExist = container.ItemExist(parentItemIdentifier, itemIdentifier);
			}
			// With no container for this device the item is never treated as a duplicate.
			return isExist;
		}

		/// <summary>
		/// Add item for ignoring import duplicated item.
		/// </summary>
		public override void AddIgnoreDuplicateItem()
		{
			this._itemDuplicationChanger.AddImportedItem(this._device,
																								this._deviceItem.ParentIdentifier,
																								this._deviceItem.Identifier,
																								this._mediaImportAccess.CurrentImportFile);
		}

		/// <summary>
		/// Get Source File Path.
		/// </summary>
		/// <returns></returns>
		public override string GetSourceFilePath()
		{
			// The WIA identifier serves as the source path, since a device item has no file system
			// path.
			return _deviceItem.Identifier;
		}

		#endregion

		#region Private function members

		private MediaImportFileMetaData GetMetaData()
		{
			MediaImportFileMetaData fileMetaData = new MediaImportFileMetaData();
			fileMetaData.FileSize = _deviceItem.ItemSize;

			FileImportImageBuffer imagBuffer = this._imageDevice.GetImageBuffer(_deviceItem.Identifier);
			fileMetaData.Thumbnail = imagBuffer;

			return fileMetaData;
		}

		/// <summary>
		/// Remove device item.
		/// </summary>
		protected override void RemoveDeviceItem()
		{
			this._imageDevice.DeleteItem(this._deviceItem.ParentIdentifier, this._deviceItem.Identifier);
		}

		/// <summary>
		/// Copy the file to destination.
		/// </summary>
		/// <returns>Files' meta info.</returns>
		protected override MediaImportFilePostMetaData Copy()
		{
			// Polling every 20 ms holds the transfer while paused, and cancel ends the wait.
			while (this.IsCanceled == false && this.IsPaused == true)
			{
				Thread.Sleep(20);
			}

			MediaImportFilePostMetaData fileInfo = new MediaImportFilePostMetaData();

			// A cancel made during the pause skips the transfer and returns empty metadata.
			if (this.IsCanceled == false)
			{
				string dstFile = this.GetDestinationFilePath();

				//Source wia file path as its unique ID
				this._imageDevice.TransferItem(this._deviceItem.Identifier, dstFile);

				// Progress jumps from zero to the full size because the device transfer reports
				// nothing in between.
				this.SetTransferedBytesCount(this.Size);
			}
			return fileInfo;
		}

		#endregion

		#region Variables

		WiaFileDeviceItem _deviceItem;
		WiaDevice _imageDevice;
		MediaImportFileMetaData _fileMetaData;

		#endregion
	}
}
