/*
 * Declares what the import mode model exposes: the list of settings offered for the current
 * device, an event for changes to that list, the device changer, and two selected items typed as
 * object.
 */
using Braveren.AppFramework;
using System;
using System.Collections.Generic;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode
{
    /// <summary>
    /// Import mode model: the settings offered for the current device.
    /// </summary>
    public interface IImportModeModel : IPublicInterface
    {
        event EventHandler AvailableImportSettingsChanged;
        ICurrentDeviceChanger CurrentDeviceChanger { get; }
        List<ImportSettingType> AvailableImportSettings { get; }
        object ImportModeSelectedItemName { get; set; }
        object ImportAsModeSelectedItemName { get; set; }
    }
}
