/*
 * Negates a bound bool. Any non-bool value, null included, throws on the cast, and converting back
 * throws NotImplementedException.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Selsavia.Converters
{
    public class InvertedBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
