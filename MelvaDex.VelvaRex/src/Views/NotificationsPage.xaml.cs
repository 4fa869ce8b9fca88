namespace MelvaDex.VelvaRex.Views
{
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NotificationsPage : BasePage
	{
		/// <summary>
		/// The notifications page: its view model offers only the page title.
		/// </summary>
		public NotificationsPage()
		{
			this.InitializeComponent();
		}
	}
}
