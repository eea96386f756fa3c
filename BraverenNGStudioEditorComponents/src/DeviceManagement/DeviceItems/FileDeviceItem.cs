using System;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems
{
	/// <summary>
	/// File device item: Name without the extension, Extension with its leading dot.
	/// </summary>
	public abstract class FileDeviceItem : DeviceItem
	{
		protected string _parentIdentifier;
		protected string _extension;
		protected long _itemSize;
		protected DateTime _creationDateTime;

		#region Constructor

		public FileDeviceItem() { }

		public FileDeviceItem(string identifier, string name)
			: base(identifier, name)
		{
		}

		#endregion

		#region Properties

		public string ParentIdentifier
		{
			get { return _parentIdentifier; }
		}

		public string Extension
		{
			get { return _extension; }
		}

		public long ItemSize
		{
			get { return _itemSize; }
		}

		public DateTime CreationDateTime
		{
			get { return _creationDateTime; }
		}

		#endregion

		#region Function members

		/// <summary>
		/// Copies the file from the device to filePath; returns false when that failed.
		/// </summary>
		public abstract bool Transfer(string filePath);

		#endregion
	}
}
