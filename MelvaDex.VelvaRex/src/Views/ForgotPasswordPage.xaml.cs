namespace MelvaDex.VelvaRex.Views
{
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ForgotPasswordPage : BasePage
	{
		/// <summary>
		/// Asks the service to email a password reset code for a username.
		/// </summary>
		public ForgotPasswordPage()
		{
			this.InitializeComponent();
		}
	}
}
