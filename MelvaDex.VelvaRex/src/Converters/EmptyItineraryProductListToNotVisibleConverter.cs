/*
 * Turns a bound itinerary product collection into a bool for visibility bindings. A non-empty
 * ObservableCollection of ItineraryProductViewModelBase gives true and an empty one gives false,
 * and Invert swaps both results.
 */
using MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary;
using System;
using Xamarin.Forms;
using System.Globalization;
using System.Collections.ObjectModel;

namespace MelvaDex.VelvaRex.Converters
{
    class EmptyItineraryProductListToNotVisibleConverter : IValueConverter
    {
        public bool Invert { get; set; }

        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            ObservableCollection<ItineraryProductViewModelBase> itineraryProductList = value as ObservableCollection<ItineraryProductViewModelBase>;
            // A null value or any other type, including a different collection type, gives false,
            // or true when Invert is set, so it is treated like an empty list.
            if (itineraryProductList == null)
            {
                if (Invert)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            if (Invert)
            {
                return itineraryProductList.Count == 0;
            }
            else
            {
                return itineraryProductList.Count != 0;
            }
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Only one-way bindings work; converting back always throws.
            throw new NotImplementedException();
        }
    }
}
