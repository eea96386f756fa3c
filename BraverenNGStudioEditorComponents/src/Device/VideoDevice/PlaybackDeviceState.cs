/*
 * Playback transport states ordered from FastRewind through ReversePlay, Pause and Play to
 * FastForward, with the values 0 to 4 in that order and Pause in the middle at 2.
 */
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings;
using Braveren.NGStudio.EditorComponents.Import;
using System.Windows.Controls;
using Braveren.NGStudio.EditorComponents.Import.Device.BaseControls;
using Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice;

namespace Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice
{
    public enum PlaybackDeviceState
    {
        FastRewind,
        ReversePlay,
        Pause,
        Play,
        FastForward
    }
}
