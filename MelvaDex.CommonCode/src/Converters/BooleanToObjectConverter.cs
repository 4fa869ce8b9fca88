using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelvaDex.CommonCode.Converters
{
    /// <summary>
    /// Picks TrueObject or FalseObject (e.g. one of two styles) by a boolean value.
    /// </summary>
    public class BooleanToObjectConverter<T> : IValueConverter
    {
        public T FalseObject { get; set; }

        public T TrueObject { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool boolean && boolean ? this.TrueObject : this.FalseObject;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Equals(value, this.TrueObject);
    }
}
