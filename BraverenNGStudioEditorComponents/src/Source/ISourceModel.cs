/*
 * Gives read-only access to a device viewer and to the object that changes the current device,
 * both as interfaces, so callers stay independent of their implementations.
 */
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import;

namespace Braveren.NGStudio.EditorComponents.Import.Source
{
    public interface ISourceModel
    {
        IDeviceViewer DeviceViewer { get; }
        ICurrentDeviceChanger CurrentDeviceChanger { get; }
    }
}
