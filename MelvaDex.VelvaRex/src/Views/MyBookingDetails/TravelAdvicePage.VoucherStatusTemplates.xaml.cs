/*
 * Builds in code the row templates for the voucher and status lists on the travel advice page,
 * with label styles looked up first in page resources and then in application resources. Each
 * voucher row shows a bullet and a tappable name, and a tap runs the VoucherCommand of the element
 * named xVouchersExpander, passing that row's item.
 */
using MelvaDex.CommonCode.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Views.MyBookingDetails {

    public partial class TravelAdvicePage : BasePage
    {
        private DataTemplate CreateVoucherItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { Margin = new Thickness(0, 0, 0, 12) };
                // The auto column fits the bullet glyph, and the star column gives the name the
                // remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var bulletLabel = new ScaledLabel
                {
                    Style = FindStyle("DafTravelAdviceLabelStyleB"),
                    FontAttributes = FontAttributes.Bold,
                    Text = "•"
                };
                Grid.SetColumn(bulletLabel, 0);
                grid.Children.Add(bulletLabel);

                var nameLabel = new ScaledLabel { Style = FindStyle("DafScaledLabelAsLinkStyle2") };
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, "Name");

                var tapGesture = new TapGestureRecognizer();
                // The command comes from the expander's binding context rather than the row's,
                // because each row is bound to a single voucher item; the "." binding passes that
                // whole item as the parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.VoucherCommand", source: this.FindByName<Element>("xVouchersExpander")));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                nameLabel.GestureRecognizers.Add(tapGesture);
                grid.Children.Add(nameLabel);

                return new ViewCell { View = grid };
            });
        }

        private DataTemplate CreateStatusItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var statusLabel = new ScaledLabel { Style = FindStyle("DafTravelAdviceLabelStyleB") };
                statusLabel.SetBinding(Label.TextProperty, "StatusDescription");

                return new ViewCell { View = statusLabel };
            });
        }

        private Style FindStyle(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return (Style)value;

            // If the key is in neither dictionary, value is null and the method returns null, so
            // the label keeps no style.
            Application.Current.Resources.TryGetValue(key, out value);
            return (Style)value;
        }
    }
}
