/*
 * Loads the car hire details layout from its markup into this page at run time, then looks up the
 * menu items grid by name.
 */
namespace MelvaDex.VelvaRex.Views.MyBookingDetails.FullItinerary
{
	using System.Runtime.CompilerServices;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	
	
	public partial class CarHireDetailsPage : MelvaDex.VelvaRex.Views.BasePage
	{
		
		private void __InitComponentRuntime()
		{
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(CarHireDetailsPage));			
			xMenuItemsGrid = this.FindByName<global::Xamarin.Forms.Grid>("xMenuItemsGrid");
		}
	}
}
