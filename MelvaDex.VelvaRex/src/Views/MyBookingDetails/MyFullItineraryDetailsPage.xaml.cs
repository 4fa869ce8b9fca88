/*
 * Code-behind for an itinerary details page. It clears the list's selection after each tap,
 * records the list's scroll offset, and re-lays out the menu on every page size change. The size
 * handler uses the view model's IsAndroidPAndAbove flag to choose between two grids. It copies
 * that grid's height into the view model as text, then caps and centers the grid in landscape or
 * stretches it to the page width in portrait.
 */
using System;

using Prism.Services.Dialogs;

using Xamarin.Forms;

using MelvaDex.VelvaRex.ViewModels;


namespace MelvaDex.VelvaRex.Views.MyBookingDetails
{
    public partial class MyFullItineraryDetailsPage : BasePage
    {
        /// <summary>
        /// Landscape width cap, in device-independent units, for the menu grid off UWP; on an
        /// 800-wide landscape page a centered 400 grid leaves 200 on each side.
        /// </summary>
        const int MaxMobileLandscapeMenuItemsGridWidth = 400;
        const int MaxUWPLandscapeMenuItemsGridWidth = 400;


        /// <summary>
        /// Last vertical offset reported by the list's Scrolled event; it stays 0 until the list
        /// first scrolls.
        /// </summary>
        private double m_currentScrollYPosition = 0.0;


        public MyFullItineraryDetailsPage()
        {
            this.InitializeComponent();

            this.xOrderedItineraryProductsListView.ItemTapped += OnOrderedItineraryProductsListViewItemTapped;

            if (Device.RuntimePlatform == Device.UWP)
            {
                this.xOrderedItineraryProductsListView.Effects.Add(Effect.Resolve("CyvoTec.NoSelectionEffect"));
            }

            this.xOrderedItineraryProductsListView.Scrolled += OnScrolled;
            this.SizeChanged += OnSizeChanged;
        }


        private void OnScrolled(object sender, ScrolledEventArgs e)
        {
            this.m_currentScrollYPosition = e.ScrollY;
        }


        private void OnOrderedItineraryProductsListViewItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A tap with no item leaves the selection alone; otherwise clearing SelectedItem keeps
            // the tapped row from staying highlighted.
            if (e.Item == null)
            {
                return;
            }

            // Manually reset the selected item to null.
            ((ListView)sender).SelectedItem = null;
        }


        private void OnSizeChanged(object sender, EventArgs e)
        {
            // A square page counts as portrait, since only a height strictly below the width means
            // landscape.
            bool landscape = this.Height < this.Width;

            MyFullItineraryDetailsPageViewModel vm = this.BindingContext as MyFullItineraryDetailsPageViewModel;
            if (vm.IsAndroidPAndAbove == true)
            {
                vm.MenuItemsGridHeight = xMenuItemsGrid.Height.ToString();
            }
            else
            {
                vm.MenuItemsGridHeight = xMenuItemsGradientColorGridGrid.Height.ToString();
            }

            if (landscape == true)
            {
                if (Device.RuntimePlatform == Device.UWP)
                {
                    // On UWP the gradient grid's width is capped whatever the flag says, while the
                    // centering below still follows the flag.
                    xMenuItemsGradientColorGridGrid.WidthRequest = MaxUWPLandscapeMenuItemsGridWidth;
                }
                else
                {
                    if (vm.IsAndroidPAndAbove == true)
                    {
                        xMenuItemsGrid.WidthRequest = MaxMobileLandscapeMenuItemsGridWidth;
                    }
                    else
                    {
                        xMenuItemsGradientColorGridGrid.WidthRequest = MaxMobileLandscapeMenuItemsGridWidth;
                    }
                }

                if (vm.IsAndroidPAndAbove == true)
                {
                    xMenuItemsGrid.HorizontalOptions = LayoutOptions.Center;
                }
                else
                {
                    xMenuItemsGradientColorGridGrid.HorizontalOptions = LayoutOptions.Center;
                }
            }
            else
            {
                if (vm.IsAndroidPAndAbove == true)
                {
                    // In portrait the chosen grid spans the full page width, undoing the landscape
                    // cap and centering.
                    xMenuItemsGrid.WidthRequest = this.Width;
                    xMenuItemsGrid.HorizontalOptions = LayoutOptions.Fill;
                }
                else
                {
                    xMenuItemsGradientColorGridGrid.WidthRequest = this.Width;
                    xMenuItemsGradientColorGridGrid.HorizontalOptions = LayoutOptions.Fill;
                }
            }
        }
    }
}
