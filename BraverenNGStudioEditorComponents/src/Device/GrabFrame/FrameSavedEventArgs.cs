using System;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame
{
    /// <summary>
    /// Raised by MediaFilesUtil once the file of the frame at FrameIndex is written or removed.
    /// </summary>
    public class FrameSavedEventArgs : EventArgs
    {
        public FrameSavedEventArgs(FrameUpdateType updateType, int frameIndex)
        {
            UpdateType = updateType;
            FrameIndex = frameIndex;
        }

        public FrameUpdateType UpdateType { get; private set; }

        public int FrameIndex { get; private set; }
    }
}
