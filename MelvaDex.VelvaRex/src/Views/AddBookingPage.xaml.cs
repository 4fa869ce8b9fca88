/*
 * Code-behind for a booking page that blanks the placeholders of its three entries.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Views
{
    public partial class AddBookingPage : BasePage
    {
        public AddBookingPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which assigns these named entry fields from the
            // XAML.
            xRefEntry.Placeholder = string.Empty;
            xFirstNameEntry.Placeholder = string.Empty;
            xLastNameEntry.Placeholder = string.Empty;
        }
    }
}
