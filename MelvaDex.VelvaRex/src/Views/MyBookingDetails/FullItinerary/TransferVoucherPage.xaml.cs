/*
 * Page derived from BasePage whose constructor does nothing beyond loading its XAML-declared
 * layout.
 */
using MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary;

using Xamarin.Forms;

namespace MelvaDex.VelvaRex.Views.MyBookingDetails.FullItinerary
{
    public partial class TransferVoucherPage : BasePage
    {
        public TransferVoucherPage()
        {
            InitializeComponent();
        }
    }
}
