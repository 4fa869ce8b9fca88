/*
 * Wraps an itinerary product for display as an excursion. It adds a bindable StatusColor that
 * starts at a fixed hex colour and can be reassigned; everything else comes from the base view
 * model.
 */
using MelvaDex.CommonCode.Models.MyBookingDetails;
using Xamarin.Forms;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary
{
    public class ExcursionViewModel : ItineraryProductViewModelBase
    {
        private Color m_statusColor = Color.FromHex("#05979a");

        public Color StatusColor
        {
            get { return m_statusColor; }
            set { SetProperty(ref m_statusColor, value); }
        }
        
        public ExcursionViewModel(IItineraryProduct itineraryProduct) : base(itineraryProduct)
        {
        }
    }
}
