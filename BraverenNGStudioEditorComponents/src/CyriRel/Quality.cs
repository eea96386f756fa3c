/*
 * Wraps a two-state setting in a class with exactly two shared instances, so a bool can become a
 * Quality and back while ToString supplies the shown label.
 */
namespace CyriRel
{
    using System.ComponentModel;
    using Braveren.LocalizationTools;
    using Braveren.NGStudio.EditorComponents.Import;

    [TypeConverter(typeof(SwitcherConverter))]
    [LocalizedToolTipProvider(typeof(SwitcherLocalizedToolTipConverter))]
    public class Quality
    {
        public static readonly Quality FillSize = new Quality(true);
        public static readonly Quality QuarterSize = new Quality(false);

        private bool _value;

        private Quality(bool value)
        {
            _value = value;
        }

        public override string ToString()
        {
            if (_value)
            {
                return "Full size";
            }
            return "Quarter size";
        }

        public static implicit operator bool(Quality s)
        {
            return s._value;
        }

        /// <summary>
        /// Maps false to QuarterSize and true to FillSize, so converted values are the same objects
        /// as the static fields and compare equal by reference.
        /// </summary>
        public static explicit operator Quality(bool value)
        {
            if (value == false)
                return QuarterSize;
            else
                return FillSize;
        }
    }
}
