/*
 * Wraps a bool in one of two shared instances, ON and OFF, whose text is "ON" or "OFF". Because
 * the explicit cast from bool returns one of these two, Switchers built from equal bools are the
 * same reference.
 */
using Braveren.LocalizationTools;
using Braveren.NGStudio.EditorComponents.Import;
using Braveren.NGStudio.EditorComponents.Import.CaptureManagement;
using System.ComponentModel;

namespace CyriRel
{
	[TypeConverter(typeof(SwitcherConverter))]
	[LocalizedToolTipProvider(typeof(SwitcherLocalizedToolTipConverter))]
	public class Switcher
	{
		private bool _value;
		private Switcher(bool value)
		{
			_value = value;
		}

		public override string ToString()
		{
			return _value ? "ON" : "OFF";
		}

		public static implicit operator bool(Switcher s)
		{
			return s._value;
		}

		public static explicit operator Switcher(bool value)
		{
			return value ? ON : OFF;
		}

		public static readonly Switcher ON = new Switcher(true);
		public static readonly Switcher OFF = new Switcher(false);
	}
}
