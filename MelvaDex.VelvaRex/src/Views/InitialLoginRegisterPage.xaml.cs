namespace MelvaDex.VelvaRex.Views
{
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InitialLoginRegisterPage : BasePage
	{
		/// <summary>
		/// Start of the page-based sign-in flow: log in, register or add a booking.
		/// </summary>
		public InitialLoginRegisterPage()
		{
			this.InitializeComponent();
		}
	}
}
