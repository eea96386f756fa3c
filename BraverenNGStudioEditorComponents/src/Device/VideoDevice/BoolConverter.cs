/*
 * Maps a bound value to one of three configurable objects: OnTrue for true, OnFalse for false, and
 * OnFailed for anything that is not a bool, including null. ConvertBack always throws, so the
 * converter can only be used for one-way binding.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice
{
    public class BoolConverter : IValueConverter
    {
        public object OnTrue { get; set; }

        public object OnFalse { get; set; }

        public object OnFailed { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
                return (bool)value ? OnTrue : OnFalse;

            return OnFailed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
