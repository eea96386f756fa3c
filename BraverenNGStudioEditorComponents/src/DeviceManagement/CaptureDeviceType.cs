/*
 * Kinds of capture device, with Unknown for any other source.
 */
namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement
{
    public enum CaptureDeviceType
    {
        DVHDV,
        Camera,
        Unknown
    }
}
