/*
 * Presents a list of disc subdevices reported by a DVDBDDeviceDetector as one import device, and
 * tracks one current subdevice that path, read result and title queries go to. The constructor
 * captures the creating thread's dispatcher, loads the initial list and subscribes to detector and
 * selection changes. Detector changes are marshalled onto that dispatcher, where the item list is
 * diffed and ReactivationRequired is raised if the selected subdevice is not activated. Activate
 * or CheckForValidDevice must set and activate a current subdevice before the title getters are
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using System.Collections;
using System.Windows.Threading;
using Braveren.LocalizationTools;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using System.Threading;
using System.Windows;
using Braveren.NGStudio.ElromexTools;
using DiscImporter;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
	public class DVDBDDevice : ImportDevice
	{
		private DVDBDDeviceDetector _deviceDetector;
		/// <summary>
		/// Receives title queries, DevicePath and ReadResult; set by Activate, CheckForValidDevice
		/// and selection changes, and may be a subdevice that is not in Items.
		/// </summary>
		private DVDBDSubdevice _currentSubdevice;
		/// <summary>
		/// Dispatcher of the constructing thread; detector callbacks run on it, so _items is only
		/// changed there.
		/// </summary>
		private Dispatcher _dispatcher;

		#region Public interface

		/// <summary>
		/// Raised after a list refresh when the selected subdevice is not activated.
		/// </summary>
		public event EventHandler ReactivationRequired;

		public string DevicePath
		{
			get
			{
				if (_currentSubdevice != null)
				{
					return _currentSubdevice.DevicePath;
				}

				return Name;
			}
		}

		public DVDBDReadResult ReadResult
		{
			get
			{
				if (_currentSubdevice != null)
				{
					DVDBDReadResult readResult = _currentSubdevice.ReadResult;

					// A FileSystem result counts only for a subdevice in Items; for example, a
					// folder path checked through CheckForValidDevice that is not in the
					// detector's list reports Error.
					if (DVDBDReadResult.FileSystem == readResult && !Items.Contains(_currentSubdevice))
					{
						readResult = DVDBDReadResult.Error;
					}

					return readResult;
				}

				return DVDBDReadResult.Error;
			}
		}

		public DVDBDDevice(string name, string identifier, DeviceDetector deviceDetector)
			: base(name, identifier)
		{
			_dispatcher = Dispatcher.FromThread(Thread.CurrentThread);

			_deviceDetector = deviceDetector as DVDBDDeviceDetector;

			// The list is loaded before the handlers are attached, so this first fill runs none of
			// them.
			SetSubdevices(_deviceDetector.GetSubdevices());
			_deviceDetector.DeviceChanged += OnSubdevicesListChanged;
			this.SelectedItemChanged += OnSelectedItemChanged;
		}

		public override bool OnlyItemsWorkable => false;

		public override Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType Type => Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.DVDBD;

		public override ItemActions[] ItemActions
		{
			get
			{
				return new ItemActions[] { Braveren.NGStudio.Api.Import.DeviceManagement.ItemActions.Copy };
			}
		}

		public override DeviceGroup Group => DeviceGroup.AbstractDeviceGroup;

		public override void Activate()
		{
			// With no current subdevice, the first item is used.
			if (_currentSubdevice == null && _items.Count > 0 && _items[0] != null)
			{
				_currentSubdevice = (DVDBDSubdevice)_items[0];
			}

			// Setting SelectedItem can run OnSelectedItemChanged, which points _currentSubdevice
			// at the matched item.
			SelectActualDevice(_currentSubdevice);

			if (_currentSubdevice != null)
			{
				if (!_currentSubdevice.IsActivated)
				{
					_currentSubdevice.Activate();
				}

				// Checked again because the subdevice's Activate can finish without activating it,
				// for example for the Purchase or Protected results.
				if (!_currentSubdevice.IsActivated)
				{
					_isActivated = false;
				}
				else
				{
					// If the drive name has changed, for example to a new disc label, the
					// subdevice is renamed and FireDivicesChangedEvent is called on the detector.
					// Update clears the subdevice's activated flag, while this device still marks
					// itself activated.
					string driveName = Win32DllImport.DriveInfoEx.GetDriveName(_currentSubdevice.DevicePath);
					if (!(_currentSubdevice.Name.Equals(driveName)))
					{
						_currentSubdevice.Update(driveName);
						_deviceDetector.FireDivicesChangedEvent();
					}

					_isActivated = true;
				}
			}
		}

		public override void Deactivate()
		{
			_isActivated = false;
			if (_currentSubdevice != null)
			{
				_currentSubdevice.Deactivate();
			}
		}

		/// <summary>
		/// Reuses an item whose path matches exactly (case-sensitive), otherwise creates a
		/// subdevice with ID 0 and the path as its name. Makes it current, selects the matching
		/// item by prefix and activates it. The result is also stored in _isActivated.
		/// </summary>
		public bool CheckForValidDevice(string path)
		{
			DVDBDSubdevice subdevice = GetSubdevice(path);
			if (subdevice == null)
			{
				subdevice = new DVDBDSubdevice(path, 0, path);
			}

			if (_currentSubdevice != null && _currentSubdevice.DiscImporter != null)
			{
				// before selecting action to perform,detection of DVDBD disc, we need to release our current subdevice if have do it before
				_currentSubdevice.Dispose();
			}

			_currentSubdevice = subdevice;

			SelectActualDevice(subdevice);
			if (!subdevice.IsActivated)
			{
				subdevice.Activate();
			}

			if (!subdevice.IsActivated)
			{
				_isActivated = false;
				return false;
			}

			_isActivated = true;
			return true;
		}

		/// <summary>
		/// Case-insensitive exact path match, unlike GetSubdevice, which is case-sensitive.
		/// </summary>
		public bool IsActualDevice(string devicePath)
		{
			foreach (object item in _items)
			{
				if (item is DVDBDSubdevice && (item as DVDBDSubdevice).DevicePath.ToLower().Equals(devicePath.ToLower()))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Selects the first item whose DevicePath is a case-sensitive prefix of the given path, so
		/// item "D:\" matches "D:\VIDEO_TS". With no match the selection is cleared, which
		/// OnSelectedItemChanged ignores, keeping _currentSubdevice.
		/// </summary>
		public void SelectActualDevice(MediaDevice device)
		{
			DVDBDSubdevice subdevice = device as DVDBDSubdevice;
			foreach (object item in _items)
			{
				if (subdevice.DevicePath.StartsWith(((DVDBDSubdevice)item).DevicePath))
				{
					SelectedItem = item;
					return;
				}
			}

			SelectedItem = null;
		}

		public DiscImporter.DiscImporterWrapper GetCurrentDiscImporter()
		{
			return _currentSubdevice.DiscImporter;
		}

		/// <summary>
		/// Return the filename of the Title at TitleIndex
		/// </summary>
		public string GetTitleVirtualFilename(int titleIndex)
		{
			return _currentSubdevice.GetTitleVirtualFilename(titleIndex);
		}

		/// <summary>
		/// Return the number of available titles
		/// </summary>
		public int GetTitlesCount()
		{
			return _currentSubdevice.GetTitlesCount();
		}

		/// <summary>
		/// Like the title getters above, these forward to the current subdevice, which returns
		/// empty or zero values while no disc is open.
		/// </summary>
		public long GetTitleSize(int titleIndex)
		{
			return _currentSubdevice.GetTitleSize(titleIndex);
		}

		public double TitleDuration(int titleIndex)
		{
			return _currentSubdevice.TitleDuration(titleIndex);
		}

		public DateTime GetTitleRecordingTime(int titleIndex)
		{
			return _currentSubdevice.GetTitleRecordingTime(titleIndex);
		}

		public string GetTitleExtension(int titleIndex)
		{
			return _currentSubdevice.GetTitleExtension(titleIndex);
		}

		#endregion Public interface

		#region Private methods

		private void OnSelectedItemChanged(object sender, EventArgs e)
		{
			DVDBDSubdevice selectedSubdevice = SelectedItem as DVDBDSubdevice;
			if (selectedSubdevice == null)
			{
				return;
			}

			_currentSubdevice = selectedSubdevice;
		}

		private void OnSubdevicesListChanged(object sender, EventArgs e)
		{
			// Send priority with Invoke runs synchronously, so the detector's thread waits until
			// the list is updated.
			_dispatcher.Invoke(
				DispatcherPriority.Send,
				(ThreadStart)delegate()
				{
					SetSubdevices(_deviceDetector.GetSubdevices());
					DVDBDSubdevice selectedDevice = SelectedItem as DVDBDSubdevice;
					if (selectedDevice == null)
					{
						return;
					}

					if (!selectedDevice.IsActivated)
					{
						if (null != ReactivationRequired)
						{
							ReactivationRequired(this, EventArgs.Empty);
						}
					}
				}
			);
		}

		/// <summary>
		/// Except compares by the subdevice's Equals and GetHashCode overrides (name, ID, path), so
		/// a subdevice that is renamed from "Disc A" to "Disc B" on the same path is removed and
		/// its new instance added.
		/// </summary>
		private void SetSubdevices(List<DVDBDSubdevice> subdevices)
		{
			object oldSelected = SelectedItem;
			object[] oldDevices = _items.ToArray();
			DVDBDSubdevice[] newSubdevices = subdevices.ToArray();

			IEnumerable<object> deleteDevices = oldDevices.Except(newSubdevices);
			IEnumerable<object> addDevices = newSubdevices.Except(oldDevices);

			foreach (DVDBDSubdevice subdevice in deleteDevices)
			{
				_items.Remove(subdevice);
			}

			foreach (DVDBDSubdevice subdevice in addDevices)
			{
				_items.Add(subdevice);
			}

			RefreshItems();

			// Restores the previous selection if it survived the diff and the refresh changed
			// SelectedItem.
			if (_items.Contains(oldSelected) && SelectedItem != oldSelected)
			{
				SelectedItem = _items[_items.IndexOf(oldSelected)];
			}
		}

		/// <summary>
		/// Clears and re-adds every item in the same order.
		/// </summary>
		private void RefreshItems()
		{
			List<Object> oldItems = _items.ToList<Object>();
			_items.Clear();
			foreach (Object item in oldItems)
			{
				_items.Add(item);
			}
		}

		private DVDBDSubdevice GetSubdevice(string devicePath)
		{
			foreach (object item in _items)
			{
				DVDBDSubdevice subdevice = item as DVDBDSubdevice;
				if (subdevice != null && subdevice.DevicePath == devicePath)
				{
					return subdevice;
				}
			}

			return null;
		}

		#endregion Private methods

        public event EventHandler Refreshed;
        /// <summary>
        /// Only raises Refreshed; the detector is not queried again.
        /// </summary>
        public override void Refresh()
        {
            if (Refreshed != null)
                Refreshed(this, EventArgs.Empty);
        }
	}
}
