using System;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.StopMotionSettings
{
    /// <summary>
    /// Shows the stop-motion speed slider (0 to 100) as a speed factor: 50 is normal speed (1.0)
    /// and each 50 steps multiply or divide it by 4, so the factor runs from 0.25 to 4 and never
    /// reaches 0 (durations are divided by it).
    /// </summary>
    public class StopMotionSpeedParam : IValuePropertyDoubleConverterParam
    {
        private const double Normal = 50;
        private const double Range = 4;

        public double Convert(double value)
        {
            return Math.Pow(Range, (value - Normal) / Normal);
        }

        public double ConvertBack(double shownValue)
        {
            if (shownValue <= 0)
            {
                return 0;
            }
            return Math.Max(0, Math.Min(2 * Normal, Normal + Normal * Math.Log(shownValue, Range)));
        }
    }
}
