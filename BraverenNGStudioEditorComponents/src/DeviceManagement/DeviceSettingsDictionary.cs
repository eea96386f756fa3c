using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement
{
    /// <summary>
    /// Stores a collection of VideoSettings or AudioSettings objects,
    /// indexed by the UsbDeviceName
    /// </summary>
    public class DeviceSettingsDictionary<T> : Dictionary<string, T>
    {
        /// <summary>
        /// Serialize a single VideoSettings or AudioSettings object
        /// The resulting stream is closed by the caller of this method
        /// </summary>
        private static MemoryStream Serialize(T value)
        {
            MemoryStream stream = new MemoryStream();
            // The stream is left positioned at its end, so a reader must rewind it first, as
            // Deserialize does.
            _serializer.Serialize(stream, value);
            return stream;
        }

        private static string StreamToString(MemoryStream stream)
        {
            // ToArray copies the whole buffer regardless of Position, so no rewind is needed here.
            return new string(Encoding.UTF8.GetChars(stream.ToArray()));
        }

        private static MemoryStream StringToStream(string value)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// Deserialize a single VideoSettings or AudioSettings object
        /// The stream is closed by the caller of this method
        /// </summary>
        private static T Deserialize(MemoryStream stream)
        {
            // Rewinds in case the stream was written to before being read.
            stream.Position = 0;
            return (T)_serializer.Deserialize(stream);
        }

        /// <summary>
        /// Serialize all items in this dictionary.
        /// </summary>
        public List<string> Serialize()
        {
            List<string> retVal = new List<string>();

            // Each entry becomes its own XML document string, and keys are not stored separately
            // because Deserialize rebuilds them from DeviceName.
            foreach(string key in Keys)
            {
                MemoryStream s = new MemoryStream();
                _serializer.Serialize(s, this[key]);
                retVal.Add(StreamToString(s));
            }

            return retVal;
        }

        public void Deserialize(List<string> list)
        {
            // This replaces the contents rather than merging. Add throws if two strings carry the
            // same DeviceName.
            Clear();
            foreach (string s in list)
            {
                MemoryStream stream = StringToStream(s);
                T value = Deserialize(stream);

                // The key comes from the object itself, so T must be VideoSettings or
                // AudioSettings. Any other T fails in the else branch.
                if (value is VideoSettings)
                    Add((value as VideoSettings).DeviceName, value);
                else
                    Add((value as AudioSettings).DeviceName, value);

            }
        }
        /// <summary>
        /// Used for serializing VideoSettings or AudioSettings objects
        /// </summary>
        private static XmlSerializer _serializer = new XmlSerializer(typeof(T));
    }
}
