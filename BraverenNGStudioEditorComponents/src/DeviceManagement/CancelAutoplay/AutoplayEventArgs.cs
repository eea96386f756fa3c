using System;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.CancelAutoplay
{
    /// <summary>
    /// Tells of an AutoPlay dialog about to show; a handler sets Cancel to suppress it.
    /// </summary>
    public class AutoplayEventArgs : EventArgs
    {
        public AutoplayEventArgs(string path, AutoplayContent content, string label, string serialNumber)
        {
            Path = path;
            Content = content;
            Label = label;
            SerialNumber = serialNumber;
        }

        public string Path { get; private set; }

        public AutoplayContent Content { get; private set; }

        public string Label { get; private set; }

        public string SerialNumber { get; private set; }

        public bool Cancel { get; set; }
    }
}
