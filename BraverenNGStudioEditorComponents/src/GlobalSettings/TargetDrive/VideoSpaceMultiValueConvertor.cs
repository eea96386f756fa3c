/*
 * Builds a localized, trimmed "approximately" text from the disk space, hours and minutes it is
 * given.
 */
using Braveren.LocalizationTools;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{
    public class VideoSpaceMultiValueConvertor : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var str = String.Empty;
			// An empty string is returned unless exactly three values arrive and all of them are
			// resolved. The values must come in the order double, int, int, because the unboxing
			// casts below throw on any other type.
			if (values.Length != 3 || values.FirstOrDefault(p => p == DependencyProperty.UnsetValue) != null)
			{
				return str;
			}

			var diskspace = ( double ) values[0];
			var hour = (int)values[1];
			var minute = (int)values[2];
            // The localized format string receives disk space, hours and minutes as arguments 0, 1
            // and 2, and Trim removes surrounding whitespace.
            str = string.Format(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive.Approx"), diskspace, hour, minute).Trim();
			return str;
		}

	    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
	    {
		    return null;
	    }

	    public VideoSpaceMultiValueConvertor()
	    {

	    }
    }
}
