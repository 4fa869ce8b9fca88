namespace MelvaDex.VelvaRex.Views.MyBookingDetails
{
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CurrencyRatesPage : BasePage
	{
		/// <summary>
		/// Keypad converter between two of the booking's currencies.
		/// </summary>
		public CurrencyRatesPage()
		{
			this.InitializeComponent();
		}
	}
}
