namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems
{
	/// <summary>
	/// File device item: Name without the extension, Extension with its leading dot.
	/// </summary>
	public abstract class FileDeviceItem : DeviceItem
	{
		#region Constructor

		public FileDeviceItem() { }

		public FileDeviceItem(string identifier, string name)
			: base(identifier, name)
		{
		}

		#endregion

		#region Properties

		public abstract string Extension { get; }

		#endregion

		#region Function members

		/// <summary>
		/// Copies the file from the device to filePath; returns false when that failed.
		/// </summary>
		public abstract bool Transfer(string filePath);

		#endregion
	}
}
