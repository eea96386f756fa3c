/*
 * A virtual device for scanning the file system for media. It re-raises change notifications from
 * a volume detector as its own device-changed event, decides which folders may be searched, and
 * decides which files qualify for import by extension and hidden attribute. The extension list
 * starts empty, so no file qualifies until ValidExtensions is filled with lowercase extensions
 * that include the leading dot.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Collections.Generic;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
	public class ScanForMediaDevice : VirtualDevice
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ScanForMediaDevice(string name, string identifier, Detectors.VolumeDeviceDetector volumeDeviceDetector)
			: base(name, identifier)
		{
			this._volumeDeviceDetector = volumeDeviceDetector;
			// The detector must not be null; each of its changes is re-raised as this device's own
			// change event.
			this._volumeDeviceDetector.DeviceChanged += this.OnVolumeDeviceDetectorDeviceChanged;
		}

		/// <summary>
		/// Get the group of the device.
		/// </summary>
		public override DeviceGroup Group
		{
			get { return DeviceGroup.VirtualDeviceGroup; }
		}

		/// <summary>
		/// Get the type of the device.
		/// </summary>
		public override Api.Import.DeviceManagement.DeviceType Type
		{
			get { return Api.Import.DeviceManagement.DeviceType.ScanForMedia; }
		}

		/// <summary>
		/// Whether the device only contains workable items.
		/// </summary>
		public override bool OnlyItemsWorkable
		{
			get { return false; }
		}

		public List<string> ValidExtensions
		{
			get { return this._validExtensions; }
			set { this._validExtensions = value; }
		}

		#region Event

		void OnVolumeDeviceDetectorDeviceChanged(object sender, EventArgs e)
		{
			this.RaiseDeviceChanged();
		}

		#endregion

		/// <summary>
		/// Whether the folder can be accessed.
		/// </summary>
		/// <param name="folderPath">Folder path.</param>
		/// <returns>True if the folder can be accessed.</returns>
		public bool IsDirectoryAccessAllowed(string folderPath)
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(folderPath);
			// Hidden folders are refused except a drive root. A root such as "C:\" has a
			// three-character full name, so only longer paths are rejected for being hidden.
			if ((directoryInfo.Attributes & FileAttributes.Hidden) != 0 && directoryInfo.FullName.Length > 3)
			{
				return false;
			}

			try
			{
				DirectorySecurity directorySecurity = Directory.GetAccessControl(folderPath);
				// Inherited and explicit rules are both included; any Deny entry, for any account
				// or right, makes the folder count as not accessible.
				AuthorizationRuleCollection rules = directorySecurity.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount));
				foreach (FileSystemAccessRule rule in rules)
				{
					if (rule.AccessControlType == AccessControlType.Deny)
					{
						return false;
					}
				}
			}
			catch (UnauthorizedAccessException)
			{
				// Being unable to read the access control list also means no access; other
				// exceptions, such as for a missing folder, propagate.
				return false;
			}
			return true;
		}

		/// <summary>
		/// Whether the file is a valid file which should be imported.
		/// </summary>
		/// <param name="filePath">File path.</param>
		/// <returns>True if the file can be imported.</returns>
		public bool IsValidImportFile(string filePath)
		{
			try
			{
				// The lowercased extension is compared, e.g. "Clip.MP4" gives ".mp4", which
				// matches only if the list holds ".mp4"; a file without an extension yields an
				// empty string.
				if (this._validExtensions.Contains(Path.GetExtension(filePath).ToLower()))
				{
					FileAttributes attrs = File.GetAttributes(filePath);
					if ((attrs & FileAttributes.Hidden) != 0)
					{
						return false;
					}
					return true;
				}
			}
			catch (DirectoryNotFoundException)
			{
				// A missing directory counts as not importable; other I/O errors propagate.
				return false;
			}
			return false;
		}

		#region Events

		EventHandler _refreshedEvent;
		public event EventHandler Refreshed 
		{
			add
			{
				EventHandler oldHandler;
				EventHandler newHandler = this._refreshedEvent;
				do
				{
					oldHandler = newHandler;
					// Same lock-free pattern: combine, then CompareExchange, retrying until no
					// other thread changed the field in between.
					EventHandler combindHandler = (EventHandler)Delegate.Combine(oldHandler, value);
					newHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this._refreshedEvent, combindHandler, oldHandler);
				} while (newHandler != oldHandler);
			}
			remove
			{
				EventHandler oldHandler;
				EventHandler newHandler = this._refreshedEvent;
				do
				{
					oldHandler = newHandler;
					EventHandler combinedHandler = (EventHandler)Delegate.Remove(oldHandler, value);
					newHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this._refreshedEvent, combinedHandler, oldHandler);
				} while (newHandler != oldHandler);
			}
		}
		#endregion

		#region Variables

		List<string> _validExtensions = new List<string>();
		Detectors.VolumeDeviceDetector _volumeDeviceDetector;

		#endregion

		/// <summary>
		/// Refresh the device.
		/// </summary>
		public override void Refresh()
		{
			if (this._refreshedEvent != null)
			{
				this._refreshedEvent(this, EventArgs.Empty);
			}
		}
	}
}
