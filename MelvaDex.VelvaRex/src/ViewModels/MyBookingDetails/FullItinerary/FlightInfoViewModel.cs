namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary
{
    using MelvaDex.CommonCode.Models.MyBookingDetails;
    using Xamarin.Forms;

    /// <summary>
    /// View model for one flight item in the full itinerary; holds the segment to show and two
    /// status colours that start at the same teal default.
    /// </summary>
    public class FlightInfoViewModel : ItineraryProductViewModelBase
    {
        private Segment m_myDisplaySegment;

        /// <summary>
        /// Default colour until a status is assigned; the departure status colour below starts from
        /// the same value and can be changed on its own.
        /// </summary>
        private Color m_statusColor = Color.FromHex("#05979a");

        private Color m_flightDepartureStatusColor = Color.FromHex("#05979a");

        private bool m_isLast;

        public FlightInfoViewModel(IItineraryProduct itineraryProduct)
            : base(itineraryProduct)
        {
            // Do nothing...
        }

        /// <summary>
        /// Gets or sets the segment to display.
        /// </summary>
        /// <value>The segment to display.</value>
        public Segment MyDisplaySegment
        {
            get
            {
                return m_myDisplaySegment;
            }

            set
            {
                SetProperty(ref m_myDisplaySegment, value);
            }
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

        /// <summary>
        /// Gets or sets the color of the flight departure status.
        /// </summary>
        /// <value>The color of the flight departure status.</value>
        public Color FlightDepartureStatusColor
        {
            get
            {
                return m_flightDepartureStatusColor;
            }

            set
            {
                SetProperty(ref m_flightDepartureStatusColor, value);
            }
        }

        /// <summary>
        /// Set by the owner of the list to mark the final flight item; this class does not compute
        /// it.
        /// </summary>
        public bool IsLast
        {
            get
            {
                return m_isLast;
            }

            set
            {
                SetProperty(ref m_isLast, value);
            }
        }
    }
}
