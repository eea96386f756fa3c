/*
 * Contract exposing the known media devices, a DeviceChanged event typed by DeviceManager's
 * delegate, and a Refresh method.
 */
using System.Collections.Generic;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement
{
    public interface IDeviceViewer : Braveren.AppFramework.IPublicInterface
    {
        IEnumerable<MediaDevice> Devices 
        { 
            get; 
        }

        event Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceManager.ImportDeviceChangedEventHandler DeviceChanged;

        void Refresh();
    }
}
