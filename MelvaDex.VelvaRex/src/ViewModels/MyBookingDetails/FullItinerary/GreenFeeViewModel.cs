namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary
{
    using MelvaDex.CommonCode.Models.MyBookingDetails;
    using Xamarin.Forms;

    /// <summary>
    /// View model for a green-fee item in the full itinerary; it adds only a status colour, which
    /// starts at the same teal default as flight items.
    /// </summary>
    public class GreenFeeViewModel : ItineraryProductViewModelBase
    {
        private Color m_statusColor = Color.FromHex("#05979a");

        public GreenFeeViewModel(IItineraryProduct itineraryProduct)
            : base(itineraryProduct)
        {
            // Do nothing...
        }

        /// <summary>
        /// Gets or sets the color of the status.
        /// </summary>
        /// <value>The color of the status.</value>
        public Color StatusColor
        {
            get
            {
                return m_statusColor;
            }

            set
            {
                SetProperty(ref m_statusColor, value);
            }
        }
    }
}
