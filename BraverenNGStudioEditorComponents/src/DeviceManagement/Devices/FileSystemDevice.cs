using System;
using System.IO;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
    /// <summary>
    /// The local file system as one device. Its items are the paths of the files in Folder; it
    /// reports a change whenever its detector sees volumes come or go.
    /// </summary>
    public class FileSystemDevice : ImportDevice
    {
        private string _folder;

        public event EventHandler Refreshed;

        internal FileSystemDevice(string name, string identifier, FileSystemDeviceDetector deviceDetector)
            : base(name, identifier)
        {
            deviceDetector.DeviceChanged += (sender, e) => RaiseDeviceChanged();
        }

        public override DeviceType Type
        {
            get { return DeviceType.FileSystem; }
        }

        public override DeviceGroup Group
        {
            get { return DeviceGroup.DeviceGroup; }
        }

        public override bool OnlyItemsWorkable
        {
            get { return false; }
        }

        /// <summary>
        /// The folder whose files are listed; setting it lists them again.
        /// </summary>
        public string Folder
        {
            get { return _folder; }
            set
            {
                _folder = value;
                Refresh();
            }
        }

        /// <summary>
        /// Lists the files of Folder again (none when it is unset or unreadable) and raises
        /// Refreshed.
        /// </summary>
        public override void Refresh()
        {
            _items.Clear();
            if (!string.IsNullOrEmpty(_folder) && Directory.Exists(_folder))
            {
                try
                {
                    foreach (string file in Directory.GetFiles(_folder))
                        _items.Add(file);
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (IOException)
                {
                }
            }

            if (Refreshed != null)
            {
                Refreshed(this, EventArgs.Empty);
            }
        }
    }
}
