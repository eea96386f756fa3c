/*
 * Three capture states, Start, Running and Stop, with the values 0 to 2 in that order.
 */
namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame
{
    public enum AutoCaptureState
    {
        Start,
        Running,
        Stop
    }
}
