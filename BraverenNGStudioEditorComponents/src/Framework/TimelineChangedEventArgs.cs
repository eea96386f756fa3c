using System;

namespace Braveren.NGStudio.EditorComponents.Import.Framework
{
    /// <summary>
    /// A player's timeline moved: RelativePosition is the part of the timeline played, from 0 (start)
    /// to 1 (end).
    /// </summary>
    public class TimelineChangedEventArgs : EventArgs
    {
        public TimelineChangedEventArgs(double relativePosition)
        {
            RelativePosition = relativePosition;
        }

        public double RelativePosition { get; private set; }
    }
}
