using System.Windows;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;

namespace Braveren.NGStudio.EditorComponents.Import.ItemDuplicationManagement
{
  /// <summary>
  /// Public interface exposed to IImportDeviceProvider
  /// </summary>
  public interface IItemDuplicationChanger : IPublicInterface
  {
    /// <summary>
    /// Add an item to this duplicationmanager to be recorded that it has been imported.
    /// This happens after the imported medias have added errors should be added to 
    /// the device's duplication container using this method.
    /// </summary>
    void AddImportedItem(MediaDevice device, string parentIdentifier, string itemIdentifier, string filePath);

    /// <summary>
    /// Hands over duplication container interface
    /// </summary>
    DeviceDuplicationContainer GetDuplicationContainer(MediaDevice device);
  }
}
