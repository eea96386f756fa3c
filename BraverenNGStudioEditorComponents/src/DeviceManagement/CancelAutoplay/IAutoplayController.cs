/*
 * Contract for a disposable autoplay monitor that callers register and unregister, with an event
 * before an autoplay dialog shows and one when IsRegisteredInROT changes.
 */
using System;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.CancelAutoplay
{
    public interface IAutoplayController : IDisposable
    {
        event EventHandler<AutoplayEventArgs> AutoplayDialogShowing;
        
        bool IsRegisteredInROT { get; }
        bool CancelAutoplayByDefault { get; set; }
        bool IsEnabled { get; set; }
        event EventHandler IsRegisteredInROTChanged;

        void RegisterAutoplayMonitor();
        void UnregisterAutoplayMonitor();
    }
}
