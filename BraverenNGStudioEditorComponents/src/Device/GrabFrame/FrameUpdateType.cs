/*
 * Names four kinds of frame update: appending, insertion, removal from the end and removal from
 * the middle. Appending is the first member, so it is the default value zero.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


using Braveren.LocalizationTools;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings;
using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.EditorComponents.Import;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;

using Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools;


namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame
{
    public enum FrameUpdateType
    {
        Appending,
        Insertion,
        RemoveFromEnd,
        RemoveFromMiddle
    }
}
