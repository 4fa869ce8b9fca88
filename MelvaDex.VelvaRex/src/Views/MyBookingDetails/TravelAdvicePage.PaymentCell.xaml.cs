/*
 * Builds in code one list row for a payment, using a two-column grid. The left column shows the
 * bound description and a card number. The right column shows "Payment " followed by the date,
 * with the amount below it. A thin line spans both columns underneath. Every value comes from
 * bindings on the cell's binding context (DateObj, Amount, Description, CardNumber, IsLast).
 * Styles, fonts, colours and converters are read from Application.Current.Resources by key, so
 * those keys must be present when the cell is built.
 */
using System;
using MelvaDex.CommonCode.CustomControls;
using MelvaDex.CommonCode.Models.MyBookingDetails;
using MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Views.MyBookingDetails
{
    public partial class TravelAdvicePage : BasePage
    {
        /// <summary>
        /// Builds a new cell and control tree on every call, so no two rows share controls; only
        /// the application resources are common to them.
        /// </summary>
        private ViewCell CreatePaymentCell()
        {
            var _viewCell = new ViewCell();
    
            // Column 0 ("*") takes whatever width is left and column 1 ("Auto") sizes to its
            // content, so the date and amount keep their full width while the description gives
            // way. Row 0 holds the content and row 1 holds the divider.
            var _grid = new Grid
            {
                ColumnSpacing = 4,
                Margin = new Thickness(0, 0, 0, 4),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                    new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                }
            };
            


            var _stackLayoutPaymentDate = new StackLayout { Spacing = 0 };
            Grid.SetColumn(_stackLayoutPaymentDate, 1);
            Grid.SetRow(_stackLayoutPaymentDate, 0);
            var _spanPaymentDate = new Span();
            // DateObj goes through the shorthand date converter, and this span sits after the
            // fixed "Payment " span, so the label reads "Payment " plus the formatted date.
            _spanPaymentDate.SetBinding(Span.TextProperty, new Binding("DateObj", converter:
                    (IValueConverter)Application.Current.Resources["DateConverterInShorthandForm"]));
            _stackLayoutPaymentDate.Children.Add(new ScaledLabel
            {
                HorizontalOptions = LayoutOptions.End,
                Style = (Style)Application.Current.Resources["DafPriceSummaryLabelStyleB"],
                NamedFontSize = NamedSize.Micro,
                FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        new Span() { Text = "Payment " },
                        _spanPaymentDate
                    }
                }
            });
            
         


            var _labelAmount = new ScaledLabel
            {
                HorizontalOptions = LayoutOptions.End,
                Style = (Style) Application.Current.Resources["DafPriceSummaryLabelStyleB"],
                FontFamily = (string) Application.Current.Resources["OverpassMonoBoldFont"],
                FontAttributes = FontAttributes.Bold
            };
            // Amount is turned into text by MoneyWithNegativeValuesConverter, with xBasePage
            // passed as the converter parameter.
            _labelAmount.SetBinding(Label.TextProperty, new Binding("Amount",
                converter: (IValueConverter) Application.Current.Resources["MoneyWithNegativeValuesConverter"],
                converterParameter: xBasePage));
            // The amount is added below the date in the same right-hand stack.
            _stackLayoutPaymentDate.Children.Add(_labelAmount);

            _grid.Children.Add(_stackLayoutPaymentDate);


            
            // The description stack sits in column 0 of row 0, beside the right-hand stack.
            var _stackLayoutDescription = new StackLayout {Spacing = 0};
            Grid.SetColumn(_stackLayoutDescription, 0);
            Grid.SetRow(_stackLayoutDescription, 0);
            var _labelDescription = new ScaledLabel
            {
                Style = (Style)Application.Current.Resources["DafPriceSummaryLabelStyleB"],
                NamedFontSize = NamedSize.Micro
            };
            _labelDescription.SetBinding(Label.TextProperty, new Binding("Description"));
            _stackLayoutDescription.Children.Add(_labelDescription);
            
            // HeadTruncation cuts text from the start, so a card number too long for the column
            // keeps its final characters visible.
            var _labelCardNumber = new ScaledLabel
            {
                Style = (Style) Application.Current.Resources["DafPriceSummaryLabelStyleB"],
                FontFamily = (string) Application.Current.Resources["OverpassMonoBoldFont"],
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.HeadTruncation
            };
            _labelCardNumber.SetBinding(Label.TextProperty, new Binding("CardNumber"));
            // Visibility follows the same CardNumber value through NullToNotVisibleConverter, so
            // this line can drop out of the stack instead of leaving an empty label.
            _labelCardNumber.SetBinding(VisualElement.IsVisibleProperty, new Binding("CardNumber") { Converter = (IValueConverter)Application.Current.Resources["NullToNotVisibleConverter"]});
            _stackLayoutDescription.Children.Add(_labelCardNumber);
            
            _grid.Children.Add(_stackLayoutDescription);
            
            
            var _boxViewLinkLine = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = (Color) Application.Current.Resources["fgLinkBreakBoxViewColor"],
                Opacity = 0.3
            };
            // The divider spans both columns in row 1, running under the whole row.
            Grid.SetColumnSpan(_boxViewLinkLine, 2);
            Grid.SetRow(_boxViewLinkLine, 1);
            // IsVisible is bound to IsLast through InvertBooleanConverter, so the divider follows
            // the inverse of that flag.
            _boxViewLinkLine.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLast", converter: (IValueConverter) Application.Current.Resources["InvertBooleanConverter"]));
            
            _grid.Children.Add(_boxViewLinkLine);
            


            
            // The grid becomes the cell's view, and all the bindings above resolve against
            // whatever binding context the cell later receives.
            _viewCell.View = _grid;

            return _viewCell;
        }
    }
}
