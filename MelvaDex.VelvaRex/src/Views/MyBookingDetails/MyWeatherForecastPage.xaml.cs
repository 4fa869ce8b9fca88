namespace MelvaDex.VelvaRex.Views.MyBookingDetails
{
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyWeatherForecastPage : BasePage
	{
		/// <summary>
		/// The booking's or a product's weather forecast: the key location's headline day, then the other locations.
		/// </summary>
		public MyWeatherForecastPage()
		{
			this.InitializeComponent();
		}
	}
}
