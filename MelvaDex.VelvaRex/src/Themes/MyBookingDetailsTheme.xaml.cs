/*
 * Code-behind pairing this resource dictionary with its XAML, which is compiled at build time.
 */
namespace MelvaDex.VelvaRex.Themes {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MyBookingDetailsTheme : global::Xamarin.Forms.ResourceDictionary {
        
        public MyBookingDetailsTheme() {
            // Adds the XAML-defined resources to this dictionary when it is constructed.
            this.InitializeComponent();
        }
    }
}
