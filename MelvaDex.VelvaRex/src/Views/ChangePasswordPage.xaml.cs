using MelvaDex.VelvaRex.ViewModels;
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

        /// <summary>
        /// The view model leaves the confirmation to the view: valid while both new-password entries match.
        /// </summary>
        private void OnNewPasswordTextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.BindingContext is ChangePasswordPageViewModel viewModel)
                viewModel.IsNewPasswordConfirmationValid = xShowNewPasswordEntry.Text == xShowConfirmNewPasswordEntry.Text;
        }
    }
}
