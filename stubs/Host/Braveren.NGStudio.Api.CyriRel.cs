// Stand-in for the host API's capture settings (Braveren.NGStudio.Api.CyriRel): capture mode, scene
// detection method and the node names of the capture engine's profile XML.
using System.Collections.Generic;

namespace Braveren.NGStudio.Api.CyriRel
{
    /// <summary>A capture frame size, written "WIDTHxHEIGHT" (e.g. "640x480").</summary>
    public class Resolution
    {
        public Resolution(System.Windows.Size size)
        {
            Size = size;
        }

        public System.Windows.Size Size { get; private set; }

        /// <summary>The size of a "WIDTHxHEIGHT" text; an empty size (0x0) when the text is not one.</summary>
        public static System.Windows.Size GetSizeBySting(string text)
        {
            string[] parts = (text ?? string.Empty).Split('x');
            double width, height;
            if (parts.Length == 2 && double.TryParse(parts[0].Trim(), out width) && double.TryParse(parts[1].Trim(), out height))
                return new System.Windows.Size(width, height);
            return new System.Windows.Size(0, 0);
        }
    }

    public enum CaptureMode
    {
        Normal,
        SingleClip,
        Video,
        Audio,
        VideoAndAudio
    }

    public enum SceneDetectMethod
    {
        None,
        Manual,
        TimeFull,
        Content,
        Interval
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
