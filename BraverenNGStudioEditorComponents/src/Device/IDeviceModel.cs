/*
 * Defines a device model. It is activated for a MediaDevice and later deactivated, builds an
 * import task, and reports import size per file type and the data rate, each paired with a change
 * event. It also exposes whether model actions are enabled, checks the delete-original state,
 * validates device changes, handles low disk space per file type and receives device reports.
 */
using System;
using System.ComponentModel;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;

namespace Braveren.NGStudio.EditorComponents.Import.Device
{
    public interface IDeviceModel
    {
        void Activate(MediaDevice device);
        void Deactivate();

        TaskMode TaskMode { get; }
        ImportTask GetImportTask();

        bool ModelActionEnabled { get; }
        event EventHandler ModelActionStateChanged;

        long GetImportSize(AssetImportFileType itemType);
        event EventHandler ImportSizeChanged;

        long GetDataRate();
        event EventHandler DataRateChanged;

        void LowDiskSpace(AssetImportFileType itemType);

        bool CheckDeleteOriginalItemState();
        /// <summary>
        /// CancelEventHandler gives handlers CancelEventArgs, so any handler can set Cancel to
        /// true.
        /// </summary>
        event CancelEventHandler DeleteOriginalItemCheck;

        bool IsDeviceChangingValid();
        bool IsLinkMode { get; }

        void Report(DeviceReportInformation deviceInfo);

        DeviceManager DeviceManage { get; set; }
    }
}
