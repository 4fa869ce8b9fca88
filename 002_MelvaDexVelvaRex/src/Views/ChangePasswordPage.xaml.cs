using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Views
{
    public partial class ChangePasswordPage : BasePage
    {
        public ChangePasswordPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates these entries; all three password
            // hints are cleared.
            xShowCurrentPasswordEntry.Placeholder = string.Empty;
            xShowNewPasswordEntry.Placeholder = string.Empty;
            xShowConfirmNewPasswordEntry.Placeholder = string.Empty;
        }
    }
}
