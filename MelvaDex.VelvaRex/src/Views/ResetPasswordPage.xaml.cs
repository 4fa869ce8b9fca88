namespace MelvaDex.VelvaRex.Views
{
	using MelvaDex.VelvaRex.ViewModels;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ResetPasswordPage : BasePage
	{
		/// <summary>
		/// Sets a new password, typed twice, with the emailed reset code.
		/// </summary>
		public ResetPasswordPage()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Tells the view model whether the confirmation matches the new password.
		/// </summary>
		private void OnPasswordTextChanged(object sender, TextChangedEventArgs e)
		{
			if (this.BindingContext is ResetPasswordPageViewModel viewModel)
			{
				viewModel.IsNewPasswordConfirmationValid = this.xNewPasswordEntry.Text == this.xConfirmPasswordEntry.Text;
			}
		}
	}
}
