/*
 * Represents the two aspect ratios as two shared instances. It converts them to and from an
 * integer code, a "4:3" or "16:9" string, and an XML element whose text Parse reads back.
 */
using System.Xml; 
using System.Text.RegularExpressions; 
namespace CyriRel 
{ 
	/// <summary> 
	/// Aspect ratio (4:3 or 16:9). 
	/// </summary> 
	public class AspectRatio 
	{ 
		public static readonly AspectRatio Normal = new AspectRatio(0); 
		public static readonly AspectRatio Wide = new AspectRatio(1); 

		private int _value; 

		private AspectRatio(int value) 
		{ 
			_value = value; 
		} 

		// ToString 
		public override string ToString() 
		{ 
			return (_value != 0) ? "16:9" : "4:3"; 
		} 

		public static explicit operator int(AspectRatio ratio) 
		{ 
			return ratio._value; 
		} 

		public static implicit operator AspectRatio(int value) 
		{ 
			// Any code other than 1 gives Normal, so 5 converts to 4:3.
			return (value == 1) ? Wide : Normal; 
		} 

		public static AspectRatio Parse(string input) 
		{ 
			// \S allows any single non-space separator, so "16x9" also parses as Wide; text that
			// matches neither pattern falls back to Normal.
			if (Regex.IsMatch(input, @"^4\S3$")) 
				return Normal; 

			if (Regex.IsMatch(input, @"^16\S9$")) 
				return Wide; 

			return Normal; 
		} 

		public static AspectRatio ReadXml(XmlReader reader) 
		{ 
			// read value 
			reader.ReadStartElement(); 
			string input = reader.ReadString(); 

			// finish off 
			reader.ReadEndElement(); 
			return Parse(input); 
		} 

		public void WriteXml(XmlWriter writer) 
		{ 
			writer.WriteStartElement("AspectRatio"); 
			writer.WriteString(this.ToString()); 
			writer.WriteEndElement(); 
		} 
	} 

}
