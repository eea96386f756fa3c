using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Braveren.NGStudio.EditorComponents.Import.CaptureManagement;
using CyriRel;
using Braveren.NGStudio.ElromexTools;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement
{
	/// <summary>
	/// Stores video settings for a specific Dv25 UsbDevice.
	/// It implements a custom serialization, because the standard XML serialization
	/// can not handle serializing the DeviceParameter classes
	/// </summary>
	public class VideoSettings : IXmlSerializable
	{
		/// <summary>
		/// Unique Identifier of the UsbDevice that is stored in this instance
		/// </summary>
		public string DeviceName { get; set; }

		/// <summary>
		/// VideoParameters from BlueScreenDevice
		/// </summary>
		public DeviceParameter Brightness { get; set; }
		public DeviceParameter Contrast { get; set; }
		public DeviceParameter Sharpness { get; set; }
		public DeviceParameter Hue { get; set; }
		public DeviceParameter ColorSaturation { get; set; }

		/// <summary>
		/// Crop of the capture, one parameter per edge; not stored with the settings.
		/// </summary>
		public CropParameter CropTop { get; set; }
		public CropParameter CropBottom { get; set; }
		public CropParameter CropLeft { get; set; }
		public CropParameter CropRight { get; set; }

		public VideoStandard VideoStandard { get; set; }

		/// <summary>
		/// Read only when no profile is set yet and one was written. It is written only when present.
		/// </summary>
		private CaptureProfile customProfile;
		public int VideoSourceIndex { get; set; }
		public AspectRatio AspectRatio { get; set; }

		public void SetDefault()
		{
			if (Brightness != null)
				Brightness.SetDefault();

			if (Contrast != null)
				Contrast.SetDefault();

			if (Sharpness != null)
				Sharpness.SetDefault();

			if (Hue != null)
				Hue.SetDefault();

			if (ColorSaturation != null)
				ColorSaturation.SetDefault();

			// The aspect ratio and video standard keep their values when defaults are restored.
			VideoSourceIndex = 0;
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// Moves onto the VideoSettings element. Attribute 0 is the device id, and attribute 1,
			// if present, is the source index.
			reader.Read();
			// read the devicename attribute
			DeviceName = reader[0];
			if (reader.AttributeCount > 1)
			{
				VideoSourceIndex = int.Parse(reader[1]);
			}

			// Child elements must appear in the order WriteXml emits them, with AspectRatio
			// optional and Normal used when it is missing.
			VideoStandard = VideoStandard.ReadXml(reader);

			if (reader.Name == "AspectRatio")
			{
				AspectRatio = AspectRatio.ReadXml(reader);
			}
			else
			{
				this.AspectRatio = CyriRel.AspectRatio.Normal;
			}

			if (Brightness == null)
				Brightness = DeviceParameter.Deserialize(reader);
			else
				Brightness.ReadXml(reader);

			if (Contrast == null)
				Contrast = DeviceParameter.Deserialize(reader);
			else
				Contrast.ReadXml(reader);

			// Hue is read before ColorSaturation and Sharpness, which matches the write order, not
			// the declaration order.
			if (Hue == null)
				Hue = DeviceParameter.Deserialize(reader);
			else
				Hue.ReadXml(reader);

			if (ColorSaturation == null)
				ColorSaturation = DeviceParameter.Deserialize(reader);
			else
				ColorSaturation.ReadXml(reader);

			if (Sharpness == null)
				Sharpness = DeviceParameter.Deserialize(reader);
			else
				Sharpness.ReadXml(reader);

			if (customProfile == null && reader.IsStartElement("CustomProfile"))
			{
				customProfile = new CaptureProfile();
				customProfile.ReadXml(reader);
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("VideoSettings");

			writer.WriteStartAttribute("DeviceId");
			writer.WriteString(DeviceName);
			writer.WriteEndAttribute();

			writer.WriteStartAttribute("VideoSource");
			writer.WriteString(VideoSourceIndex.ToString());
			writer.WriteEndAttribute();

			VideoStandard.WriteXml(writer);

			AspectRatio.WriteXml(writer);

			// All five parameters must be non-null when writing, and the read order must stay in
			// step with this sequence.
			Brightness.WriteXml(writer);
			Contrast.WriteXml(writer);
			Hue.WriteXml(writer);
			ColorSaturation.WriteXml(writer);
			Sharpness.WriteXml(writer);

			if (customProfile != null)
				customProfile.WriteXml(writer);

			writer.WriteEndElement();
		}

		public void SetCustomProfiles(CaptureProfile profile)
		{
			this.customProfile = profile;
		}

		public void ApplyCustomProfiles(CaptureProfile profile)
		{
			if (this.customProfile != profile)
			{
				profile.ApplyFromProfile(this.customProfile);
				this.customProfile = profile;
			}
		}

		#endregion
	}
}
