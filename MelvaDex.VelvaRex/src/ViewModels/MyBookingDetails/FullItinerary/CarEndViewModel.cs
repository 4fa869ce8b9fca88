/*
 * Wraps one itinerary product for binding by handing it to the base class, and adds only a
 * bindable status colour.
 */
using MelvaDex.CommonCode.Models.MyBookingDetails;
using Xamarin.Forms;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary
{
    public class CarEndViewModel : ItineraryProductViewModelBase
    {
        #region Private Backing Fields

        /// <summary>
        /// Every instance starts at this same fixed hex colour until a caller sets StatusColor.
        /// </summary>
        private Color m_statusColor = Color.FromHex("#05979a");

        #endregion

        #region Constructor

        public CarEndViewModel(IItineraryProduct itineraryProduct) : base(itineraryProduct)
        {
        }
        
        #endregion

        #region Public Properties

        public Color StatusColor
        {
            get => m_statusColor;
            set => SetProperty(ref m_statusColor, value);
        }
        
        #endregion
    }
}
