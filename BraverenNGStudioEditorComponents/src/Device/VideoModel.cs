namespace Braveren.NGStudio.EditorComponents.Import.Device
{
    /// <summary>
    /// Base for the device models that show video frames on a timeline (live capture, snapshot,
    /// stop motion). Each frame index is shown as the time code the model gives for it.
    /// </summary>
    public abstract class VideoModel : DeviceModel
    {
        /// <summary>
        /// Text shown for the frame at frameIndex; isEmptyFrame marks the placeholder cells after
        /// the last grabbed frame. Without a frame rate the index itself is shown.
        /// </summary>
        public virtual string GetFrameTimeCode(int frameIndex, bool isEmptyFrame = false)
        {
            return frameIndex.ToString();
        }
    }
}
