/*
 * Whether a device is currently connected or disconnected.
 */
namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement
{
    public enum DeviceState
    {
        Connected,
        Disconnected
    };
}
