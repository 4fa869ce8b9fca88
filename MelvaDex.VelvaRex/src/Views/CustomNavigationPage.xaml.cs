namespace MelvaDex.VelvaRex.Views
{
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CustomNavigationPage : Xamarin.Forms.NavigationPage
	{
		/// <summary>
		/// The app's own navigation page, autowired to CustomNavigationPageViewModel.
		/// </summary>
		public CustomNavigationPage()
		{
			this.InitializeComponent();
		}
	}
}
