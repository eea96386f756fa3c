using System;
using System.Windows;
using System.Xml.Serialization;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;

namespace Braveren.NGStudio.EditorComponents.Import.VolumeManagement
{
  /// <summary>
  /// IVolumeControl is the interface that defines a device that can be shown as a volume
  /// control in VolumeControl. VolumeManager holds all the registered volume controls 
  /// that implement this interface.
  /// </summary>
	public interface IVolumeControl
	{
    /// <summary>
    /// Implementations should raise VolumeChanged when Volume or IsMuted is set, so the control
    /// shown stays in step.
    /// </summary>
    event EventHandler<VolumeChangedEventArgs> VolumeChanged;
    bool IsMuted { get; set; }
    double Volume { get; set; }
  }

  /// <summary>
  /// IVolumeSettingsManager is an interface for a class that does some arrangements for a volume control application
  /// such as serializing/initializing account for volume control in an external database
  /// </summary>
  public interface IVolumeSettingsManager
  {
    /// <summary>
    /// Both calls receive the same VolumeManager, so settings loaded at startup can be written back
    /// at shutdown.
    /// </summary>
    void OnStartup(VolumeManager volumeManager);
    void OnShutdown(VolumeManager volumeManager);
  }

}
