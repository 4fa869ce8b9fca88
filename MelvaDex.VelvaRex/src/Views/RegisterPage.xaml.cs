namespace MelvaDex.VelvaRex.Views
{
	using MelvaDex.VelvaRex.ViewModels;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RegisterPage : BasePage
	{
		/// <summary>
		/// Creates an account from the booking details, a username and a password typed twice.
		/// </summary>
		public RegisterPage()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Tells the view model whether the confirmation matches the password.
		/// </summary>
		private void OnPasswordTextChanged(object sender, TextChangedEventArgs e)
		{
			if (this.BindingContext is RegisterPageViewModel viewModel)
			{
				viewModel.IsPasswordConfirmationValid = this.xPasswordEntry.Text == this.xConfirmPasswordEntry.Text;
			}
		}
	}
}
