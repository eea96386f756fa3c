namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
	/// <summary>
	/// Recognises a digital SLR among the capture devices by its name: a Canon camera's device
	/// name contains _canonDevie; a Nikon camera's name is contained in _nikonDevice. Their
	/// pictures are taken and imported from the camera's own subfolder ("Canon", "Nikon").
	/// </summary>
	public static class DSLRDevice
	{
		public const string _canonDevie = "Canon";

		public const string _nikonDevice = "Nikon";
	}
}
