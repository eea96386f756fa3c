/*
 * Bit flags for the kinds of content that autoplay can report, so AudioCD | BlankDVD combines to
 * 0x24.
 */
using System;
namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.CancelAutoplay
{
    [Flags]
    public enum AutoplayContent
    {
        AutorunInf = 0x02,
        AudioCD = 0x04,
        DVDMovie = 0x08,
        BlankCD = 0x10,
        BlankDVD = 0x20,
        UnknownContent = 0x40,
        AutoPlayPictures = 0x80,
        AutoPlayMusics = 0x100,
        AutoPlayMovies = 0x200
    }
}
