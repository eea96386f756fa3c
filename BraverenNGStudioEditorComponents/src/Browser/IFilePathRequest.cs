/*
 * Describes a request that yields a file path, with Start and Stop calls and a StateChanged event
 * for following State through Stopped, Running and Complete.
 */
using System;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    public enum FilePathRequestState
    {
        Stopped,
        Running,
        Complete
    }

    public interface IFilePathRequest
    {
        FilePathRequestState State { get; }
        string FilePath { get; }

        event EventHandler StateChanged;

        void Start();
        void Stop();
    }
}
