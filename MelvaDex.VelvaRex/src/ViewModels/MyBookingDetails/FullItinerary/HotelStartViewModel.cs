/*
 * Itinerary entry view model for a hotel stay. It adds to the wrapped product the room to display,
 * a status colour and an IsLast flag, each raising change notification through SetProperty.
 * HotelDetailsPageViewModel and HotelVoucherPageViewModel read MyDisplayRoom for the notes and for
 * the room's ProductId.
 */
using Xamarin.Forms;

using MelvaDex.CommonCode.Models.MyBookingDetails;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary
{
    public class HotelStartViewModel : ItineraryProductViewModelBase
    {
        #region Fields

        Room m_myDisplayRoom;
        Color m_statusColor = Color.FromHex("#05979a");
        bool m_isLast = false;

        #endregion Fields

        #region Constructors

        public HotelStartViewModel(IItineraryProduct itineraryProduct) : base(itineraryProduct)
        {
        }

        #endregion Constructors

        #region Properties

        public Room MyDisplayRoom
        {
            get { return m_myDisplayRoom; }
            set { SetProperty(ref m_myDisplayRoom, value); }
        }

        public Color StatusColor
        {
            get { return m_statusColor; }
            set { SetProperty(ref m_statusColor, value); }
        }

        public bool IsLast
        {
            get { return m_isLast; }
            set { SetProperty(ref m_isLast, value); }
        }

        #endregion Properties
    }
}
