namespace MelvaDex.VelvaRex.Views
{
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UsernameReminderPage : BasePage
	{
		/// <summary>
		/// Asks the service to email the username of the account that holds a booking.
		/// </summary>
		public UsernameReminderPage()
		{
			this.InitializeComponent();
		}
	}
}
