/*
 * Code-behind for a page that clears the placeholder text of three entry fields once they exist.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
 
namespace MelvaDex.VelvaRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeUsernamePage : BasePage
    {
        public ChangeUsernamePage()
        {
            InitializeComponent();

            // This must follow InitializeComponent, which creates these named fields.
            xCurrentUsernameEntry.Placeholder = string.Empty;
            xProposedUsernameEntry.Placeholder = string.Empty;
            xShowCurrentPasswordEntry.Placeholder = string.Empty;
        }
    }
}
