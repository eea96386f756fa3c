using System;
using System.Collections.Generic;
#if !WIN32_METAWARE
using System.Linq;
#endif // WIN32_METAWARE
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

using Braveren.NGStudio.Api.CyriRel;

namespace Braveren.NGStudio.EditorComponents.Import.CaptureManagement
{
    public class CaptureProfile
    {
        private const uint baseId = 0xFFFF0000;
        private const uint CaptureFormatId = CaptureProfile.baseId + 1;
        private const uint AudioFormatId = CaptureProfile.baseId + 2;
        private const uint VideoQualityId = CaptureProfile.baseId + 3;
        private const uint VideoBitrateId = CaptureProfile.baseId + 4;
        private const uint CaptureModeId = CaptureProfile.baseId + 5;
        internal Dictionary<uint, int> _customizedData = new Dictionary<uint,int>();
        private CyriRel.Profile _profile;
        private XmlDocument _xmlProfile;

        public CyriRel.Profile BaseProfile
        {
            get
            {
                return this._profile;
            }
            set
            {
                this._profile = value;
                this.LoadXmlDocument();
            }
        }

        public bool IsCustom
        {
            get
            {
                return _customizedData.Count > 0;
            }
        }

        public CyriRel.CaptureFormat CaptureFormat
        {
            get
            {
                if (_customizedData.ContainsKey(CaptureFormatId))
                {
                    return (CyriRel.CaptureFormat)_customizedData[CaptureFormatId];
                }
                else
                    if (BaseProfile != null)
                    return (CyriRel.CaptureFormat)BaseProfile.CaptureFormat;

                return CyriRel.CaptureFormat.DV;
            }
            set
            {
                this.SetCustomData(CaptureProfile.CaptureFormatId, (int)value);
                if (BaseProfile != null)
                    BaseProfile.CaptureFormat = (int)value;
            }
        }

        public String Name
        {
            get
            {
                return BaseProfile.Name;
            }
        }

        public List<CyriRel.AudioEncodingFormat> AudioEncodingFormats { get; set; }

        public CyriRel.AudioEncodingFormat AudioEncodingFormat
        {
            get
            {
                if (_customizedData.ContainsKey(CaptureProfile.AudioFormatId))
                {
                    return (CyriRel.AudioEncodingFormat)_customizedData[CaptureProfile.AudioFormatId];
                }
                else
                {
                    if (_xmlProfile != null)
                    {
                        String audioFormat = this.ReadFromXml(XmlNodeNames.pathAudioEncoding);
                        if (audioFormat != null)
                            return (CyriRel.AudioEncodingFormat)XmlNodeNames.audioEncodingXmlValueStrings.IndexOf(audioFormat);
                    } 
                }
                return CyriRel.AudioEncodingFormat.PCM;
            }
            set
            {
                if (AudioEncodingFormat != value || _customizedData.ContainsKey(CaptureProfile.AudioFormatId))
                    _customizedData[CaptureProfile.AudioFormatId] = (int)value;
            }
        }

        public int VideoEncodingQuality
        {
            get
            {
                if (_customizedData.ContainsKey(CaptureProfile.VideoQualityId))
                {
                    return (int)_customizedData[CaptureProfile.VideoQualityId];
                }
                else
                {
                    if (_xmlProfile != null)
                    {
                        String videoQuality = this.ReadFromXml(XmlNodeNames.pathEncodingQuality);
                        if (videoQuality != null)
                            return Int32.Parse(videoQuality);
                    }
                }
                return 19; // default value
            }
            set
            {
                if (VideoEncodingQuality != value || _customizedData.ContainsKey(CaptureProfile.VideoQualityId))
                    _customizedData[CaptureProfile.VideoQualityId] = value;
            }
        }

        public int VideoBitrate
        {
            get
            {
                if (_customizedData.ContainsKey(CaptureProfile.VideoBitrateId))
                {
                    return (int)_customizedData[CaptureProfile.VideoBitrateId];
                }
                else
                {
                    if (_xmlProfile != null)
                    {
                        String videoBitrate = this.ReadFromXml(XmlNodeNames.pathVideoBitrate);
                        if (videoBitrate != null)
                            return Int32.Parse(videoBitrate);
                    }
                }
                return 5000000; // default value
            }
            set
            {
                if (VideoBitrate != value || _customizedData.ContainsKey(CaptureProfile.VideoBitrateId))
                    _customizedData[CaptureProfile.VideoBitrateId] = value;
            }
        }

        public int AudioBitrate
        {
            get
            {
                if (_xmlProfile != null)
                {
                    String audioBitrate = this.ReadFromXml(XmlNodeNames.pathAudioBitrate);
                    if (audioBitrate != null)
                        return Int32.Parse(audioBitrate);
                }
                return 0; // default value
            }
        }

        public CaptureMode CaptureMode
        {
            get
            {
                if (_customizedData.ContainsKey(CaptureModeId))
                {
                    return (CaptureMode)_customizedData[CaptureModeId];
                }
                return CaptureMode.Normal; // default value
            }
            set
            {
                _customizedData[CaptureModeId] = (int)value;
            }
        }

