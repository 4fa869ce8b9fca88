/*
 * Derives straight from ContentPage, not BasePage; the constructor only loads its XAML.
 */
using Xamarin.Forms;

namespace MelvaDex.VelvaRex.Views.MyBookingDetails.FullItinerary
{
    public partial class FlightCheckInPage : ContentPage
    {
        public FlightCheckInPage()
        {
            InitializeComponent();
        }
    }
}
