using System;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;


namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
  public enum DeviceGroup
  {
    NotExistent,
    DeviceGroup,
    AbstractDeviceGroup,
    VirtualDeviceGroup
  }

  /// <summary>
  /// Flagged Events to capture when capturing h/w sources.
  /// </summary>
  [Flags]
  public enum DurationCaptureType
  {
    /// <summary>
    /// Unknown is -1, which sets every bit, so a HasFlag test on it is true for both Started and
    /// Ended.
    /// </summary>
    Unknown = -1,
    /// <summary>
    /// Manual is 0 and has no bit of its own, so it can only be matched by equality, never by a
    /// flag test.
    /// </summary>
    Manual = 0,
    Started = 1,
    Ended = 2
  }

}
