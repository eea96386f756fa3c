/*
 * Abstract base for virtual devices. It adds nothing beyond passing the name and identifier to
 * MediaDevice.
 */
using System.Windows;
using System.Windows.Threading;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
    /// <summary>
    /// Представляет виртуальное устройство
    /// </summary>
    public abstract class VirtualDevice : MediaDevice
    {
        public VirtualDevice(string name, string identifier)
            : base(name, identifier)
        {
        }
    }
}
