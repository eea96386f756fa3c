using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Source.DeviceSource
{
    /// <summary>
    /// Items (inputs) of the current device.
    /// </summary>
    public interface IDeviceItemsSourceModel : IPublicInterface
    {
    }
}
