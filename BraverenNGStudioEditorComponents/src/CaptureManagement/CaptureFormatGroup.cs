namespace Braveren.NGStudio.EditorComponents.Import.CaptureManagement
{
    /// <summary>
    /// The capture presets in the order the presets list shows them; a value is the profile group
    /// index of PinnacleDevice.ProfileSet.GetProfile: Standard is the device's own format (DV,
    /// DIVX, M-JPEG, MPEG4), Mpeg the MPEG formats, and Custom the user's own profile.
    /// </summary>
    public enum CaptureFormatGroup
    {
        Standard,
        Mpeg,
        Custom
    }
}
