/*
 * Page derived from BasePage; its constructor only loads the layout declared in its XAML.
 */
using Xamarin.Forms;

namespace MelvaDex.VelvaRex.Views.MyBookingDetails.FullItinerary
{
    public partial class CarHireVoucherPage : BasePage
    {
        public CarHireVoucherPage()
        {
            InitializeComponent();
        }
    }
}
