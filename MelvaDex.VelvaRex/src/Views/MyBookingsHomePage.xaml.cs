/*
 * Sets up a horizontal carousel that snaps one centered item per swipe, and re-lays out the root
 * and menu grids on every page size change. Two click handlers scroll the carousel one step left
 * or right from the SelectedPosition held by the page's MyBookingsHomePageViewModel binding
 * context.
 */
using Xamarin.Forms;
using System;

using MelvaDex.VelvaRex.ViewModels;

namespace MelvaDex.VelvaRex.Views
{
    public partial class MyBookingsHomePage : ContentPage
    {
        const int MaxMobileLandscapeMenuItemsGridWidth = 500;
        const int MaxUWPLandscapeMenuItemsGridWidth = 500;


        public MyBookingsHomePage()
        {
            this.InitializeComponent();

            this.SizeChanged += OnSizeChanged;

            double itemSpacing = 60;
            // Android gets no gap between carousel items; other platforms get 60 units.
            if (Device.RuntimePlatform == Device.Android)
            {
                itemSpacing = 0;
            }

            xCarouselViewCtrl.ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal)
            {
                ItemSpacing = itemSpacing,
                SnapPointsAlignment = SnapPointsAlignment.Center,
                SnapPointsType = SnapPointsType.MandatorySingle
            };
        }


        private void OnSizeChanged(object sender, EventArgs e)
        {
            // The root grid takes the larger of the menu container's height and the page's height,
            // so a menu taller than the page still fits; for example, a 750-tall menu on a
            // 600-tall page gives a 750 root, while its width always follows the page.
            double menuItemContainerGridHeight = this.xMenuContainerGrid.Height;
            if (menuItemContainerGridHeight > this.Height)
            {
                xRootGrid.HeightRequest = menuItemContainerGridHeight;
                xRootGrid.WidthRequest = this.Width;
            }
            else
            {
                xRootGrid.HeightRequest = this.Height;
                xRootGrid.WidthRequest = this.Width;
            }

            // Landscape caps the menu grid at 500 on every platform and centers it; portrait
            // stretches it to the page width.
            if (this.Height < this.Width)
            {
                if (Device.RuntimePlatform == Device.UWP)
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


        void xScrollLeftCommand_Clicked(object sender, EventArgs e)
        {
            MyBookingsHomePageViewModel vm = this.BindingContext as MyBookingsHomePageViewModel;
            // Scrolls with animation to the index one below the view model's current position; the
            // right button does the same with one above.
            this.xCarouselViewCtrl.ScrollTo(vm.SelectedPosition - 1, animate: true);
        }


        void xScrollRightCommand_Clicked(object sender, EventArgs e)
        {
            MyBookingsHomePageViewModel vm = this.BindingContext as MyBookingsHomePageViewModel;
            this.xCarouselViewCtrl.ScrollTo(vm.SelectedPosition + 1, animate: true);
        }
    }
}
