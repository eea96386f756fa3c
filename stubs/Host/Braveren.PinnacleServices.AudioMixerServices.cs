// Stand-in for the host's audio mixer services (Braveren.PinnacleServices.AudioMixerServices): there is no system mixer
// here, so the system volume mixer is never operational; the do-nothing mixer keeps the volume and mute it is given.
using System;

namespace Braveren.PinnacleServices.AudioMixerServices
{
    /// <summary>Volume (0..1) and mute of a mixer.</summary>
    public interface IMixerHelper : IDisposable
    {
        double Volume { get; set; }
        bool Mute { get; set; }
        bool CheckIsOperational();
    }

    /// <summary>Handles one window message; returns true when the message is handled.</summary>
    public delegate bool MessageHandler(int msg, IntPtr wParam, IntPtr lParam);

    /// <summary>The window messages a mixer listens to (the mixer's change notifications).</summary>
    public interface IMessageHook
    {
        void AddHandler(int msg, MessageHandler handler);
        void RemoveHandler(int msg, MessageHandler handler);
    }

    /// <summary>What the system mixer calls back through: the host window's message hook.</summary>
    public class HookCallbackObject
    {
        public HookCallbackObject(IMessageHook hook)
        {
            Hook = hook;
        }

        public IMessageHook Hook { get; private set; }
    }

    public class MixerException : Exception
    {
        public MixerException(string message) : base(message)
        {
        }
    }

    /// <summary>The system's playback volume mixer: none is found here, so it is not operational.</summary>
    public class SystemVolumeMixerHelper : IMixerHelper
    {
        public SystemVolumeMixerHelper(HookCallbackObject callback)
        {
        }

        public double Volume { get; set; }
        public bool Mute { get; set; }

        public bool CheckIsOperational()
        {
            return false;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A mixer that controls nothing: it keeps the volume and mute it is given.</summary>
    public class FooMixerHelper : IMixerHelper
    {
        public double Volume { get; set; }
        public bool Mute { get; set; }

        public bool CheckIsOperational()
        {
            return true;
        }

        public void Dispose()
        {
        }
    }
}
