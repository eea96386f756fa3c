/*
 * Chooses which sound to play: None, a shutter sound, or one of three numbered formats. None comes
 * first, so a default value means no sound type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Timers;


using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings;
namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame
{
    public enum PlayAudioType
    {
        None,
        Shutter,
        Format_1,
        Format_2,
        Format_3
    }
}
