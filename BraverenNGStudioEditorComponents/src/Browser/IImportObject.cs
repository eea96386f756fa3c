/*
 * Exposes a browser item's import record, its image source, and whether its media is locked.
 */
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    public interface IImportObject
    {
        ImportRecord Record { get; }
        IImageSource ImageSource { get; }
        bool IsMediaLocked { get; }
    }
}
