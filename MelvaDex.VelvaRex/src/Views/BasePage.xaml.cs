/*
 * Code-behind for a XAML-compiled ContentPage that only loads its own markup.
 */
namespace MelvaDex.VelvaRex.Views
{
	using Xamarin.Essentials;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BasePage : ContentPage
	{
		public BasePage()
		{
			this.InitializeComponent();
		}
	}
}
