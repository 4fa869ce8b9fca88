namespace MelvaDex.VelvaRex.Views
{
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NoBookingsPage : BasePage
	{
		/// <summary>
		/// After signing in: the live bookings found, or a way to add one; settings and refresh.
		/// </summary>
		public NoBookingsPage()
		{
			this.InitializeComponent();
		}
	}
}
