/*
 * Reports a single file-system device: the constructor builds one FileSystemDevice from a fixed
 * name key and identifier and passes the detector itself as the device's detector. GetDevices then
 * wraps that one instance in a list on each call, and DeviceType always answers FileSystem.
 */
using System.Collections;
using System.Collections.Generic;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Hook;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api.Import.DeviceManagement;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors
{
	/// <summary>
	/// Presents all local volumes as a single fixed device with a constant identifier.
	/// </summary>
	class FileSystemDeviceDetector : VolumeDeviceDetector
	{
		private FileSystemDevice _device;

		public FileSystemDeviceDetector(Win32Hook hook)
			: base(hook)
		{
			_device = new FileSystemDevice(
				"Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.FileSystemDeviceDetector.Local Disk",
				"1b17b8cc-9439-473c-addf-7934ab066a79",
				this
			);
		}

		public override Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType DeviceType
		{
			get
			{
				return Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.FileSystem;
			}
		}

		public override IEnumerable<MediaDevice> GetDevices()
		{
			// A new list is built on every call, but it always holds the same _device instance, so
			// callers comparing results across calls see an unchanged device.
			return new List<MediaDevice>() { _device };
		}
	}
}
