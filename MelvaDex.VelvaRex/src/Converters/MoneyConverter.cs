/*
 * Formats a decimal amount as display text, choosing one piece of output from a set of flags. The
 * currency symbol comes from the TravelAdvicePageViewModel bound to the element passed as the
 * converter parameter. The flags are checked in a fixed order: ReturnOnlyCurrencySymbol,
 * ReturnOnlyIntegralPart, ReturnOnlyPencePart, ShowOnlyValue, and then symbol plus amount.
 * ShowNegativeValues is applied before all of them.
 */
using System;
using System.Globalization;
using MelvaDex.VelvaRex.ViewModels.MyBookingDetails;
using Xamarin.Forms;

namespace MelvaDex.VelvaRex.Converters
{
    public class MoneyConverter : IValueConverter
    {
        public bool ShowOnlyValue { get; set; }
        public bool ShowNegativeValues { get; set; }
        public bool ReturnOnlyCurrencySymbol { get; set; }
        public bool ReturnOnlyIntegralPart { get; set; }
        public bool ReturnOnlyPencePart { get; set; }

        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            if (value is decimal currency)
            {
                string currencySymbol = string.Empty;
                // Negative amounts lose their sign unless ShowNegativeValues is set, so -12.50 is
                // formatted as 12.50.
                if (currency < 0 && !ShowNegativeValues)
                {
                    currency *= -1;
                }

                // Without a BindableObject parameter every flag combination returns an empty
                // string, even those that never use the symbol.
                if (!(parameter is BindableObject bo))
                {
                    return string.Empty;
                }

                var vm = bo.BindingContext as TravelAdvicePageViewModel;
                // The symbol is null when the binding context is not a TravelAdvicePageViewModel;
                // concatenating null below then leaves only the number.
                currencySymbol = vm?.CurrencySymbol;

                if (ReturnOnlyCurrencySymbol)
                {
                    return currencySymbol;
                }
                else if (ReturnOnlyIntegralPart)
                {
                    // The cast truncates toward zero, so 12.99 gives "12"; amounts outside the int
                    // range throw OverflowException.
                    return ((int)currency).ToString();
                }
                else if (ReturnOnlyPencePart)
                {
                    // The remainder keeps the sign of the amount and is made positive next. Since
                    // 1000 * 0.1m is 100, 12.345 gives 34.5, which truncates to 34.
                    var fractionalValue = currency % 1.0m;
                    if (fractionalValue < 0)
                    {
                        fractionalValue *= -1;
                    }

                    var pence = (int)(1000 * 0.1m * fractionalValue);
                    // Single-digit pence get a leading zero, so 12.05 gives "05".
                    if ((pence >= 0) && (pence < 10))
                    {
                        return "0" + pence.ToString();
                    }
                    else
                    {
                        return pence.ToString();
                    }
                }
                else if (ShowOnlyValue)
                {
                    // The N format with the invariant culture uses comma grouping and two decimals
                    // on every device, so 1234.5 gives "1,234.50".
                    return currency.ToString("N", CultureInfo.InvariantCulture);
                }
                else
                {
                    return currencySymbol + currency.ToString("N", CultureInfo.InvariantCulture);
                }
            }

            return value;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