        public override string ToString()
        {
            return this.CaptureFormat.ToString() + (this.IsCustom ? " custom" : string.Empty);
        }

        private void SetCustomData(uint key, int value)
        {
            _customizedData[key] = value;
        }

        internal void ApplyProfile(CyriRel.CaptureControl control)
        {
            List<uint> keys = new List<uint>(_customizedData.Keys);
            keys.Sort();
            foreach (uint key in keys)
            {
                switch (key)
                {
                    case CaptureProfile.CaptureFormatId:
                        control.CaptureFormat = _customizedData[key];
                        break;
                    case CaptureProfile.AudioFormatId:
                        control.AudioEncodingFormat = _customizedData[key];
                        break;
                    case CaptureProfile.VideoQualityId:
                        control.VideoEncodingQuality = _customizedData[key];
                        break;
                    case CaptureProfile.VideoBitrateId:
                        control.VideoBitrate = _customizedData[key];
                        break;
                    case CaptureProfile.CaptureModeId:
                        control.CaptureMode = _customizedData[key];
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        public void ApplyFromProfile(CaptureProfile inputProfile)
        {
            if (inputProfile.BaseProfile != null)
            {
                this.BaseProfile = inputProfile.BaseProfile.Clone();
            }
            this.CaptureFormat = inputProfile.CaptureFormat;
            this.ApplyFromDictionary(inputProfile._customizedData);

            this.AudioEncodingFormats = new List<CyriRel.AudioEncodingFormat>(inputProfile.AudioEncodingFormats);
            if (this.AudioEncodingFormats.Count > 0 && !this.AudioEncodingFormats.Contains(this.AudioEncodingFormat))
            {
                this.AudioEncodingFormat = this.AudioEncodingFormats[0];
            }
        }

        private void ApplyFromDictionary(Dictionary<uint, int> data)
        {
            List<uint> keys = new List<uint>(data.Keys);
            keys.Sort();
            foreach (uint key in keys)
            {
                switch (key)
                {
                    case CaptureProfile.CaptureFormatId:
                        this.CaptureFormat = (CyriRel.CaptureFormat)data[key];
                        break;
                    default:
                        _customizedData[key] = data[key];
                        break;
                }
            }
        }

        public void ReadXml(XmlReader reader)
        {
            int count = Int32.Parse(reader[0]);
            int audioCount = Int32.Parse(reader[1]);
            _customizedData.Clear();
            reader.Read();
            for (int i = 0; i < count; i++)
            {
                uint key = UInt32.Parse(reader[0]);
                _customizedData[key] = Int32.Parse(reader.ReadString());
                reader.Read();
            }
            AudioEncodingFormats = new List<CyriRel.AudioEncodingFormat>();
            for (int i = 0; i < audioCount; i++)
            {
                int format = Int32.Parse(reader.ReadString());
                AudioEncodingFormats.Add((CyriRel.AudioEncodingFormat)format);
                reader.Read();
            }
            reader.Read();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("CustomProfile");
            writer.WriteStartAttribute("count");
            writer.WriteString(_customizedData.Count.ToString());
            writer.WriteEndAttribute();

            if (AudioEncodingFormats == null)
                AudioEncodingFormats = new List<CyriRel.AudioEncodingFormat>();

            writer.WriteStartAttribute("audio");
            writer.WriteString(AudioEncodingFormats.Count.ToString());
            writer.WriteEndAttribute();

            foreach (KeyValuePair<uint, int> kvp in _customizedData)
            {
                writer.WriteStartElement("Property");
                writer.WriteStartAttribute("key");
                writer.WriteString(kvp.Key.ToString());
                writer.WriteEndAttribute();
                writer.WriteString(kvp.Value.ToString());
                writer.WriteEndElement();
            }
            foreach (CyriRel.AudioEncodingFormat format in AudioEncodingFormats)
            {
                writer.WriteStartElement("AudioEncodingFormat");
                writer.WriteString(((int)format).ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public void SetAudioEncodingFormats(int[] formats)
        {
            var result = new List<CyriRel.AudioEncodingFormat>();
            foreach (int format in formats)
            {
                result.Add((CyriRel.AudioEncodingFormat)format);
            }
            this.AudioEncodingFormats = result;
        }


        private void LoadXmlDocument()
        {
            if ((BaseProfile == null) || (BaseProfile.Data == null) || (BaseProfile.Data == string.Empty))
                return;

            if (_xmlProfile == null)
                _xmlProfile = new XmlDocument();

            try
            {
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(BaseProfile.Data);

                _xmlProfile.Load(new MemoryStream(buffer));
            }
            catch (XmlException)
            {
            }
        }

        private string ReadFromXml(string path)
        {
            if (_xmlProfile != null)
            {
                XmlNode node = _xmlProfile.SelectSingleNode(path);
                if (node != null)
                    return node.InnerText;
            }
            return null;
        }
    }
}
