using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Device
{
    /// <summary>
    /// Base of the device views: ImportView shows the one whose ViewName belongs to the current
    /// device, and the view forwards its model's device events to its control.
    /// </summary>
    public abstract class DeviceView : View
    {
    }
}
