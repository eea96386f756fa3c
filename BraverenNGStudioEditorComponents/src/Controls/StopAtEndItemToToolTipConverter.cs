/*
 * Turns a Switcher value and a string parameter into a localized tooltip text. A null value, a
 * null parameter or a value of another type yields UnsetValue, so the binding uses its fallback.
 * Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;
using Braveren.LocalizationTools;
using CyriRel;

namespace Braveren.NGStudio.EditorComponents.Import.Controls
{
	[ValueConversion(typeof(Switcher), typeof(string), ParameterType = typeof(string))]
	class StopAtEndItemToToolTipConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null || parameter == null)
			{
				return DependencyProperty.UnsetValue;
			}

			if(!(value is Switcher))
            {
				return DependencyProperty.UnsetValue;
			}

			// The lookup key joins the type's full name, the value text and the parameter: for a
			// value that prints as On and the parameter Tip, the key is StopAtEnd: followed by the
			// full type name, then /On-Tip.
			var textValue = string.Format("{0}/{1}", value.GetType().FullName, value.ToString());
			String displayName = LocalizationHelper.GetString("StopAtEnd:" + textValue + "-" + parameter.ToString());
			return displayName.ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
