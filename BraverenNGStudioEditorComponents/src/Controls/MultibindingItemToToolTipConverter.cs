/*
 * Multi-value converter for tooltips. Given exactly three bound values, it runs the second value,
 * when that value is an IValueConverter, on the first value. Otherwise it returns the third value
 * unchanged.
 */
using System;
using System.Windows.Data;

namespace Braveren.NGStudio.EditorComponents.Import.Controls
{
    // Converter for binding a tooltip to it's controls datacontext.
    class MultiBindingItemToToolTipConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null)
                return System.Windows.DependencyProperty.UnsetValue;

            // A null array or any count other than three yields UnsetValue, so the binding uses
            // its fallback or default value.
            if (values.Length != 3)
                return System.Windows.DependencyProperty.UnsetValue;

            var result = values[2];

            if (values[1] == null)
                return result;

            if (!(values[1] is IValueConverter))
                return result;

            // The outer target type, parameter and culture are passed to the inner converter
            // unchanged.
            return (values[1] as IValueConverter).Convert(values[0], targetType, parameter, culture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
