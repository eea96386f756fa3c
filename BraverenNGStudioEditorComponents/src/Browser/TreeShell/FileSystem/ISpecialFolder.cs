/*
 * Describes a special folder by its display label, its path string and its DirectoryInfo.
 */
using System.IO;

namespace Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.FileSystem
{
    public interface ISpecialFolder
    {
        string Label { get; }
        string Path { get; }
        DirectoryInfo DirInfo { get; }
    }
}
