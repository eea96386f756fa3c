// Stand-in for the WIA 2.0 COM type library (wiaaut.dll, Interop.WIA): the device manager finds no devices.
using System;
using System.Collections;
using System.Collections.Generic;

namespace WIA
{
	public enum WiaDeviceType { UnspecifiedDeviceType = 0, ScannerDeviceType = 1, CameraDeviceType = 2, VideoDeviceType = 3 }

	[Flags]
	public enum WiaItemFlag { FolderItem = 4 }

	public delegate void _IDeviceManagerEvents_OnEventEventHandler(string EventID, string DeviceID, string ItemID);

	public interface DeviceManager
	{
		DeviceInfos DeviceInfos { get; }
		void RegisterEvent(string EventID, string DeviceID);
		void UnregisterEvent(string EventID, string DeviceID);
		event _IDeviceManagerEvents_OnEventEventHandler OnEvent;
	}

	/// <summary>Lists no devices and raises no events: no WIA service is reached.</summary>
	public class DeviceManagerClass : DeviceManager
	{
		/// <summary>
		/// Each read gives a new, empty collection, where WIA's device manager lists the connected
		/// scanners and cameras.
		/// </summary>
		public DeviceInfos DeviceInfos { get { return new NoDeviceInfos(); } }

		public void RegisterEvent(string EventID, string DeviceID) { }

		public void UnregisterEvent(string EventID, string DeviceID) { }

		/// <summary>
		/// Never raised, and RegisterEvent keeps nothing, so no connect or new-item event reaches a
		/// handler.
		/// </summary>
		public event _IDeviceManagerEvents_OnEventEventHandler OnEvent;

		private class NoDeviceInfos : DeviceInfos
		{
			public IEnumerator GetEnumerator() { return new List<DeviceInfo>().GetEnumerator(); }
		}
	}

	public interface DeviceInfos : IEnumerable { }

	public interface DeviceInfo
	{
		WiaDeviceType Type { get; }
		Properties Properties { get; }
		Device Connect();
	}

	public interface Device
	{
		Items Items { get; }
		Item GetItem(string itemId);
		Item ExecuteCommand(string commandId);
	}

	public interface Items : IEnumerable
	{
		int Count { get; }
		Item this[int index] { get; }
		void Remove(int index);
	}

	public interface IItem
	{
		string ItemID { get; }
		Properties Properties { get; }
	}

	public interface Item : IItem
	{
		Items Items { get; }
		object Transfer(string formatId);
	}

	public interface Properties : IEnumerable { }

	public interface Property
	{
		string Name { get; }
		object Value { get; }
	}

	public interface Vector
	{
		object BinaryData { get; }
		DateTime Date { get; }
		ImageFile get_ImageFile(int width, int height);
	}

	public interface ImageFile
	{
		Vector FileData { get; }
		void SaveFile(string filename);
	}
}
