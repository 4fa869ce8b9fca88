using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GetUserDetailsDialog : Frame
    {
        /// <summary>
        /// Placeholders from XAML are cleared after InitializeComponent, so the entries show no
        /// hint text; earlier clearing would be overwritten.
        /// </summary>
        public GetUserDetailsDialog()
        {
            InitializeComponent();
            // Fix presentation issues by clearing the
            // placeholders set in XAML on these controls
            xRefEntry.Placeholder = string.Empty;
            xFirstNameEntry.Placeholder = string.Empty;
            xLastNameEntry.Placeholder = string.Empty;
        }
    }
}
