using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using CyriRel;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement
{
	/// <summary>
	/// Stores audio settings for a specific Dv25 UsbDevice.
	/// It implements a custom serialization, because the standard XML serialization
	/// can not handle serializing the DeviceParameter classes
	/// </summary>
	public class AudioSettings : IXmlSerializable
	{
		/// <summary>
		/// Unique Identifier of the UsbDevice that is stored in this instance
		/// </summary>
		public string DeviceName { get; set; }

		public int AudioSourceIndex { get; set; }

		public bool IsMono { get; set; }

		/// <summary>
		/// AudioParameters from BlueScreenDevice
		/// </summary>
		public DeviceParameter Volume { get; set; }
		public DeviceParameter Balance { get; set; }

		public void SetDefault()
		{
			if (Volume != null)
				Volume.SetDefault();
			if (Balance != null)
				Balance.SetDefault();
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// Attribute 0 is the device id, and attribute 1, when present, is the source index.
			reader.Read();
			// read the devicename attribute
			DeviceName = reader[0];
			if (reader.AttributeCount > 1)
			{
				AudioSourceIndex = int.Parse(reader[1]);
			}

			// Existing parameters are not read in place, unlike in VideoSettings. Only null ones
			// are filled from the XML.
			if (Volume == null)
				Volume = DeviceParameter.Deserialize(reader);
			if (Balance == null)
				Balance = DeviceParameter.Deserialize(reader);
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("AudioSettings");

			writer.WriteStartAttribute("DeviceId");
			writer.WriteString(DeviceName);
			writer.WriteEndAttribute();

			// IsMono is not written, so it is lost on a serialization round trip.
			writer.WriteStartAttribute("AudioSource");
			writer.WriteString(AudioSourceIndex.ToString());
			writer.WriteEndAttribute();

			// Volume and Balance must be non-null, and the read order must stay in step with this
			// order.
			Volume.WriteXml(writer);
			Balance.WriteXml(writer);
			writer.WriteEndElement();
		}

		#endregion
	}
}
