using System;

namespace Braveren.NGStudio.EditorComponents.Import.VolumeManagement
{
	/// <summary>
	/// Represents the arguments of volume changed event.
	/// </summary>
	public class VolumeChangedEventArgs : EventArgs
	{
        public VolumeChangedEventArgs(double volume, bool mute)
        {
            // Values are stored as given; the 0.0 to 1.0 range for volume is not enforced.
            Volume = volume;
            Mute = mute;
        }

        /// <summary>
        /// Master volume. It being a double from 0.0 to 1.0.
        /// </summary>
        public double Volume { get; private set; }

        /// <summary>
        /// Mute status.
        /// </summary>
        public bool Mute { get;  private set; }
	}
}
