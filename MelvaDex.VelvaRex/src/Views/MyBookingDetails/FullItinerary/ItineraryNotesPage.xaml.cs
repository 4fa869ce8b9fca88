/*
 * Shows itinerary notes in a web view and keeps navigation to local file content inside it,
 * handing other links to the view model to open in a browser.
 */
namespace MelvaDex.VelvaRex.Views.MyBookingDetails.FullItinerary
{
	using System;
	using System.Runtime.CompilerServices;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	
	[global::Xamarin.Forms.Xaml.XamlFilePathAttribute(@"Views\MyBookingDetails\FullItinerary\ItineraryNotesPage.xaml")]
	public class ItineraryNotesPage : ContentPage
	{
		
		#pragma warning disable 1591, 3021
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private global::Xamarin.Forms.WebView xItineraryNotesWebView;
		
		#pragma warning restore 1591
		
		public ItineraryNotesPage()
		{
			InitializeComponent();

			xItineraryNotesWebView.Navigating += OnNavigating;
			xItineraryNotesWebView.Navigated += OnNavigated;
		}

		private void OnNavigating(object sender, WebNavigatingEventArgs e)
		{
			var viewModel = (BindingContext as ViewModels.MyBookingDetails.FullItinerary.ItineraryNotesPageViewModel);
			// Any URL not beginning with "file" is cancelled after being passed to
			// OpenBrowserCommand, so the web view never leaves the loaded notes; without a view
			// model the link is just blocked.
			if (!e.Url.StartsWith("file"))
			{
				viewModel?.OpenBrowserCommand.Execute(e.Url);

				e.Cancel = true;
			}
		}

		private void OnNavigated(object sender, WebNavigatedEventArgs e)
		{

		}

		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private void InitializeComponent()
		{
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ItineraryNotesPage));
			xItineraryNotesWebView = this.FindByName<global::Xamarin.Forms.WebView>("xItineraryNotesWebView");
		}
	}
}
