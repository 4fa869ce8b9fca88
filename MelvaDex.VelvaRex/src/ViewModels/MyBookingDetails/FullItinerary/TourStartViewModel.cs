/*
 * View model for a tour-start itinerary entry that adds only a bindable status colour to
 * ItineraryProductViewModelBase, which receives the itinerary product.
 */
#region
using MelvaDex.CommonCode.Models.MyBookingDetails;
using Xamarin.Forms;
#endregion

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary
{
    #region
    #endregion

    public class TourStartViewModel : ItineraryProductViewModelBase
    {
        #region Class Variables

        /// <summary>
        /// Starting colour; setting StatusColor replaces it and notifies bindings.
        /// </summary>
        private Color m_statusColor = Color.FromHex("#05979a");

        #endregion

        #region Class Properties

        public Color StatusColor { get => m_statusColor; set => SetProperty(ref m_statusColor, value); }

        #endregion

        #region Constructors

        public TourStartViewModel(IItineraryProduct itineraryProduct) : base(itineraryProduct)
        {
            
        }

        #endregion
    }
}
