/*
 * Extracts the tapped Item from ItemTappedEventArgs for binding. Any other value makes the as-cast
 * null, and reading Item then throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Selsavia.Converters
{
    public class ItemTappedEventArgsToItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as ItemTappedEventArgs).Item;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
