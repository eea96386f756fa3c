/*
 * Declares a native-interop data block and two import contracts. IImportModel exposes the import,
 * device, task and volume managers, the active mode, a UI mode flag, a stop-motion project path,
 * and closing through Close and ImportClose. IImportTool is the public entry point that opens the
 * importer and feeds it a collection name and a stop-motion file.
 */
using System;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
using Braveren.NGStudio.EditorComponents.Import.VolumeManagement;
using System.Xml.Serialization;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive;

namespace Braveren.NGStudio.EditorComponents.Import
{
    /// <summary>
    /// Mirrors the names and order of the Win32 COPYDATASTRUCT fields, with lpData pointing to
    /// cbData bytes. C# structs default to sequential layout, so the field order here is the order
    /// used when marshalling.
    /// </summary>
    public struct CopyDataStruct
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }

    /// <summary>
    /// The Model used for the Media Import MVVM implementation.
    /// </summary>
    public interface IImportModel : IModel
    {
        // Properties
        ImportManager ImportManager { get; }
        DeviceManager DeviceManager { get; }
        TaskManager TaskManager { get; }
        ImportMode ActiveMode { get; set; }
        VolumeManager VolumeManager { get; }
        bool JohanssonUIMode { get; set; }
        String StopMotionProjectFilePath { get;set;}

        // Close
        event EventHandler ImportClose;
        bool Close();
    }

    public interface IImportTool : IPublicInterface
    {
        /// <summary>
        /// The two Open overloads differ only by the johanssonUIMode flag, which IImportModel also
        /// exposes as a settable property.
        /// </summary>
        bool Open(ImportMode importMode, bool johanssonUIMode);
        bool Open(ImportMode importMode);
        void SetCurrentCollectionName(string name);
        void SetStopMotionProjectFile(string filePath);
        bool IsImporterRunning();
        void Clear();

        event Action ImportToolClosed;
    }
}
