using System;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using WIA;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems
{
	/// <summary>
	/// A file on a WIA camera. Name, extension, size and time stamp are read from the WIA item
	/// once, when it is built.
	/// </summary>
	public class WiaFileDeviceItem : FileDeviceItem
	{
		private readonly WiaDevice _wiaDevice;

		public WiaFileDeviceItem(WiaDevice device, Item item, string parentIdentifier)
			: base(item.ItemID, (string)WiaDevice.GetPropertyValue(item.Properties, "Item Name"))
		{
			_wiaDevice = device;
			_parentIdentifier = parentIdentifier;

			string extension = Convert.ToString(WiaDevice.GetPropertyValue(item.Properties, "Filename extension"));
			_extension = string.IsNullOrEmpty(extension) ? string.Empty : "." + extension.ToLower();
			_itemSize = Convert.ToInt64(WiaDevice.GetPropertyValue(item.Properties, "Item Size"));

			// The time stamp is a vector holding a SYSTEMTIME.
			Vector timeStamp = WiaDevice.GetPropertyValue(item.Properties, "Item Time Stamp") as Vector;
			_creationDateTime = timeStamp != null ? timeStamp.Date : DateTime.MinValue;
		}

		public override DeviceType DeviceType
		{
			get { return DeviceType.Wia; }
		}

		public override bool Transfer(string filePath)
		{
			return _wiaDevice.TransferItem(_identifier, filePath);
		}
	}
}
