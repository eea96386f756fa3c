/*
 * Represents one file on a portable device as a FileDeviceItem. The constructor splits the file
 * name into Name and Extension and keeps the folder identifier, size and creation time. Transfer
 * copies the file through the owning WpdDevice, using the file's object identifier.
 */
using System;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.Device.Wpd;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems
{
	/// <summary>
	/// A file on a portable device, known by its object identifier and the identifier of its folder.
	/// </summary>
	public class WpdFileDeviceItem : FileDeviceItem
	{
		private readonly WpdDevice _device;

		public WpdFileDeviceItem(WpdDevice device, string identifier, string parentIdentifier, string fileName, long itemSize, DateTime creationDateTime)
			: base(identifier, System.IO.Path.GetFileNameWithoutExtension(fileName))
		{
			_device = device;
			_parentIdentifier = parentIdentifier;
			// GetExtension keeps the leading dot, and the result is lowercased: "Clip.MP4" gives
			// Name "Clip" and Extension ".mp4".
			_extension = System.IO.Path.GetExtension(fileName).ToLower();
			_itemSize = itemSize;
			_creationDateTime = creationDateTime;
		}

		public override DeviceType DeviceType
		{
			get { return DeviceType.Wpd; }
		}

		public override bool Transfer(string filePath)
		{
			// Returns false when the device did not copy the object.
			return _device.TransferItem(_identifier, filePath);
		}
	}
}
