/*
 * Formats an opacity fraction as a complementary percentage pair for display, in one direction
 * only.
 */
using System;
using System.Windows.Data;

namespace Braveren.NGStudio.EditorComponents.Import.Controls
{
    public class PercentageConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            
            // For 0.2 the rounded percentage is 20 and the text is "80/20"; a boxed value that is
            // not a double makes the cast throw.
            int opacityValue = (int)System.Math.Round((double)value * 100);
            return (100 - opacityValue).ToString() + "/" + opacityValue.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
