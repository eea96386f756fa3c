using System;
using System.Collections.Generic;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors
{
	/// <summary>
	/// WIA device detector.
	/// </summary>
	internal class WiaDeviceDetector : DeviceDetector
	{
		#region Constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		public WiaDeviceDetector()
		{
			this._deviceManager = new WIA.DeviceManagerClass();
		}

		#endregion

		#region Properties

		#endregion

		#region Function members

		void OnDeviceManagerEvent(string EventID, string DeviceID, string ItemID)
		{
			this.RaiseDeviceChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Listens for WIA devices being connected or disconnected.
		/// </summary>
		public override void Register()
		{
			this.UnRegister();
			this._deviceManager.RegisterEvent(WiaEventDeviceConnected, "*");
			this._deviceManager.RegisterEvent(WiaEventDeviceDisconnected, "*");
			this._deviceManager.OnEvent += this.OnDeviceManagerEvent;
			this._isRegistered = true;
		}

		public override void UnRegister()
		{
			if (!this._isRegistered)
			{
				return;
			}
			this._deviceManager.OnEvent -= this.OnDeviceManagerEvent;
			this._deviceManager.UnregisterEvent(WiaEventDeviceConnected, "*");
			this._deviceManager.UnregisterEvent(WiaEventDeviceDisconnected, "*");
			this._isRegistered = false;
		}

		/// <summary>
		/// Refresh the detector.
		/// </summary>
		public override void Refresh()
		{ 
		}

		/// <summary>
		/// Get a list of connected devices.
		/// </summary>
		/// <returns>A list of connected devices.</returns>
		public override IEnumerable<DeviceManagement.Devices.MediaDevice> GetDevices()
		{
			List<DeviceManagement.Devices.MediaDevice> mediaDeviceCollection = new List<DeviceManagement.Devices.MediaDevice>();

			//Only iterate the camera devices in case all other WIA device can block the UI for minutes or more...
			foreach (WIA.DeviceInfo deviceInfo in this._deviceManager.DeviceInfos)
			{
				// Only cameras are enumerated, because querying other WIA devices can block the UI
				// for minutes.
				if (deviceInfo.Type == WIA.WiaDeviceType.CameraDeviceType)
				{
					object deviceName = DeviceManagement.Devices.WiaDevice.GetPropertyValue(deviceInfo.Properties, "Name");
					string displayName = Convert.ToString(deviceName);
					string pnpIdStr = DeviceManagement.Devices.WiaDevice.GetPropertyValue(deviceInfo.Properties, "PnP ID String") as string;

					if (pnpIdStr != null)
					{
						pnpIdStr = pnpIdStr.ToLower();
						//Exclude those dumb windows generated sub drivers
						if (pnpIdStr.Contains(@"wpdbusenumroot") && pnpIdStr.Contains(@"volume"))
						{
							continue;
						}
					}

					if (!string.IsNullOrEmpty(displayName))
					{
						// Get device Name and Identifier
						string identifier = displayName.Replace(" ", string.Empty);
						DeviceManagement.Devices.WiaDevice mediaDevice = new DeviceManagement.Devices.WiaDevice(displayName, identifier);
						mediaDeviceCollection.Add(mediaDevice);
					}
				}
			}

			// The array copy keeps callers from changing the detector's list.
			return mediaDeviceCollection.ToArray();
		}

		/// <summary>
		/// Get the type of the detector.
		/// </summary>
		public override Api.Import.DeviceManagement.DeviceType DeviceType
		{
			get { return Api.Import.DeviceManagement.DeviceType.Wia; }
		}

		#endregion

		#region Variables
		WIA.DeviceManagerClass _deviceManager;
		bool _isRegistered;
		const string WiaEventDeviceConnected = "{A28BBADE-64B6-11D2-A231-00C04FA31809}";
		const string WiaEventDeviceDisconnected = "{143E4E83-6497-11D2-A231-00C04FA31809}";
		#endregion
	}
}
