/*
 * Formats a double for display with at most two decimal places, and yields
 * DependencyProperty.UnsetValue for anything else so the binding falls back to its fallback or
 * default value.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.StopMotionSettings
{
    [System.Windows.Data.ValueConversion(typeof(double), typeof(string))]
    public class DoubleToStringConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The check is on the exact runtime type, so a boxed int or float counts as not a
            // double and yields UnsetValue.
            if (value == null || value.GetType() != typeof(double))
            {
                return DependencyProperty.UnsetValue;
            }
            else
            {
                // For example, 3.14159 becomes "3.14".
                return System.Math.Round((double)value, 2).ToString();
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back always yields UnsetValue, so a two-way binding never writes edited
            // text back to its source.
            return DependencyProperty.UnsetValue;
        }
    }
}
