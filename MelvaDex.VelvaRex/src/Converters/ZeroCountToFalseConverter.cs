using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelvaDex.VelvaRex.Converters
{
    /// <summary>
    /// False for a count of zero (or no count, as when the list is null), true otherwise.
    /// </summary>
    public class ZeroCountToFalseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int count && count != 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
