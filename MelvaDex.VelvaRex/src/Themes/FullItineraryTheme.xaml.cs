/*
 * Code-behind for a resource dictionary whose XAML is compiled at build time.
 */
namespace MelvaDex.VelvaRex.Themes {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class FullItineraryTheme : global::Xamarin.Forms.ResourceDictionary {
        
        public FullItineraryTheme() {
            // Loads the resources defined in the XAML; without this call the dictionary stays
            // empty.
            this.InitializeComponent();
        }
    }
}
