/*
 * Unwraps SelectedItemChangedEventArgs to its SelectedItem for binding. Null or another type
 * throws NullReferenceException, and ConvertBack throws NotImplementedException.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Selsavia.Converters
{
    public class SelectedItemEventArgsToSelectedItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as SelectedItemChangedEventArgs).SelectedItem;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
