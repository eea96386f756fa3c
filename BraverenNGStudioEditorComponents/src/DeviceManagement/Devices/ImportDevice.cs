using Braveren.NGStudio.Api.Import.DeviceManagement;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
    /// <summary>
    /// Base for devices whose items are imported as files (cards, disks, discs, scanners).
    /// </summary>
    public abstract class ImportDevice : MediaDevice
    {
        public ImportDevice(string name, string identifier)
            : base(name, identifier)
        {
        }

        /// <summary>
        /// What can be done with the device's items.
        /// </summary>
        public virtual ItemActions[] ItemActions
        {
            get { return new ItemActions[] { Api.Import.DeviceManagement.ItemActions.Copy }; }
        }
    }
}
