/*
 * Maps a bool binding to one of two colors; anything but true, including null or a non-bool, gives
 * FalseColor.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Selsavia.Converters
{
    public class BoolToColorConverter : IValueConverter
    {
        public Color TrueColor { get; set; }

        public Color FalseColor { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? TrueColor : FalseColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Yields true only for a Color equal to TrueColor.
            return value is Color c && c == TrueColor;
        }
    }
}
