using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelvaDex.VelvaRex.Converters
{
    /// <summary>
    /// Bold for the total line of the price summary (a pricing item labelled "Total"), otherwise
    /// regular.
    /// </summary>
    public class PaymentLabelToFontAttributesConverter : IValueConverter
    {
        private const string TotalLabel = "Total";

        /// <summary>
        /// True when the pricing item's label names the total.
        /// </summary>
        public static bool IsTotalLabel(object value)
        {
            return string.Equals((value as string)?.Trim(), TotalLabel, StringComparison.OrdinalIgnoreCase);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return IsTotalLabel(value) ? FontAttributes.Bold : FontAttributes.None;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Visible for every pricing item but the total, whose amount has its own bold label.
    /// </summary>
    public class PaymentLabeltoNotVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !PaymentLabelToFontAttributesConverter.IsTotalLabel(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Visible only for the total pricing item.
    /// </summary>
    public class PaymentLabeltoVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return PaymentLabelToFontAttributesConverter.IsTotalLabel(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
