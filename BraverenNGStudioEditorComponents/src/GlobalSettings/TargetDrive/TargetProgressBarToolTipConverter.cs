/*
 * Builds a localized progress bar tooltip from two bound doubles, used and free space. Any other
 * count of values, or either value not exactly a double, gives an empty string. ConvertBack is not
 * supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Braveren.NGStudio.JohanssonTools;
using Braveren.LocalizationTools;
namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{   class TargetProgressBarToolTipConverter : IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length != 2)
            {
                return string.Empty;
            }

            if (values[0].GetType() != typeof(double))
            {
                return string.Empty;
            }
            double used = (double)values[0];

            if (values[1].GetType() != typeof(double))
            {
                return string.Empty;
            }
            double free = (double)values[1];

            // Removing "{}" strips the XAML escape, so a resource like "{}{0} / {1}" becomes a
            // format string filled with used and free.
            return string.Format(
                LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive.TargetProgressBarToolTipConverter").Replace("{}", string.Empty),
                used, free);
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
