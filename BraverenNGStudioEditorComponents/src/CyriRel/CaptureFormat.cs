using System;
using System.Linq;

namespace CyriRel
{
    /// <summary>
    /// Type of capture format.
    /// This class exists to allow 'CaptureFormat' to manipulate values as if they were objects while underneath
    /// the covers they are int constants.
    /// </summary>
    public class CaptureFormat
    {
        /// <summary>
        /// Only these eight instances exist because the constructor is private. Comparing by
        /// reference therefore works for values from the casts and Parse. A new format needs
        /// entries in ToString, both casts and Parse.
        /// </summary>
        public static readonly CaptureFormat DV = new CaptureFormat(0);
        public static readonly CaptureFormat MJPEG = new CaptureFormat(1);
        public static readonly CaptureFormat DIVX = new CaptureFormat(2);
        public static readonly CaptureFormat MPEG1 = new CaptureFormat(3);
        public static readonly CaptureFormat MPEG2 = new CaptureFormat(4);
        public static readonly CaptureFormat MPEG_TS = new CaptureFormat(5);
        public static readonly CaptureFormat MPEG_ES = new CaptureFormat(6);
        public static readonly CaptureFormat MPEG4 = new CaptureFormat(7);

        //
        // String representations of the capture formats.
        //
        private const string formatDV = "DV";
        private const string formatMJPEG = "M-JPEG";
        private const string formatDIVX = "DIVX";
        private const string formatMPEG1 = "MPEG1";
        private const string formatMPEG2 = "MPEG2";
        private const string formatMPEG_TS = "MPEG2 TS";
        private const string formatMPEG_ES = "MPEG2 ES";
        private const string formatMPEG4 = "MPEG4";

        private int _value;
        private CaptureFormat(int value)
        {
            _value = value;
        }

        /// <summary>
        /// Unknown values show as "DV", matching the cast and Parse fallbacks.
        /// </summary>
        public override string ToString()
        {
            switch (_value)
            {
                case 1: return formatMJPEG;
                case 2: return formatDIVX;
                case 3: return formatMPEG1;
                case 4: return formatMPEG2;
                case 5: return formatMPEG_TS;
                case 6: return formatMPEG_ES;
                case 7: return formatMPEG4;
                case 0:
                default: return formatDV;
            }
        }

        /// <summary>
        /// Explicit cast from CaptureFormat to int.
        /// </summary>
        public static explicit operator int(CaptureFormat format)
        {
            return (int)format._value;
        }

        /// <summary>
        /// Implicit cast from Int to CaptureFormat
        /// </summary>
        public static implicit operator CaptureFormat(int value)
        {
            switch (value)
            {
                case 1: return MJPEG;
                case 2: return DIVX;
                case 3: return MPEG1;
                case 4: return MPEG2;
                case 5: return MPEG_TS;
                case 6: return MPEG_ES;
                case 7: return MPEG4;
                default: return DV;
            }
        }

        /// <summary>
        /// Parse a CaptureFormat from a string. DV is the default.
        /// </summary>
        public static CaptureFormat Parse(String input)
        {
            switch (input)
            {
                case formatMJPEG: return MJPEG;
                case formatDIVX: return DIVX;
                case formatMPEG1: return MPEG1;
                case formatMPEG2: return MPEG2;
                case formatMPEG_TS: return MPEG_TS;
                case formatMPEG_ES: return MPEG_ES;
                case formatMPEG4: return MPEG4;
                default: return DV;
            }
        }
    }
}
