/*
 * Media states Stoped, Playing and Paused, plus Preparing and NotExist, with Stoped as the default
 * value.
 */
using System.Xml.Serialization;

using Braveren.LocalizationTools;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion
{
    public enum MediaState
    {
        Stoped,
        Playing,
        Paused,
        Preparing,
        NotExist
    }
}
