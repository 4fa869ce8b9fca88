using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelvaDex.CommonCode.Converters
{
    /// <summary>
    /// Turns true into false and false into true, in both directions; a non-boolean gives true.
    /// </summary>
    public class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool boolean && boolean);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => this.Convert(value, targetType, parameter, culture);
    }
}
