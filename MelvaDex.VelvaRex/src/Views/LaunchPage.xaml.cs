namespace MelvaDex.VelvaRex.Views
{
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LaunchPage : BasePage
	{
		/// <summary>
		/// First page of a new user: the booking reference and names identify the traveller.
		/// </summary>
		public LaunchPage()
		{
			this.InitializeComponent();
		}
	}
}
