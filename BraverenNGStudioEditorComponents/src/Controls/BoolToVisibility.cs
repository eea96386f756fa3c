using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Braveren.NGStudio.EditorComponents.Import.Controls
{
    /// <summary>
    /// Converts true to Visible and false to Collapsed; usable as a markup extension in a binding.
    /// </summary>
    public class BoolToVisibility : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value is bool && (bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
