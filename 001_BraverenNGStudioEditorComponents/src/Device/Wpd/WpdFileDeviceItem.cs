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
		private readonly string _parentIdentifier;
		private readonly string _extension;
		private readonly long _itemSize;
		private readonly DateTime _creationDateTime;

		public WpdFileDeviceItem(WpdDevice device, string identifier, string parentIdentifier, string fileName, long itemSize, DateTime creationDateTime)
			: base(identifier, System.IO.Path.GetFileNameWithoutExtension(fileName))
		{
			_device = device;
			_parentIdentifier = parentIdentifier;
			_extension = System.IO.Path.GetExtension(fileName).ToLower();
			_itemSize = itemSize;
			_creationDateTime = creationDateTime;
		}

		public string ParentIdentifier
		{
			get { return _parentIdentifier; }
		}

		public override string Extension
		{
			get { return _extension; }
		}

		public long ItemSize
		{
			get { return _itemSize; }
		}

		public DateTime CreationDateTime
		{
			get { return _creationDateTime; }
		}

		public override DeviceType DeviceType
		{
			get { return DeviceType.Wpd; }
		}

		public override bool Transfer(string filePath)
		{
			return _device.TransferItem(_identifier, filePath);
		}
	}
}
