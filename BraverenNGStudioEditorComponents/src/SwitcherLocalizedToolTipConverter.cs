/*
 * Supplies tooltip text for values. A non-null value converted to string is looked up by a
 * localization key built from its type's full name and ToString, and the key itself is returned
 * when no string exists.
 */
using System;
using Braveren.LocalizationTools;

namespace Braveren.NGStudio.EditorComponents.Import
{
    class SwitcherLocalizedToolTipConverter : System.ComponentModel.TypeConverter
    {
        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value != null && destinationType == typeof(string))
            {
                return GetValueText(value);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        private string GetValueText(object value)
        {
            var type = value.GetType();
            // For example, a value of type A.B whose ToString is On gives the key A.B/On-toolTip.
            var key = string.Format("{0}/{1}-toolTip", type.FullName, value.ToString());
            return LocalizationHelper.ContainsString(key) ? LocalizationHelper.GetString(key) : key;
        }
    }
}
