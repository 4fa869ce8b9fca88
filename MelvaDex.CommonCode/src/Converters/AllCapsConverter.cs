/*
 * Shows any bound value as upper-case text in the binding's culture, or the current culture when
 * none is given; it converts one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelvaDex.CommonCode.Converters
{
    /// <summary>
    /// Shows a text in capitals; null stays null.
    /// </summary>
    public class AllCapsConverter : IValueConverter
    {
        /// <summary>
        /// ToString runs on any non-null value, so a number or date shows as capitalized text;
        /// casing follows the culture's rules.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value?.ToString().ToUpper(culture ?? CultureInfo.CurrentCulture);

        /// <summary>
        /// A two-way binding that writes back through this converter throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
