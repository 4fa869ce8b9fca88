/*
 * Resizes the menu grid whenever the page size changes: in landscape it gets a fixed width and is
 * centred, and in portrait it fills the page width.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Views.MyBookingDetails.FullItinerary
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarHireDetailsPage : BasePage
    {
        private const int MaxMobileLandscapeMenuItemsGridWidth = 500;

        private const int MaxUWPLandscapeMenuItemsGridWidth = 500;

        public CarHireDetailsPage()
        {
            InitializeComponent();
            // Subscribing here reruns the layout on every resize, rotation included.
            this.SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            // A square page counts as portrait, since landscape needs height strictly below width.
            if (this.Height < this.Width)
            {
                // Both branches currently apply 500.
                if (Xamarin.Forms.Device.RuntimePlatform == Device.UWP)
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
                // The grid's width then follows the page width on each resize.
                xMenuItemsGrid.WidthRequest = this.Width;
                xMenuItemsGrid.HorizontalOptions = LayoutOptions.Fill;
            }
        }
    }
}
