/*
 * Has no logic beyond building the page from its compiled XAML in the constructor.
 */
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage : BasePage
    {
        public HelpPage()
        {
            this.InitializeComponent();
        }
    }
}
