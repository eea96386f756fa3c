/*
 * Lets an object report Working or Finished with a message; because it inherits
 * INotifyPropertyChanged, an implementation can notify bindings when these change.
 */
using System.ComponentModel;

namespace Braveren.NGStudio.EditorComponents.Import.Device
{
    public enum AsyncLoadState
    {
        Working,
        Finished
    }

    internal interface IAsyncLoad : INotifyPropertyChanged
    {
        AsyncLoadState LoadState { get; set; }
        string LoadMessage { get; set; }
    }
}
