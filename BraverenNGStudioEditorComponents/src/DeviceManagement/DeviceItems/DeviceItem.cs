using Braveren.NGStudio.Api.Import.DeviceManagement;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems
{
	/// <summary>
	/// An item (file or folder) on a device, known by its identifier on the device.
	/// </summary>
	public abstract class DeviceItem
	{
		#region Constructor

		public DeviceItem() { }

		public DeviceItem(string identifier, string name)
		{
			this._identifier = identifier;
			this._name = name;
		}

		#endregion

		#region Properties

		public string Identifier
		{
			get { return this._identifier; }
		}

		public string Name
		{
			get { return this._name; }
		}

		/// <summary>
		/// Type of the device the item belongs to.
		/// </summary>
		public abstract DeviceType DeviceType { get; }

		#endregion

		#region Variables

		protected string _identifier;
		protected string _name;

		#endregion
	}
}
