/*
 * Builds list cells that each stack a bold country name above an HTML-rendered description, bound
 * to the item's Country and Description properties. Both template builders produce the same
 * two-label layout, and every style is looked up by key through FindTravelAdviceStyle.
 */
using MelvaDex.CommonCode.CustomControls;
using Xamarin.Forms;

namespace MelvaDex.VelvaRex.Views.MyBookingDetails
{
	public partial class TravelAdvicePage : BasePage
	{
		private ViewCell LoadTravelAdviceTemplate()
		{
			var countryLabel = new ScaledLabel
			{
				Style = FindTravelAdviceStyle("SymerioTravelAdviceLabelStyleB"),
				FontAttributes = FontAttributes.Bold
			};
			// The path is resolved against the cell's BindingContext, which is the list item the
			// cell displays.
			countryLabel.SetBinding(Label.TextProperty, "Country");

			var descriptionLabel = new ScaledHtmlLabel
			{
				Style = FindTravelAdviceStyle("SymerioTravelAdviceScaledHtmlLabelStyle")
			};
			descriptionLabel.SetBinding(Label.TextProperty, "Description");

			var layout = new StackLayout();
			layout.Children.Add(countryLabel);
			layout.Children.Add(descriptionLabel);

			return new ViewCell { View = layout };
		}

		private ViewCell LoadSecondTravelAdviceTemplate()
		{
			var countryLabel = new ScaledLabel
			{
				Style = FindTravelAdviceStyle("SymerioTravelAdviceLabelStyleB"),
				FontAttributes = FontAttributes.Bold
			};
			countryLabel.SetBinding(Label.TextProperty, "Country");

			var descriptionLabel = new ScaledHtmlLabel
			{
				Style = FindTravelAdviceStyle("SymerioTravelAdviceScaledHtmlLabelStyle")
			};
			descriptionLabel.SetBinding(Label.TextProperty, "Description");

			var layout = new StackLayout();
			layout.Children.Add(countryLabel);
			layout.Children.Add(descriptionLabel);

			return new ViewCell { View = layout };
		}

		private Style FindTravelAdviceStyle(string key)
		{
			// Page resources are checked before application resources; a key found here whose
			// value is not a Style returns null instead of falling back to the application.
			if (Resources != null && Resources.TryGetValue(key, out var pageValue))
				return pageValue as Style;

			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
				return appValue as Style;

			// A null result leaves the label with no explicit style.
			return null;
		}
	}
}
