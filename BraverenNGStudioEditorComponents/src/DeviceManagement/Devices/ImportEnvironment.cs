namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
    /// <summary>
    /// How the importer was opened, for the parts that behave differently in the host's Johansson UI mode (set by the
    /// import model when the editor opens).
    /// </summary>
    public static class ImportEnvironment
    {
        public static bool JohanssonUIMode { get; set; }
    }
}
