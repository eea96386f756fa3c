using System;
using System.Collections.Generic;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.Device.Wpd;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Hook;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors
{
	/// <summary>
	/// Lists a WpdDevice per portable device that the Windows Portable Devices API reports, and
	/// raises DeviceChanged when a portable device interface arrives or is removed.
	/// </summary>
	internal class WpdDeviceDetector : DeviceDetector
	{
		// GUID_DEVINTERFACE_WPD, the interface class of portable devices.
		private static readonly Guid WpdInterfaceClass = new Guid("6AC27878-A6FA-4155-BA85-F98F491D4F33");

		private readonly PortableDeviceApi.PortableDeviceManager _deviceManager = new PortableDeviceApi.PortableDeviceManager();
		private readonly Win32Hook _hook;

		public WpdDeviceDetector(Win32Hook hook)
		{
			_hook = hook;
		}

		public override DeviceType DeviceType
		{
			get { return DeviceType.Wpd; }
		}

		/// <summary>
		/// A new instance per device on every call; the device manager keeps the instances it
		/// already has, matched by identifier.
		/// </summary>
		public override IEnumerable<MediaDevice> GetDevices()
		{
			List<MediaDevice> devices = new List<MediaDevice>();
			foreach (string deviceId in _deviceManager.GetDevices())
			{
				devices.Add(new WpdDevice(_deviceManager.GetDeviceFriendlyName(deviceId), deviceId));
			}
			return devices.ToArray();
		}

		public override void Register()
		{
			UnRegister();
			_hook.AddHandler(Win32Import.WM_DEVICECHANGE, OnDeviceChanging);
		}

		public override void UnRegister()
		{
			_hook.RemoveHandler(Win32Import.WM_DEVICECHANGE, OnDeviceChanging);
		}

		/// <summary>
		/// The device list is read again from the API.
		/// </summary>
		public override void Refresh()
		{
			RaiseDeviceChanged(this, EventArgs.Empty);
		}

		private bool OnDeviceChanging(int msg, IntPtr wParam, IntPtr lParam)
		{
			if (IsInterfaceArrivalOrRemoval(wParam, lParam, WpdInterfaceClass))
			{
				RaiseDeviceChanged(this, EventArgs.Empty);
			}

			return false;
		}
	}
}
