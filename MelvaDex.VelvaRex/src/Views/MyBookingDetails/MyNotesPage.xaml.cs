namespace MelvaDex.VelvaRex.Views.MyBookingDetails
{
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyNotesPage : BasePage
	{
		/// <summary>
		/// The traveller's private notes on an account booking.
		/// </summary>
		public MyNotesPage()
		{
			this.InitializeComponent();
		}
	}
}
