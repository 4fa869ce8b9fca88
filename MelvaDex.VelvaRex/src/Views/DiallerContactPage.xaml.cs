/*
 * Holds no logic of its own; the constructor only builds the page from its XAML, which is compiled
 * at build time.
 */
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiallerContactPage : BasePage
    {
        public DiallerContactPage()
        {
            this.InitializeComponent();
        }
    }
}
