/*
 * Lists the kinds of global import setting: import mode, duplicate handling, scene detection,
 * stopping at tape end, presets, import-as and deleting originals. ImportModeItem is zero and
 * DeleteOriginal is six.
 */
using System;
using System.Resources;

using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.EditorComponents.Import;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode
{
    // Defines the Type of a GlobalSettingsItem.
    public enum ImportSettingType
    {
        ImportModeItem,
        IgnoreDuplicatesItem,
        ScenedetectionItem,
        StopAtTapeEnd,
        Presets,
        ImportAs,
        DeleteOriginal
    };
}
