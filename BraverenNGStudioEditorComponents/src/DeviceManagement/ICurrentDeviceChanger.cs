/*
 * Contract for the holder of the current media device. It pairs the settable CurrentDevice with
 * begin-change and end-change events that observers can subscribe to.
 */
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using System;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement
{
    /// <summary>
    /// Contract, used to inform observers of a currentdevice change.
    /// </summary>
    public interface ICurrentDeviceChanger : IPublicInterface
    {
        #region public properties

        MediaDevice CurrentDevice
        {
            get;
            set;
        }
        #endregion
        #region public events

        event EventHandler CurrentDeviceBeginChange;
        event EventHandler CurrentDeviceEndChange;
        #endregion
    }
}
