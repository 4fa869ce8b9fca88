using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelvaDex.CommonCode.Converters
{
    /// <summary>
    /// Gives false (not visible) for null and true for any other value.
    /// </summary>
    public class NullToNotVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Gives false (not visible) for null, empty or whitespace-only text and true otherwise.
    /// </summary>
    public class NullOrWhiteSpaceToNotVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrWhiteSpace(value?.ToString());

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
