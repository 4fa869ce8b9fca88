/*
 * Builds the item template for miscellaneous travel-advice entries: each item becomes a list cell
 * holding three stacked labels that show its description, itinerary notes and additional info. The
 * notes and info labels take their visibility from a converter in the page's resources, so they
 * can be hidden per item.
 */
using MelvaDex.CommonCode.CustomControls;
using Xamarin.Forms;

#nullable disable
namespace MelvaDex.VelvaRex.Views.MyBookingDetails
{
  public partial class TravelAdvicePage : BasePage
  {
    private DataTemplate CreateMiscellaneousItemTemplate()
    {
      // The factory runs once per item, so every cell gets its own labels; the styles and
      // converters are looked up in the page resources each time.
      return new DataTemplate(() =>
      {
        ScaledLabel descriptionLabel = new ScaledLabel
        {
          Style = (Style)this.GetStaticResource("SymerioPriceSummaryLabelStyleB")
        };
        descriptionLabel.SetBinding(Label.TextProperty, "Description");

        ScaledLabel itineraryNotesLabel = new ScaledLabel
        {
          Style = (Style)this.GetStaticResource("SymerioPriceSummaryLabelStyleB")
        };
        // This is set as a local value, so it overrides any font size from the shared style.
        itineraryNotesLabel.SetValue(ScaledLabel.NamedFontSizeProperty, NamedSize.Micro);
        itineraryNotesLabel.SetBinding(Label.TextProperty, "FormattedItineraryNotes");
        // Visibility depends on the raw ItineraryNotes value, not on the formatted text the label
        // shows.
        itineraryNotesLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ItineraryNotes")
        {
          Converter = (IValueConverter)this.GetStaticResource("NullToNotVisibleConverter")
        });

        ScaledLabel additionalInfoLabel = new ScaledLabel
        {
          Style = (Style)this.GetStaticResource("SymerioPriceSummaryLabelStyleB")
        };
        additionalInfoLabel.SetBinding(Label.TextProperty, "AdditionalInfo");
        additionalInfoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("AdditionalInfo")
        {
          Converter = (IValueConverter)this.GetStaticResource("NullToNotVisibleConverter")
        });

        // The 4-unit bottom margin spaces consecutive cells apart.
        StackLayout stackLayout = new StackLayout
        {
          Margin = new Thickness(0.0, 0.0, 0.0, 4.0)
        };
        stackLayout.Children.Add(descriptionLabel);
        stackLayout.Children.Add(itineraryNotesLabel);
        stackLayout.Children.Add(additionalInfoLabel);

        return new ViewCell
        {
          View = stackLayout
        };
      });
    }
  }
}
