// Stand-in for the host API's capture settings (Braveren.NGStudio.Api.CyriRel): capture mode, scene
// detection method and the node names of the capture engine's profile XML.
using System.Collections.Generic;

namespace Braveren.NGStudio.Api.CyriRel
{
    public enum CaptureMode
    {
        Normal,
        SingleClip
    }

    public enum SceneDetectMethod
    {
        None,
        Manual
    }

    public static class XmlNodeNames
    {
        public static readonly string pathAudioEncoding = "/Profile/Audio/Encoding";
        public static readonly string pathAudioBitrate = "/Profile/Audio/Bitrate";
        public static readonly string pathEncodingQuality = "/Profile/Video/Quality";
        public static readonly string pathVideoBitrate = "/Profile/Video/Bitrate";

        /// <summary>Audio encoding names in the order of CyriRel.AudioEncodingFormat.</summary>
        public static readonly List<string> audioEncodingXmlValueStrings = new List<string>
        {
            "PCM", "LPCM", "MP1", "MP2", "MP3", "AC3", "WMA", "MP4", "AMR", "Real"
        };
    }
}
