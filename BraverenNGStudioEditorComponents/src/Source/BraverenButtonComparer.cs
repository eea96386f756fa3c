/*
 * Orders device buttons by the device type held in each button's Tag, so a sorted collection
 * groups its buttons by type; a button whose Tag is not a MediaDevice, such as the shared
 * capture-video button tagged with a string, sorts as SDigital.
 */
namespace Braveren.NGStudio.EditorComponents.Import.Source
{
  using Braveren.NGStudio.EditorComponents.Import.Controls;
  using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
  using System.Collections.Generic;

  public class BraverenButtonComparer : IComparer<BraverenButton>
  {
    public Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType GetDeviceType(BraverenButton button)
    {
      if (button.Tag is MediaDevice)
      {
        return ((button.Tag as MediaDevice).Type);
      }
      // The capture-video button carries a string Tag, and this fallback places it among SDigital
      // devices.
      return Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.SDigital;
    }

    public int Compare(BraverenButton button1, BraverenButton button2)
    {
      Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType left = GetDeviceType(button1);
      Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType right = GetDeviceType(button2);
      return left.CompareTo(right);
    }
  }
}
