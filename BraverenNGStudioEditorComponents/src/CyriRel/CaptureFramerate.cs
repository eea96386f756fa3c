/*
 * Returns the default capture frame rate for a video standard: NTSC uses one rate code and every
 * other standard uses the other.
 */
using Braveren.NGStudio.ElromexTools;

namespace CyriRel
{
    public class CaptureFramerate
    {
        public static double GetDefaultFramerate(VideoStandard standard)
        {
            if (standard == VideoStandard.NTSC)
            {
                return Util.ConvertFrameRateToDouble(3);
            }
            else
            {
                return Util.ConvertFrameRateToDouble(2);
            }
        }
    }
}
