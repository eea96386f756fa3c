/*
 * Carries a MediaDevice that was connected or disconnected, together with its DeviceState; both
 * are set once in the constructor and are read-only outside it.
 */
using System;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
    /// <summary>
    /// A device that was connected or disconnected.
    /// </summary>
    public class DeviceChangeEventArgs : EventArgs
    {
        public DeviceChangeEventArgs(MediaDevice device, DeviceState state)
        {
            Device = device;
            State = state;
        }

        public MediaDevice Device { get; private set; }

        public DeviceState State { get; private set; }
    }
}
