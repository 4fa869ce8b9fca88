// Stand-in for FFImageLoading.Svg.Forms' SvgImageSourceConverter: turns an image name or URL into an ImageSource.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    /// <summary>
    /// Converts a string: an http(s) URL to a UriImageSource, any other non-blank text to a
    /// FileImageSource (an image bundled with the app), blank or non-string input to null.
    /// </summary>
    public class SvgImageSourceConverter : TypeConverter, IValueConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            return Uri.TryCreate(value, UriKind.Absolute, out var uri) && (uri.Scheme == "http" || uri.Scheme == "https")
                ? ImageSource.FromUri(uri)
                : ImageSource.FromFile(value);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return this.ConvertFromInvariantString(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
