/*
 * Turns a value into display text by building a key from the value's type full name and its
 * ToString result, then looking that key up in the localization strings. The key itself is the
 * fallback text.
 */
using System;
using System.Globalization;
using System.ComponentModel;

using Braveren.LocalizationTools;

namespace CyriRel
{
	public class SwitcherConverter : TypeConverter
	{
		public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) {
			if (value is string) {
                // For string input the type part of the key is System.String, e.g.
                // "System.String/On".
                object result = GetValueText(value);
				if (result != null) {
					return result;
				}
			}
			return base.ConvertFrom(context, culture, value);
		}

		private string GetValueText(object value) {
			Type valueType = value.GetType();
			string valueTextKey = string.Format("{0}/{1}",valueType.FullName,value.ToString());
            // When no localized string exists the raw key is returned, e.g. "Ns.Mode/On" for the
            // On member of an enum Ns.Mode.
            return (LocalizationHelper.ContainsString(valueTextKey) == true) ? LocalizationHelper.GetString(valueTextKey) : valueTextKey;
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, System.Type destinationType) {
			if (value != null && destinationType == typeof(string)) {
				object result = GetValueText(value);
				return result;
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
