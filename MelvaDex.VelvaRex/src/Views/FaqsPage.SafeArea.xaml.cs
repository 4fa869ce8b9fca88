/*
 * Builds the FAQ page from its compiled XAML layout, then turns off iOS safe-area padding for the
 * page.
 */
using MelvaDex.CommonCode.CustomControls;
using MelvaDex.VelvaRex.ViewModels.Faqs;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaqsPage
    {
        public FaqsPage()
        {
            InitializeComponent();

            // Without this, iOS would pad content away from the notch and status bar.
            On<iOS>().SetUseSafeArea(false);
        }
    }
}
