/*
 * Reduces a value to the first character of its string form, e.g. "Apple" to "A". Null gives null,
 * and an empty string makes Substring throw ArgumentOutOfRangeException.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Selsavia.Converters
{
    public class StringToFirstLetterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                return value.ToString().Substring(0, 1);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
