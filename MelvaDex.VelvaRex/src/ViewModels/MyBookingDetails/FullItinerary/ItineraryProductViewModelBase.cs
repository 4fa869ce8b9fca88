/*
 * Common base for itinerary entry view models, holding the wrapped IItineraryProduct with change
 * notification. HotelStartViewModel extends it, and pages cast ItineraryProduct to HotelStart to
 * reach the hotel fields.
 */
using MelvaDex.CommonCode.Models.MyBookingDetails;
using Prism.Mvvm;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary
{
    public class ItineraryProductViewModelBase : BindableBase
    {
        #region Fields

        IItineraryProduct m_itineraryProduct;

        #endregion Fields

        #region Constructors

        public ItineraryProductViewModelBase(IItineraryProduct itineraryProduct)
        {
            ItineraryProduct = itineraryProduct;
        }

        #endregion Constructors

        #region Properties

        public IItineraryProduct ItineraryProduct
        {
            get => m_itineraryProduct;
            set => SetProperty(ref m_itineraryProduct, value);
        }

        #endregion Properties
    }
}
