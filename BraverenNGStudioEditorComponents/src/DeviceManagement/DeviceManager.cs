/*
 * Keeps one list of media devices in step with a set of device detectors and tracks which device
 * is current. The constructor publishes the manager, picks the device types to detect, creates and
 * registers a detector for each, and gathers their devices into one list sorted by type. When a
 * detector raises DeviceChanged, its devices are compared with the list, and a Connected or
 * Disconnected DeviceChanged event is raised for each device that changed. The device list and the
 * current device share the lock on _devices, while the begin and end change event fields use
 * lock(this).
 */
using System;
using System.Collections.Generic;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Hook;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.CancelAutoplay;
using System.Linq;
using System.Diagnostics;
using Braveren.NGStudio.ElromexTools;
using Braveren.NGStudio.JohanssonTools;
using CyriRel;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.AppFramework;


namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement
{
	public class DeviceManager : IDeviceViewer, ICurrentDeviceChanger, IPublicInterface, IDisposable
	{
		private Devices.MediaDevice _currentDevice;
		List<DeviceDetector> _detectors = new List<DeviceDetector>();
		List<Devices.MediaDevice> _devices = new List<Devices.MediaDevice>();
		private IAutoplayController _autoplayController;

		public DeviceManager(Win32Hook hook)
		{
			PublicInterface.Publish<IDeviceViewer>(this);
			PublicInterface.Publish<ICurrentDeviceChanger>(this);

			IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();
			// Order matters: FileSystem must come before ScanForMedia, and PinnacleCaptureArray
			// before GrabFrame and StopMotion, because CreateDetector finds those earlier
			// detectors in _detectors. If one came later, the lookup would return null and no
			// detector would be made for the dependent type.
			List<DeviceType> supportedDeviceTypes = new List<DeviceType>
            {
                DeviceType.Hdd,
                DeviceType.FileSystem,
                DeviceType.PinnacleCaptureArray,
                DeviceType.Wia,
                DeviceType.Wpd,
                DeviceType.DVDBD,
                DeviceType.GrabFrame,
                DeviceType.ScanForMedia,
                DeviceType.StopMotion,
                DeviceType.Cloud
            };
			if (!pixieHandler.IsFeatureEnabled(PixieFeatureenum.ScanForMedia))
				supportedDeviceTypes.Remove(DeviceType.ScanForMedia);

			if (!pixieHandler.IsFeatureEnabled(PixieFeatureenum.StopMotion))
				supportedDeviceTypes.Remove(DeviceType.StopMotion);

			if (!pixieHandler.IsFeatureEnabled(PixieFeatureenum.Import_Cloud))
			{
				supportedDeviceTypes.Remove(DeviceType.Cloud);
			}

			InitializeDeviceDetectors(supportedDeviceTypes, hook);

				// Both autoplay handlers are wrapped in one composite, which is disabled and then
				// registered as an autoplay monitor.
				_autoplayController = new CompositeAutoplayController(new IAutoplayController[] {
					new VolumeAutoplayController(), new VideoCameraAutoplayHandler()});

			_autoplayController.IsEnabled = false;
			_autoplayController.RegisterAutoplayMonitor();
		}

		/// <summary>
		/// Returns an array copied under the lock, so callers can enumerate it while detectors add
		/// or remove devices.
		/// </summary>
		public IEnumerable<Devices.MediaDevice> Devices
		{
			get
			{
				lock (_devices)
				{
					return _devices.ToArray();
				}
			}
		}

		public delegate void ImportDeviceChangedEventHandler(object sender, DeviceChangeEventArgs e);
		public event ImportDeviceChangedEventHandler DeviceChanged;

		/// <summary>
		/// Asks the import window to close.
		/// </summary>
		public event EventHandler ImportWindowCloseCallBack;


		#region IDeviceViewer Methods
		/// <summary>
		/// Refreshes every detector, then the current device if one is selected.
		/// </summary>
		public void Refresh()
		{
			foreach (DeviceDetector detector in _detectors)
			{
				detector.Refresh();
			}

			if (CurrentDevice != null)
			{
				CurrentDevice.Refresh();
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Types for which CreateDetector returns null are skipped. Each detector is registered and
		/// subscribed before its present devices are copied in, and the whole list is sorted once
		/// at the end; the elapsed time is traced.
		/// </summary>
		void InitializeDeviceDetectors(IEnumerable<DeviceType> deviceTypes, Win32Hook hook)
		{
			DateTime thisTime = DateTime.Now;

			foreach (DeviceType deviceType in deviceTypes)
			{
				DeviceDetector detector = CreateDetector(deviceType, hook);
				if (detector != null)
				{

					detector.Register();
					detector.DeviceChanged += OnDeviceChanged;

					_detectors.Add(detector);
					lock (_devices)
					{
						_devices.AddRange(detector.GetDevices());
					}
				}
			}

			SortDevices();

			DateTime thatTime = DateTime.Now;
			TimeSpan diff = thatTime - thisTime;
			DebugLog.Trace(DebugLog.TraceUser, CyriRel.DebugLog.VerboseLevel, string.Format("[Call Time(MS)] DeviceManager.InitializeDeviceDetectors {0}\n", diff.TotalMilliseconds));
		}

		/// <summary>
		/// Events from a sender that is not a DeviceDetector are ignored.
		/// </summary>
		void OnDeviceChanged(object sender, EventArgs e)
		{
			DeviceDetector detector = sender as DeviceDetector;
			if (detector != null)
			{
				RefreshDevices(detector);
			}
		}

		/// <summary>
		/// Example: the list holds A and B, both of types this detector supports, and the detector
		/// now reports B and C. B is kept as its existing instance, A raises Disconnected and C
		/// raises Connected. Devices of types the detector does not support stay as they are.
		/// Removals run before additions.
		/// </summary>
		void RefreshDevices(DeviceDetector deviceDetector)
		{
			List<Devices.MediaDevice> newDevices = new List<Devices.MediaDevice>();
			List<Devices.MediaDevice> devicesConnected = new List<Devices.MediaDevice>();
			List<Devices.MediaDevice> devicesToRemove = new List<Devices.MediaDevice>();

			lock (_devices)
			{
				foreach (Devices.MediaDevice device in deviceDetector.GetDevices())
				{
					// An equal device already in the list keeps its existing instance, so a
					// current device that is still present is not replaced.
					Devices.MediaDevice existingDevice = _devices.Find((Devices.MediaDevice dev) => device.Equals(dev));
					if (existingDevice != null)
					{
						newDevices.Add(existingDevice);
					}
					else
					{
						devicesConnected.Add(device);
					}
				}

				foreach (Devices.MediaDevice device in _devices)
				{
					if (deviceDetector.IsSupportsType(device.Type) && 
						!newDevices.Contains(device))
					{
						devicesToRemove.Add(device);
					}
				}

				foreach (Devices.MediaDevice device in devicesToRemove)
				{
					RemoveDevice(device);
				}

				foreach (Devices.MediaDevice device in devicesConnected)
				{
					AddDevice(device);
				}
			}
		}

		/// <summary>
		/// Disconnected is raised before the current device is cleared. When the removed device was
		/// current, setting CurrentDevice to null also raises the begin and end change events. All
		/// handlers run while the _devices lock is held.
		/// </summary>
		void RemoveDevice(Devices.MediaDevice device)
		{
			lock (_devices)
			{
				_devices.Remove(device);
				DeviceChangeEventArgs args = new DeviceChangeEventArgs(device, DeviceState.Disconnected);
				this.RaiseDeviceChanged(args);

				if (CurrentDevice == device)
				{
					CurrentDevice = null;
				}
			}
		}

		/// <summary>
		/// Sorting after each addition keeps the list ordered by Type before handlers see the
		/// Connected event.
		/// </summary>
		void AddDevice(Devices.MediaDevice device)
		{
			lock (_devices)
			{
				_devices.Add(device);

				SortDevices();

				DeviceChangeEventArgs args = new DeviceChangeEventArgs(device, DeviceState.Connected);
				this.RaiseDeviceChanged(args);
			}
		}

		/// <summary>
		/// OrderBy is stable, so devices of the same Type keep their relative order. Callers hold
		/// the _devices lock, except the call at the end of InitializeDeviceDetectors, which runs
		/// during construction.
		/// </summary>
		void SortDevices()
		{
			List<Devices.MediaDevice> sortedList = new List<Devices.MediaDevice>(_devices.OrderBy(device => device.Type));
			_devices.Clear();
			_devices.AddRange(sortedList);
		}

		/// <summary>
		/// The delegate is copied to a local so that an unsubscribe between the null check and the
		/// call cannot cause a null reference.
		/// </summary>
		private void RaiseDeviceChanged(DeviceChangeEventArgs args)
		{
			ImportDeviceChangedEventHandler handler1 = DeviceChanged;
			if (handler1 != null)
			{
				handler1(this, args);
			}
		}

		/// <summary>
		/// Returns null for types with no case here, or when the detector a type depends on is not
		/// yet in _detectors. Dependent detectors wrap that detector rather than the hook.
		/// </summary>
		DeviceDetector CreateDetector(DeviceType deviceType, Win32Hook hook)
		{
			DeviceDetector detector = null;

			switch (deviceType)
			{
				case DeviceType.Volume :
					detector = new VolumeDeviceDetector(hook) ;
					break;
				case DeviceType.DVDBD:
					detector = new DVDBDDeviceDetector(hook);
					break;
				case DeviceType.Wia :
					detector = new WiaDeviceDetector();
					break;
				case DeviceType.Wpd :
					detector = new WpdDeviceDetector(hook);
					break;
				case DeviceType.FileSystem :
					detector = new FileSystemDeviceDetector(hook);
					break;
				case DeviceType.Hdd :
					detector = new HDDDetector(hook);
					break;
				case DeviceType.PinnacleCaptureArray :
					detector = new PinnacleDeviceDetector(hook);
					break;
				case DeviceType.ScanForMedia:
					// ScanForMedia is built only when the FileSystem detector is a
					// VolumeDeviceDetector.
					VolumeDeviceDetector volume = GetDeviceDetector(DeviceType.FileSystem) as VolumeDeviceDetector;
					if (volume != null)
				{
						detector = new ScanForMediaDetector(volume);
					}
					break;
				case DeviceType.StopMotion:
				case DeviceType.GrabFrame:
					// GrabFrame and StopMotion both wrap the Pinnacle capture detector and differ
					// only in the class created.
					PinnacleDeviceDetector capture = GetDeviceDetector(DeviceType.PinnacleCaptureArray) as PinnacleDeviceDetector;
					if (capture != null)
					{
						if(deviceType == DeviceType.GrabFrame)
							detector = new GrabFrameDevicesDetector(capture);
						else
					detector = new StopMotionDetector(capture);
					}
					break;
				//Support Cloud Import in NGs
				case DeviceType.Cloud:
					detector = new CloudDetector();
					break;
			}

			return detector;
		}

		/// <summary>
		/// Returns the first detector whose DeviceType matches, or null.
		/// </summary>
		DeviceDetector GetDeviceDetector(DeviceType deviceType)
		{
			foreach (DeviceDetector detector in _detectors)
			{
				if (deviceType == detector.DeviceType)
					return detector;
			}
			return null;
		}

		public string Description
		{
			get { return "Device Manager"; }
		}
		#endregion

		public IAutoplayController AutoplayController
		{
			get { return _autoplayController; }
		}

	    private void RaiseCurrentDeviceBeginChange()
	    {
            EventHandler handler1 = _currentDeviceBeginChange;
            if (handler1 != null)
            {
                handler1(this, EventArgs.Empty);
            }
	    }

        private void RaiseCurrentDeviceEndChange()
        {
            EventHandler handler1 = _currentDeviceEndChange;
            if (handler1 != null)
            {
                handler1(this, EventArgs.Empty);
            }
        }

		#region ICurrentDeviceChanger Members

		/// <summary>
		/// The setter acts only when the value differs. It raises the begin event, assigns, then
		/// raises the end event, all under the _devices lock.
		/// </summary>
		public Devices.MediaDevice CurrentDevice
		{
			get
			{
                lock (_devices)
                {
			        return _currentDevice;
                }
			}
			set
			{
                lock (_devices)
				{
					if (_currentDevice != value)
					{
						RaiseCurrentDeviceBeginChange();
						this._currentDevice = value;
						RaiseCurrentDeviceEndChange();						
					}
				}
			}
		}

	    /// <summary>
	    /// Explicit add and remove accessors guard these fields with lock(this), and the raise
	    /// methods copy them to locals before invoking.
	    /// </summary>
	    private EventHandler _currentDeviceBeginChange;
		public event EventHandler CurrentDeviceBeginChange
		{
            add
            {
                lock (this)
                {
				    _currentDeviceBeginChange += value;
                }
            }
            remove
            {
                lock (this)
                {
				    _currentDeviceBeginChange -= value;
                }
            }
		}

        private EventHandler _currentDeviceEndChange;
		public event EventHandler CurrentDeviceEndChange
		{
            add
            {
                lock (this)
                {
						_currentDeviceEndChange += value;
                }
            }
            remove
            {
                lock (this)
                {
				    _currentDeviceEndChange -= value;
                }
            }
        }

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Disposes each detector created in the constructor.
		/// </summary>
		public void Dispose()
		{
			foreach ( DeviceDetector detector in _detectors )
			{
				detector.Dispose();
			}
		}

		#endregion
	}
}
