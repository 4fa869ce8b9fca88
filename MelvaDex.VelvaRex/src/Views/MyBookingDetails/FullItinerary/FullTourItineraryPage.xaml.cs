/*
 * Keeps a scrolling list of tour days and the view model's selected day in step in both
 * directions: scrolling selects the centred day, and selecting a day scrolls it to the centre.
 * Each side sets a flag before it changes the other, so the event that change raises is recognised
 * and swallowed once instead of bouncing back. Separate launch flags cover the first appearance,
 * which picks the first day that is not a non-tour day. Non-tour days can't stay selected, and on
 * resize the menu grid is capped and centred in landscape but stretched in portrait.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using MelvaDex.CommonCode.Models.MyBookingDetails;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;

namespace MelvaDex.VelvaRex.Views.MyBookingDetails.FullItinerary
{
	[global::Xamarin.Forms.Xaml.XamlFilePathAttribute(@"Views\MyBookingDetails\FullItinerary\FullTourItineraryPage.xaml")]
	public class FullTourItineraryPage : BasePage
	{
		private const int MaxMobileLandscapeMenuItemsGridWidth = 500;
		private const int MaxUWPLandscapeMenuItemsGridWidth = 500;

		/// <summary>
		/// Set while a scroll-driven selection is pushed to the view model; OnSelectionChanged
		/// clears it on the echo it suppresses.
		/// </summary>
		private bool m_changeSelectionProgrammically;
		private bool m_scrollProgrammically;
		private bool m_changeSelectionProgrammicallyFromLaunch;
		private bool m_scrollProgrammicallyFromLaunch;
		/// <summary>
		/// Guards OnAppearing so the launch selection and scroll happen only on the first
		/// appearance, not on later ones.
		/// </summary>
		private bool m_hasInitialized;

		#pragma warning disable 1591, 3021
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private global::Xamarin.Forms.CollectionView xTourItineraryDayCollection;

		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private global::MelvaDex.CommonCode.CustomControls.ScaledLabel xTourDayDateLabel;

		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private global::Xamarin.Forms.Grid xMenuItemsGrid;

		#pragma warning restore 1591

		public FullTourItineraryPage()
        {
            InitializeComponent();

			xTourItineraryDayCollection.Scrolled += OnScrolled;
			xTourItineraryDayCollection.SelectionChanged += OnSelectionChanged;
			SizeChanged += OnSizeChanged;
        }

		protected override void OnAppearing()
		{
			if (m_hasInitialized)
			{
				return;
			}

			m_hasInitialized = true;
			if (xTourItineraryDayCollection.ItemsSource is System.Collections.ObjectModel.ObservableCollection<Day> days)
			{
				Day selectedDay = days.FirstOrDefault(day => !day.IsNonTourDay);
				if (selectedDay != null)
				{
					var viewModel = (BindingContext as ViewModels.MyBookingDetails.FullItinerary.FullTourItineraryPageViewModel);

					m_changeSelectionProgrammicallyFromLaunch = true;
					viewModel.SelectedTourDay = selectedDay;

					// Set before ScrollTo so OnScrolled ignores the first scroll event instead of
					// reselecting from its centre index.
					m_scrollProgrammicallyFromLaunch = true;
					xTourItineraryDayCollection.ScrollTo(selectedDay, position: ScrollToPosition.Center);
				}
			}

			base.OnAppearing();
		}

		private void OnScrolled(object sender, ItemsViewScrolledEventArgs e)
		{
			if (m_scrollProgrammicallyFromLaunch)
			{
				m_scrollProgrammicallyFromLaunch = false;
				return;
			}

			if (m_scrollProgrammically)
			{
				m_scrollProgrammically = false;
				return;
			}
			
			var viewModel = (BindingContext as ViewModels.MyBookingDetails.FullItinerary.FullTourItineraryPageViewModel);

			m_changeSelectionProgrammically = true;
			// Relies on TourItineraryDays sharing order with the collection's items: a centre
			// index of 3 selects TourItineraryDays[3].
			viewModel.SelectedTourDay = viewModel.TourItineraryDays[e.CenterItemIndex];
			m_changeSelectionProgrammically = false;
		}

		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var viewModel = (BindingContext as ViewModels.MyBookingDetails.FullItinerary.FullTourItineraryPageViewModel);
			// A non-tour day is put back to the previous selection, or null when there was none;
			// this check comes before the flags so it applies to any selection source.
			if (viewModel != null && viewModel.SelectedTourDay?.IsNonTourDay == true)
			{
				viewModel.SelectedTourDay = e.PreviousSelection.FirstOrDefault() as Day;
				return;
			}

			if (m_changeSelectionProgrammicallyFromLaunch)
			{
				m_changeSelectionProgrammicallyFromLaunch = false;
				return;
			}

			if (m_changeSelectionProgrammically)
			{
				m_changeSelectionProgrammically = false;
				return;
			}

			var day = e.CurrentSelection.FirstOrDefault() as Day;

			// Stops OnScrolled from turning this scroll into another selection change.
			// OnScrolled clears the flag when the resulting scroll event arrives.
			m_scrollProgrammically = true;
			xTourItineraryDayCollection.ScrollTo(day, position: ScrollToPosition.Center, animate: false);
		}

		private void OnTourItineraryDaysListViewItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (e.Item == null)
			{
				return;
			}
			
			((ListView)sender).SelectedItem = null;
		}

		private void OnSizeChanged(object sender, EventArgs e)
		{
			// Height less than Width means landscape; an 800x400 page gives a 500-wide centred
			// grid, while 400x800 or a square page stretches it to the full width.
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
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(FullTourItineraryPage));
			xTourItineraryDayCollection = this.FindByName<global::Xamarin.Forms.CollectionView>("xTourItineraryDayCollection");
			xTourDayDateLabel = this.FindByName<global::MelvaDex.CommonCode.CustomControls.ScaledLabel>("xTourDayDateLabel");
			xMenuItemsGrid = this.FindByName<global::Xamarin.Forms.Grid>("xMenuItemsGrid");
		}
	}
}
