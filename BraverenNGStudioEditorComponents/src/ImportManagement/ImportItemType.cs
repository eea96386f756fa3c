using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;

namespace Braveren.NGStudio.EditorComponents.Import.ImportManagement
{
  public enum ImportItemType
  {
    /// <summary>
    /// Only Wia is numbered; the others follow by position, so inserting a member shifts every
    /// later value.
    /// </summary>
    Wia = 0,
    File,
    DVD,
    StopMotion,
	ScanForMedia
  }

  /// <summary>
  /// The user can choose how to correct media dates when importing a bunch of files
  /// </summary>
  public enum DateCorrectionType
  {
    /// <summary>
    /// CorrectTimeZone is 0 and so is the default when nothing is chosen.
    /// </summary>
    CorrectTimeZone = 0,
    SpecificDateTime,
    None
  }
}
