/*
 * Represents one disc path as a media device, with a DiscImporterWrapper that Activate recreates
 * to classify the path, open the disc and check its first title, storing the outcome in
 * ReadResult. Title getters forward to the wrapper and return empty or zero values while no disc
 * is open. Equality covers name, ID and path only, and DVDBDDevice uses it to diff subdevice
 * lists. IsChanged also compares title count and first title filename. Dispose releases the
 * wrapper and sets it to null.
 */
using System;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.Win32DllImport;
using System.Windows;
using DiscImporter;
using Braveren.LocalizationTools;
using System.IO;
using Braveren.NGStudio.ElromexTools;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
	public class DVDBDSubdevice : MediaDevice, IDisposable
	{
		#region Fields

		/// <summary>
		/// Replaced on every Activate and null after Dispose.
		/// </summary>
		private DiscImporter.DiscImporterWrapper _discImporter;

		private uint _ID;
		private string _devicePath;

		#endregion

		#region Public interface

		public override string ToString()
		{
			if (!string.IsNullOrEmpty(_name))
			{
				return _name;
			}

			return base.ToString();
		}

		public string DevicePath
		{
			get
			{
				return _devicePath;
			}
		}

		/// <summary>
		/// Stays Error until Activate sets it.
		/// </summary>
		DVDBDReadResult _readResult = DVDBDReadResult.Error;

		public DVDBDReadResult ReadResult
		{
			get
			{
				return _readResult;
			}
		}

		public override Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType Type
		{
			get
			{
				return Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.DVDBD;
			}
		}

		public override DeviceGroup Group => DeviceGroup.AbstractDeviceGroup;

		public override bool OnlyItemsWorkable => false;

		public DiscImporter.DiscImporterWrapper DiscImporter
		{
			get
			{
				return _discImporter;
			}
		}

	

		/// <summary>
		/// The path is also passed to the base as the identifier.
		/// </summary>
		public DVDBDSubdevice(string name, uint ID, string devicePath)
			: base(name, devicePath)
		{
			_name = name;
			_ID = ID;
			_devicePath = devicePath;

			_discImporter = new DiscImporterWrapper();
		}

		/// <summary>
		/// Checks run in this order: an invalid wrapper gives Error. A FileSystem path gives
		/// FileSystem if its directory is non-empty, otherwise Error, without opening a disc. A DVD
		/// or Blueray type with failed registration gives Purchase. A failed open gives
		/// CanNotBeOpened, and an invalid first title gives Protected. Otherwise the result is OK
		/// and the subdevice is activated.
		/// </summary>
		public override void Activate()
		{
			if (_discImporter != null)
			{
				_discImporter.Dispose();
			}

			_discImporter = new DiscImporterWrapper();

			if(!_discImporter.IsValid)
			{
				_readResult = DVDBDReadResult.Error;
				return;
			}

			DiskType diskType = _discImporter.CheckPath(_devicePath);
			if (DiskType.FileSystem == diskType)
			{
				bool isFileSystem = CheckForFileSystem();
				if (isFileSystem)
				{
					_readResult = DVDBDReadResult.FileSystem;
				}
				else
				{
					_readResult = DVDBDReadResult.Error;
				}

				// This branch leaves _isActivated unchanged.
				return;
			}

			// Only DVD and Blueray types are checked for registration; other types go straight to
			// OpenDisc.
			if (DiskType.Blueray == diskType || DiskType.DVD == diskType)
			{
				if (!JohanssonTools.BraverenStudio.GetIPPRegistration())
				{
					_readResult = DVDBDReadResult.Purchase;
					_isActivated = false;
					return;
				}
			}

			bool isOpened = _discImporter.OpenDisc(_devicePath);
			if (!isOpened)
			{
				if (DiskType.FileSystem == diskType)
				{
					_readResult = DVDBDReadResult.Error;
				}
				else
				{
					_readResult = DVDBDReadResult.CanNotBeOpened;
				}

				_isActivated = false;
				return;
			}

			if (!IsDiscValid())
			{
				_readResult = DVDBDReadResult.Protected;
				_isActivated = false;
				return;
			}

			_readResult = DVDBDReadResult.OK;
			_isActivated = true;
		}

		/// <summary>
		/// Clearing the flag makes DVDBDDevice.Activate call Activate again on its next run.
		/// </summary>
		public void Update(string newName)
		{
			_name = newName;
			_isActivated = false;
		}

		public void Dispose()
		{
			if (_discImporter != null)
			{
				_discImporter.Dispose();
				_discImporter = null;
			}
		}

		/// <summary>
		/// Return the filename of the Title at TitleIndex
		/// </summary>
		/// <param name="titleIndex"></param>
		/// <returns></returns>
		public string GetTitleVirtualFilename(int titleIndex)
		{
			if (!_discImporter.IsDiscOpened)
			{
				return string.Empty;
			}

			return _discImporter.GetTitleVirtualFilename(titleIndex);
		}

		/// <summary>
		/// Return the number of available titles
		/// </summary>
		/// <returns></returns>
		public int GetTitlesCount()
		{
			// The only getter here that also returns a default when the wrapper is null, as it is
			// after Dispose.
			if (_discImporter == null || !_discImporter.IsDiscOpened)
			{
				return 0;
			}

			return _discImporter.TitlesCount;
		}

		public long GetTitleSize(int titleIndex)
		{
			if (!_discImporter.IsDiscOpened)
			{
				return 0L;
			}

			return _discImporter.GetTitleSize(titleIndex);
		}

		public double TitleDuration(int titleNumber)
		{
			if (!_discImporter.IsDiscOpened)
			{
				return 0;
			}

			return _discImporter.GetTitleDuration(titleNumber);
		}

		public DateTime GetTitleRecordingTime(int titleIndex)
		{
			if (!_discImporter.IsDiscOpened)
			{
				return new DateTime();
			}

			return _discImporter.GetTitleRecordingTime(titleIndex);
		}

		public string GetTitleExtension(int titleIndex)
		{
			if (!_discImporter.IsDiscOpened)
			{
				return string.Empty;
			}

			return _discImporter.GetTitleExtension(titleIndex);
		}

		/// <summary>
		/// Returns true for any object that is not a subdevice. Otherwise it also queries both
		/// wrappers for title count and the first title's filename.
		/// </summary>
		public bool IsChanged(Object obj)
		{
			if (obj is DVDBDSubdevice)
			{
				DVDBDSubdevice subdevice = obj as DVDBDSubdevice;
				return subdevice._name != _name ||
					subdevice._ID != _ID ||
					subdevice._devicePath != _devicePath ||
					subdevice._discImporter.TitlesCount != _discImporter.TitlesCount ||
					subdevice._discImporter.GetTitleVirtualFilename(0) != _discImporter.GetTitleVirtualFilename(0);
			}
			else
			{
				return true;
			}
		}

		#endregion Public interface

		#region Private methods

		/// <summary>
		/// Judges the whole disc by title index 0 alone.
		/// </summary>
		private bool IsDiscValid()
		{
			if (!_discImporter.IsValid || !_discImporter.IsDiscOpened)
			{
				return false;
			}

			return _discImporter.IsTitleValid(0);
		}

		/// <summary>
		/// Return true if the path is a file system
		/// </summary>
		/// <returns></returns>
		private bool CheckForFileSystem()
		{
				// True only for an existing directory with at least one entry, so an empty folder
				// leads to Error.
				if (!Directory.Exists(_devicePath))
				{
					return false;
				}

				string[] files = Directory.GetFileSystemEntries(_devicePath);
				if (files == null || files.Length == 0)
				{
					return false;
				}

				return true;
		}

		#endregion Private methods

		/// <summary>
		/// Ignores the wrapper and read result, so a reactivated subdevice still equals a copy made
		/// before.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is DVDBDSubdevice)
			{
				DVDBDSubdevice subdevice = obj as DVDBDSubdevice;
				return	subdevice._name == _name &&
							subdevice._ID == _ID &&
							subdevice._devicePath == _devicePath;
			}
			else
			{
				return false;
			}
		}

		public override int GetHashCode()
		{
			return base.GetHashCode() |
				_name.GetHashCode() |
				_ID.GetHashCode() |
				_devicePath.GetHashCode();
		}
	}
}
