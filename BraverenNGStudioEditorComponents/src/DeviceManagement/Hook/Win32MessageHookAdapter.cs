/*
 * Adapts the mixer's IMessageHook interface onto a Win32Hook. Each MessageHandler is wrapped once
 * in a Win32MessageHandler, and that wrapper is what the hook registers and later removes.
 */
using System;
using System.Collections.Generic;
using Braveren.PinnacleServices.AudioMixerServices;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Hook
{
    /// <summary>
    /// Lets the host's mixer listen to the window messages of the import window through the importer's Win32Hook.
    /// </summary>
    public class Win32MessageHookAdapter : IMessageHook
    {
        private readonly Win32Hook _hook;
        /// <summary>
        /// Holds one wrapper per mixer handler and keeps it after removal. Removing therefore hands
        /// the hook the same delegate it was given, for whatever message numbers the handler was
        /// added under.
        /// </summary>
        private readonly Dictionary<MessageHandler, Win32MessageHandler> _handlers = new Dictionary<MessageHandler, Win32MessageHandler>();

        public Win32MessageHookAdapter(Win32Hook hook)
        {
            _hook = hook;
        }

        public void AddHandler(int msg, MessageHandler handler)
        {
            Win32MessageHandler hookHandler;
            if (!_handlers.TryGetValue(handler, out hookHandler))
            {
                hookHandler = new Win32MessageHandler(handler);
                _handlers[handler] = hookHandler;
            }
            _hook.AddHandler(msg, hookHandler);
        }

        public void RemoveHandler(int msg, MessageHandler handler)
        {
            Win32MessageHandler hookHandler;
            // A handler that was never added is ignored.
            if (_handlers.TryGetValue(handler, out hookHandler))
            {
                _hook.RemoveHandler(msg, hookHandler);
            }
        }
    }
}
