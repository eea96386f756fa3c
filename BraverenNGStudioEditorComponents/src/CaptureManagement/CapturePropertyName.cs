namespace Braveren.NGStudio.EditorComponents.Import.CaptureManagement
{
    using System;
    using Braveren.PinnacleServices;

    public static class CapturePropertyName
    {
        public static bool IsCaptureProperty(string propertyName)
        {
            // Only names with the "capture_" prefix count; video_settings_dictionary and
            // stop_on_signal_ends do not. A null name throws.
            return (propertyName.StartsWith("capture_"));
        }

        /// <summary>
        /// Property name for inspector description of video settings used in a capture
        /// </summary>
        public static readonly string VideoSettingsDictionary = "video_settings_dictionary";

        /// <summary>
        /// Property name for video format used in a capture
        /// </summary>
        public static readonly string CaptureFormat = "capture_format";
        /// <summary>
        /// Property name for capture format used in a capture
        /// </summary>
        public static readonly string CaptureMode = "capture_mode";
        /// <summary>
        /// Property name for StopCapturingOnSignalEnds
        /// </summary>
        public static readonly string StopCapturingOnSiganlEnds = "stop_on_signal_ends";
        /// <summary>
        /// Both scene detection names carry the "capture_" prefix, so IsCaptureProperty accepts
        /// them.
        /// </summary>
        public static readonly string SceneDetectionMethod = "capture_scenedetect_method";
        public static readonly string SceneDetectionInterval = "capture_scenedetect_interval";
    }
}
