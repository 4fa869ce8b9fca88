/*
 * The constructor only builds the page from its XAML, which is compiled at build time; there is
 * nothing else here.
 */
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Views.MyBookingDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PriceSummaryPage : BasePage
    {
        public PriceSummaryPage()
        {
            InitializeComponent();
        }
    }
}
