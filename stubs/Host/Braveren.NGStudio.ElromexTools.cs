// Stand-in for the host's tools (Braveren.NGStudio.ElromexTools): the video standard and its XML form.
using System;
using System.Xml;

namespace Braveren.NGStudio.ElromexTools
{
	public enum VideoStandard
	{
		Default = -1,
		NTSC = 0,
		PAL = 1,
		SECAM = 2
	}

	public static class VideoStandardXml
	{
		public static VideoStandard ReadXml(this VideoStandard standard, XmlReader reader)
		{
			if (!reader.IsStartElement("VideoStandard"))
			{
				reader.ReadToFollowing("VideoStandard");
			}
			reader.ReadStartElement("VideoStandard");
			string input = reader.ReadString();
			reader.ReadEndElement();
			return (VideoStandard)Enum.Parse(typeof(VideoStandard), input);
		}

		public static void WriteXml(this VideoStandard standard, XmlWriter writer)
		{
			writer.WriteElementString("VideoStandard", standard.ToString());
		}
	}
}
