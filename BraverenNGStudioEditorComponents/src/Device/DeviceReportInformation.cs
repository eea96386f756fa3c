namespace Braveren.NGStudio.EditorComponents.Import.Device
{
    /// <summary>
    /// What ImportModel tells the current device model to report to the usage statistics: the
    /// device or item name and the chosen import modes.
    /// </summary>
    public class DeviceReportInformation
    {
        public string _Name = string.Empty;
        public string _ImportMode = string.Empty;
        public string _ImportAsMode = string.Empty;
    }
}
