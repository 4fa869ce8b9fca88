/*
 * Frame-based dialog whose visual content is declared in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Dialogs {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerifyAccountDialog : Frame {
        
        public VerifyAccountDialog() {
            // Without this call, the content declared in XAML is never created.
            this.InitializeComponent();
        }
    }
}
