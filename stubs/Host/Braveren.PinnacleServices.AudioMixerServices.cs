// Stand-in for the host's audio mixer services (Braveren.PinnacleServices.AudioMixerServices).
using System;

namespace Braveren.PinnacleServices.AudioMixerServices
{
    /// <summary>Volume (0..1) and mute of a mixer.</summary>
    public interface IMixerHelper : IDisposable
    {
        double Volume { get; set; }
        bool Mute { get; set; }
    }
}
