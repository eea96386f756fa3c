/*
 * Contract reporting low-disk-space status separately for video, audio, photo and project storage,
 * with each flag paired with its own change event.
 */
using System;
namespace Braveren.NGStudio.EditorComponents.Import
{
    public interface ILowDiskSpaceObserver  : Braveren.AppFramework.IPublicInterface
    {
        event EventHandler VideoLowDiskSpaceChanged;
        event EventHandler AudioLowDiskSpaceChanged;
        event EventHandler PhotoLowDiskSpaceChanged;
        event EventHandler ProjectLowDiskSpaceChanged;

        bool VideoLowDiskSpace { get; }
        bool AudioLowDiskSpace { get;  }
        bool PhotoLowDiskSpace { get;  }
        bool ProjectLowDiskSpace { get; }
    }
}
