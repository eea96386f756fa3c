/*
 * Names two panel targets, WindowBottomPanel and RightPanel; WindowBottomPanel, as the first
 * member, is the default value.
 */
using System.Windows;
using System.Windows.Controls;

using Braveren.LocalizationTools;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import;
using System.Windows.Threading;

namespace Braveren.NGStudio.EditorComponents.Import.Device.BaseControls
{
    public enum InjectArea
    {
        WindowBottomPanel,
        RightPanel
    }
}
