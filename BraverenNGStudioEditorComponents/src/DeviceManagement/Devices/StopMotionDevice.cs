using System.Collections.Generic;
using System.Linq;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
	public class StopMotionDevice : GrabFrameDevice
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public StopMotionDevice(string name, string identifier, Detectors.DeviceDetector deviceDetector)
			: base(name, identifier, deviceDetector) { }

		/// <summary>
		/// Wheater only can import files in the device.
		/// </summary>
		public override bool OnlyItemsWorkable
		{
			get { return false; }
		}

		/// <summary>
		/// Get the type of the device.
		/// </summary>
		public override Api.Import.DeviceManagement.DeviceType Type
		{
			get { return Api.Import.DeviceManagement.DeviceType.StopMotion; }
		}

		/// <summary>
		/// Get the group of the device.
		/// </summary>
		public override DeviceGroup Group
		{
			get { return DeviceGroup.VirtualDeviceGroup; }
		}

		/// <summary>
		/// Enumerate the devices.
		/// </summary>
		protected override void EnumerateDevices()
		{
			// Every known item starts as a removal candidate and is kept only if the detector
			// still reports it.
			List<object> removeItems = this._items.ToList();
            foreach (var item in this._deviceDetector.GetPinnacleDevices())
			{
                if (this._items.Contains(item))
				{
                    removeItems.Remove(item);
				}
                else
				{
                    ControllableDevice controllableDevice = item as ControllableDevice;
                    if (controllableDevice != null)
					{
                        // The previous activation state is remembered so a device opened only for
                        // this check is closed again.
                        bool activated = controllableDevice.IsActivated;
						if (!activated)
						{
							//If the device is not opened yet, need to test if camera mode.
							controllableDevice.Activate();
						}

						// Controllable devices are listed only in camera mode; others stay out and
						// are checked again next time.
						if (controllableDevice.IsCameraMode)
						{
							this._items.Add(controllableDevice);
						}

						if (!activated)
						{
							controllableDevice.Deactivate();
						}
					}
					else
					{
                        // Devices that cannot be controlled are added without any mode check.
                        this._items.Add(item);
					}
				}
			}

			foreach (var item in removeItems)
			{
				this._items.Remove(item);
			}
		}
	}
}
