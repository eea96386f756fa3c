using Braveren.LocalizationTools;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
    /// <summary>
    /// Texts of the device screens that the XAML takes as static values, from the localized
    /// strings.
    /// </summary>
    public static class DeviceStrings
    {
        public static string RESET_SETTINGS
        {
            get { return LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.DeviceStrings.RESET_SETTINGS"); }
        }
    }
}
