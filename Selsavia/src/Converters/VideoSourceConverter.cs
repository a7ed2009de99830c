/*
 * Turns a string into a VideoSource. Absolute URIs with any scheme except file become URI sources,
 * and everything else, file URIs included, becomes a resource source.
 */
using System;
using System.Globalization;
using Selsavia.Video;
using Xamarin.Forms;
namespace Selsavia.Converters
{
    public class VideoSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertFromInvariantString((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertFromInvariantString(string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (Uri.TryCreate(value, UriKind.Absolute, out var uri) && uri.Scheme != "file")
                {
                    return VideoSource.FromUri(value);
                }
                return VideoSource.FromResource(value, null);
            }
            // Null, empty or whitespace input throws here, and a non-string value already fails at
            // Convert's cast.
            throw new InvalidOperationException("Cannot convert null or whitespace to ImageSource");
        }
    }
}
