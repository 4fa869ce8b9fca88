/*
 * Builds, in code, the row template for the page's list of accounts linked to the user. Each row
 * shows a two-column grid, with the status text stacked on the left and an unlink button on the
 * right, followed by a thin separator. Resources come from FindResource, which checks the page's
 * own dictionary before the application's.
 */
using System;
using System.Reactive.Linq;
using MelvaDex.CommonCode;
using MelvaDex.VelvaRex.MarkupExtensions;
using MelvaDex.VelvaRex.ViewModels;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Views
{
    public partial class LinkedAccountsPage : BasePage
    {
        private DataTemplate CreateLinkedAccountTemplate()
        {
            // The factory runs once for each row the list creates, so every row gets its own
            // controls and its own bindings to that row's item.
            return new DataTemplate(() =>
            {
                // The size is read once per row and shared by all three text labels.
                double smallFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

                // The star column takes the rest of the width for the text. The auto column is
                // sized to the button.
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                var linkedByLabel = new Label
                {
                    FontSize = smallFontSize,
                    TextColor = FindResource<Color>("fgDefaultLabelColor")
                };
                linkedByLabel.SetBinding(Label.TextProperty, new Binding("LinkedByFullName"));
                Grid.SetColumn(linkedByLabel, 0);
                Grid.SetRow(linkedByLabel, 0);
                grid.Children.Add(linkedByLabel);

                var linkedOnSpan = new Span
                {
                    Text = Translate("LinkedOnSpan")
                };
                var linkedDateSpan = new Span();
                // The nested path reads the DateTime member of the item's LinkedDateTime and
                // formats it through the DateTimeConverter resource. It is the second span, after
                // the translated prefix.
                linkedDateSpan.SetBinding(Span.TextProperty, new Binding("LinkedDateTime.DateTime",
                    converter: FindResource<IValueConverter>("DateTimeConverter")));

                var linkedOnLabel = new Label
                {
                    FontSize = smallFontSize,
                    TextColor = FindResource<Color>("fgDefaultLabelColor"),
                    FormattedText = new FormattedString
                    {
                        Spans = { linkedOnSpan, linkedDateSpan }
                    }
                };
                Grid.SetColumn(linkedOnLabel, 0);
                Grid.SetRow(linkedOnLabel, 1);
                grid.Children.Add(linkedOnLabel);

                var verifiedLabel = new Label
                {
                    FontSize = smallFontSize,
                    TextColor = FindResource<Color>("fgLinkedAccountVerifiedColor"),
                    Text = Translate("LinkVerifiedLabel")
                };
                // The label shows only while the item's IsVerified is true.
                verifiedLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVerified"));
                Grid.SetColumn(verifiedLabel, 0);
                Grid.SetRow(verifiedLabel, 2);
                grid.Children.Add(verifiedLabel);

                var pendingVerificationLabel = new Label
                {
                    FontSize = smallFontSize,
                    TextColor = FindResource<Color>("fgLinkedAccountPendingVerificationColor"),
                    Text = Translate("LinkPendingVerificationLabel")
                };
                // This label sits in the same cell as verifiedLabel. Its visibility comes from
                // IsVerified passed through the InvertBooleanConverter resource.
                pendingVerificationLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVerified",
                    converter: FindResource<IValueConverter>("InvertBooleanConverter")));
                Grid.SetColumn(pendingVerificationLabel, 0);
                Grid.SetRow(pendingVerificationLabel, 2);
                grid.Children.Add(pendingVerificationLabel);

                var unlinkButton = new Button
                {
                    Style = FindResource<Style>("DafButtonStyle"),
                    Padding = new Thickness(10, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Text = Translate("UnlinkAccountBtn")
                };
                // Inside the template, BindingContext is the row item. The command is therefore
                // taken from the BindingContext of xMyLinkedAccountsStackLayout instead.
                unlinkButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.UnlinkFromThirdPartyAccountCommand",
                    source: xMyLinkedAccountsStackLayout));
                // The path "." passes the whole row item as the parameter, so the command knows
                // which link to remove.
                unlinkButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                Grid.SetColumn(unlinkButton, 1);
                // Spanning all three rows, together with centred options, keeps the button
                // vertically centred beside the text.
                Grid.SetRowSpan(unlinkButton, 3);
                grid.Children.Add(unlinkButton);

                var separator = new BoxView
                {
                    Margin = new Thickness(0, 0, 0, 12),
                    HorizontalOptions = LayoutOptions.Fill,
                    HeightRequest = 1,
                    Opacity = 0.3,
                    BackgroundColor = FindResource<Color>("fgLinkBreakBoxViewColor")
                };

                // The separator sits outside the grid so it runs under both columns. Its bottom
                // margin of 12 spaces the rows apart.
                var stackLayout = new StackLayout();
                stackLayout.Children.Add(grid);
                stackLayout.Children.Add(separator);
                return stackLayout;
            });
        }

        /// <summary>
        /// A key found in the page's Resources takes precedence. Otherwise the application's
        /// dictionary indexer is used, and it fails if the key is absent there too. The cast fails
        /// if the stored value is not a T.
        /// </summary>
        private T FindResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }
    }
}
