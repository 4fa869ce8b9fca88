/*
 * Groups itinerary product view models under one date, as an observable collection that a grouped
 * list can bind to. The second constructor copies the given products and takes the first product's
 * PrimaryProductLocationUri.
 */
using System;
using System.Collections.ObjectModel;

using MelvaDex.CommonCode.Models.MyBookingDetails;
using Prism.Mvvm;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary
{
    public class ItineraryProductGroupViewModel : ObservableCollection<ItineraryProductViewModelBase>
    {
        #region Properties

        public DateTime ItineraryDate { get; private set; }

        public string PrimaryProductLocationUri { get; set; }

        #endregion Properties

        #region Constructors

        public ItineraryProductGroupViewModel(DateTime date)
        {
            ItineraryDate = date;
        }

        public ItineraryProductGroupViewModel(DateTime date, System.Collections.Generic.IEnumerable<ItineraryProductViewModelBase> products)
            : base(products)
        {
            ItineraryDate = date;

            // An empty product list leaves PrimaryProductLocationUri null instead of indexing past
            // the end.
            if (Count > 0)
            {
                PrimaryProductLocationUri = this[0]?.ItineraryProduct?.PrimaryProductLocationUri;
            }
        }

        #endregion Constructors
    }
}
