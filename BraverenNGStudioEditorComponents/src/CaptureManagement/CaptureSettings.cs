/*
 * Holds the options for one capture session as plain settable properties and fills a few of them
 * with default values when it is built.
 */
using System;
using System.Runtime.CompilerServices;

using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.AppFramework;

using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;

using Braveren.NGStudio.Api.CyriRel;

namespace Braveren.NGStudio.EditorComponents.Import.CaptureManagement
{
    public class CaptureSettings
    {
        public string CurrentTag { get; set; }

        public string CurrentCollection { get; set; }

        public string Subfolder { get; set; }
        public SubfolderType SubfolderType { get; set; }

        public string FolderPath { get; set; }

        public string CaptureFileName { get; set; }

        public bool StopCapturingOnSiganlEnds { get; set; }

        public CaptureMode CaptureMode { get; set; }

        public CaptureProfile Profile { get; set; }

        public SceneDetectionSettings SceneDetectionSettings { get; set; }

        public CaptureSettings()
        {
            SetDefault();
        }

        /// <summary>
        /// Resets only the file name, the stop-on-signal flag, the capture mode and the folder.
        /// Tag, collection, subfolder, subfolder type, profile and scene detection settings keep
        /// their current values, which after construction are their type defaults.
        /// </summary>
        public void SetDefault()
        {
            CaptureFileName = "Capture";

            StopCapturingOnSiganlEnds = true;

            CaptureMode = CaptureMode.SingleClip;

            // The default target is the current user's My Pictures folder.
            FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        }
    }
}
