/*
 * Keeps the hotel page's buttons at a shared width and fits its menu grid to the orientation, both
 * each time the page size changes. The view model receives as text the larger of the phone
 * button's width and that of either the comments button, when it is visible, or the map button.
 */
namespace MelvaDex.VelvaRex.Views.MyBookingDetails.FullItinerary
{
	using System;
	using System.Runtime.CompilerServices;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[global::Xamarin.Forms.Xaml.XamlFilePathAttribute(@"Views\MyBookingDetails\FullItinerary\HotelDetailsPage.xaml")]
	public class HotelDetailsPage : BasePage
	{
		private const int MaxMobileLandscapeMenuItemsGridWidth = 500;
		private const int MaxUWPLandscapeMenuItemsGridWidth = 500;

		#pragma warning disable 1591, 3021
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private global::Xamarin.Forms.Button xHotelPhoneBtn;

		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private global::Xamarin.Forms.Button xHotelMapBtn;

		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private global::Xamarin.Forms.Button xHotelCommentsBtn;

		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private global::Xamarin.Forms.Grid xMenuItemsGrid;

		#pragma warning restore 1591

		public HotelDetailsPage()
		{
			InitializeComponent();
			SizeChanged += OnSizeChanged;
		}

		private void OnSizeChanged(object sender, EventArgs e)
		{
			// The view model is read here with no null check, so BindingContext must already be a
			// HotelDetailsPageViewModel when the size changes.
			var viewModel = (BindingContext as ViewModels.MyBookingDetails.FullItinerary.HotelDetailsPageViewModel);
			if (xHotelCommentsBtn.IsVisible)
			{
				// Ties go to the phone button; with comments at 120 and phone at 100 the view
				// model gets "120".
				if (xHotelCommentsBtn.Width > xHotelPhoneBtn.Width)
				{
					viewModel.HotelButtonsWidth = xHotelCommentsBtn.Width.ToString();
				}
				else
				{
					viewModel.HotelButtonsWidth = xHotelPhoneBtn?.Width.ToString();
				}
			}
			else
			{
				if (xHotelMapBtn.Width > xHotelPhoneBtn.Width)
				{
					viewModel.HotelButtonsWidth = xHotelMapBtn.Width.ToString();
				}
				else
				{
					viewModel.HotelButtonsWidth = xHotelPhoneBtn?.Width.ToString();
				}
			}

			// Landscape caps the grid at 500 and centres it; portrait or a square page fills the
			// page width.
			if (this.Height < this.Width)
			{
				if (Device.RuntimePlatform == "UWP")
				{
					xMenuItemsGrid.WidthRequest = MaxUWPLandscapeMenuItemsGridWidth;
				}
				else
				{
					xMenuItemsGrid.WidthRequest = MaxMobileLandscapeMenuItemsGridWidth;
				}
				xMenuItemsGrid.HorizontalOptions = LayoutOptions.Center;
			}
			else
			{
				xMenuItemsGrid.WidthRequest = this.Width;
				xMenuItemsGrid.HorizontalOptions = LayoutOptions.Fill;
			}
		}

		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private void InitializeComponent()
		{
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(HotelDetailsPage));
			xHotelPhoneBtn = this.FindByName<global::Xamarin.Forms.Button>("xHotelPhoneBtn");
			xHotelMapBtn = this.FindByName<global::Xamarin.Forms.Button>("xHotelMapBtn");
			xHotelCommentsBtn = this.FindByName<global::Xamarin.Forms.Button>("xHotelCommentsBtn");
			xMenuItemsGrid = this.FindByName<global::Xamarin.Forms.Grid>("xMenuItemsGrid");
		}
	}
}
