// Stand-in for the Windows Portable Devices API (PortableDeviceApi.dll: phones, players and cameras reached over MTP):
// the device list is empty, so no device is found; a device opened by its identifier has no objects and transfers nothing.
using System;

namespace PortableDeviceApi
{
	/// <summary>The portable devices attached to the computer.</summary>
	public class PortableDeviceManager
	{
		/// <summary>The identifiers of the devices present: none here.</summary>
		public string[] GetDevices()
		{
			return new string[0];
		}

		/// <summary>The name the device shows the user; no device answers here, so it is empty.</summary>
		public string GetDeviceFriendlyName(string deviceId)
		{
			return string.Empty;
		}
	}

	/// <summary>One device, opened by its identifier.</summary>
	public class PortableDevice
	{
		/// <summary>The identifier of the device's own object, the parent of its top-level objects.</summary>
		public const string DeviceObjectId = "DEVICE";

		public PortableDevice(string deviceId)
		{
		}

		/// <summary>All folders and files on the device: none, as no device is reached here.</summary>
		public PortableDeviceObject[] GetObjects()
		{
			return new PortableDeviceObject[0];
		}

		/// <summary>Copies the object's data into filePath; false when it was not copied, as here, where no device is
		/// reached.</summary>
		public bool TransferObject(string objectId, string filePath)
		{
			return false;
		}
	}

	/// <summary>A folder or file on a device.</summary>
	public class PortableDeviceObject
	{
		public string Id { get; set; }
		public string ParentId { get; set; }
		public string Name { get; set; }
		public bool IsFolder { get; set; }
		public long Size { get; set; }
		public DateTime DateCreated { get; set; }
	}
}
