/*
 * Lets XAML turn a string attribute into a file-based VideoSource, built with
 * VideoSource.FromFile, and accepts only strings.
 */
using System;
using Xamarin.Forms;

namespace Selsavia.Video
{
    internal class FileVideoSourceConverter : TypeConverter
    {
        public override bool CanConvertFrom(Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFromInvariantString(string file)
        {
            // A null string names no file, so it throws instead of returning a source.
            if (file != null)
            {
                return VideoSource.FromFile(file);
            }

            throw new InvalidOperationException(String.Format("Cannot convert file into {0}", typeof(FileVideoSource)));
        }
    }
}
