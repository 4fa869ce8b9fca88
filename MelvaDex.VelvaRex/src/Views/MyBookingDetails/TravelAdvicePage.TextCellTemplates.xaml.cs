/*
 * Builds two list cell templates for the travel advice page, each a ViewCell holding a StackLayout
 * with one styled label. The first shows each item itself as scaled text. The second shows an
 * item's Description through an HTML-capable label. Styles are looked up by key with FindStyle.
 */
using System.ComponentModel;
using MelvaDex.CommonCode.CustomControls;
using MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Views.MyBookingDetails
{
    public partial class TravelAdvicePage : BasePage
    {
        private DataTemplate CreateAdviceTextCellTemplate()
        {
            // The factory lambda runs for each cell the list creates, so no label or layout is
            // shared between rows.
            return new DataTemplate(() =>
            {
                var label = new ScaledLabel
                {
                    Margin = new Thickness(0, 0, 0, 5),
                    Style = FindStyle("DafTravelAdviceLabelStyleB")
                };
                // Binding path "." binds the whole item rather than a property of it.
                label.SetBinding(Label.TextProperty, new Binding("."));

                var layout = new StackLayout();
                layout.Children.Add(label);

                return new ViewCell { View = layout };
            });
        }

        private DataTemplate CreateDescriptionCellTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new ScaledHtmlLabel
                {
                    Style = FindStyle("DafTravelAdviceScaledHtmlLabelStyle")
                };
                // Binds by property path, so each item must expose Description for the label to
                // show text.
                label.SetBinding(Label.TextProperty, "Description");

                // Spacing sits on the layout here (4), while the first template puts its 5 on the
                // label.
                var layout = new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 4)
                };
                layout.Children.Add(label);

                return new ViewCell { View = layout };
            });
        }
    }
}
