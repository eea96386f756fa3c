/*
 * Maps a height to a top offset of 40 minus that height, so height 100 gives -60. Null passes
 * through, any other value must be a boxed Double, and converting back throws.
 */
using System;
using System.Windows.Data;


namespace Braveren.NGStudio.EditorComponents.Import.Device.ScanForMedia
{
    public class TopPositionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value == null)
            {
                return null;
            }

            Double height = (Double)value;

            return (-1.0 * height) + 40.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
