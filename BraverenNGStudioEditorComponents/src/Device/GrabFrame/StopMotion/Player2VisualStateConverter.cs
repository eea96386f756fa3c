using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion
{
    /// <summary>
    /// Maps the player MediaState to a Visibility, for elements that should only show while
    /// the player is active.
    /// </summary>
    public class Player2VisualStateConverter : IValueConverter
    {
        /// <summary>
        /// Convert the player media state (NotExist/Playing/Preparing/...) to the
        /// Visibility (Collapsed/Visible).
        /// </summary>
        public object Convert(object value, Type targetType,
               object parameter, CultureInfo culture)
        {
            // An unset binding value is treated as NotExist, so the element stays collapsed until
            // a real state arrives.
            MediaState playerState = MediaState.NotExist;
            if (value != DependencyProperty.UnsetValue)
                playerState = (MediaState)value;

            //*default* when player doesnt exist show the selected clip/still and hide pause/play 
            if (playerState == MediaState.NotExist)
            {
                return Visibility.Collapsed;
            }

            // Only Playing and Preparing make the element visible. Paused, stopped and every other
            // state collapse it.
            if ((playerState == MediaState.Playing) || (playerState == MediaState.Preparing))
                return Visibility.Visible;
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Should never run
            throw new NotSupportedException();
        }
    }
}
