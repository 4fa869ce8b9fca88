namespace MelvaDex.VelvaRex.Views
{
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VerifyAccountPage : BasePage
	{
		/// <summary>
		/// Verifies the account with the code the service emails, or asks for a new one.
		/// </summary>
		public VerifyAccountPage()
		{
			this.InitializeComponent();
		}
	}
}
