/*
 * Builds a localized tooltip from three bound values: a folder path string, free space and
 * capacity. Any other count or type of value gives an empty string. The path is shown through
 * FilePathHelper.GetDisplayPathName. The type checks are exact, so a boxed int or float in the
 * space slots also gives an empty string.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Braveren.NGStudio.JohanssonTools;
using Braveren.LocalizationTools;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{   class TargetFolderToolTipConverter : IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length != 3)
            {
                return string.Empty;
            }
            if (values[0] == null || values[0].GetType() != typeof(string))
            {
                return string.Empty;
            }


            string path = FilePathHelper.GetDisplayPathName((string)values[0]);

            if (values[1].GetType() != typeof(double))
            {
                return string.Empty;
            }
            double free = (double)values[1];

            if (values[2].GetType() != typeof(double))
            {
                return string.Empty;
            }
            double capacity = (double)values[2];

            // "{}" is the XAML brace escape; removing it turns resource text such as "{}{0} ({1})"
            // into the format string "{0} ({1})", filled with path, free and capacity.
            return string.Format(
                LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive.TargetFolderToolTipConverter").Replace("{}", string.Empty), path, free, capacity );
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
