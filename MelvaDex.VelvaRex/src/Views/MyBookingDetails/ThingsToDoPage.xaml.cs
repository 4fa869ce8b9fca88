namespace MelvaDex.VelvaRex.Views.MyBookingDetails
{
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ThingsToDoPage : BasePage
	{
		/// <summary>
		/// Excursion offers at the booking's location, each with a call to book.
		/// </summary>
		public ThingsToDoPage()
		{
			this.InitializeComponent();
		}
	}
}
