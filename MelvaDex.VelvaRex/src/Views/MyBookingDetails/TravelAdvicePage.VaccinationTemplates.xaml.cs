/*
 * Builds, in code, the item layout for the travel advice list, one entry per country. The country
 * template stacks a bold country name and the mandatory and recommended vaccination descriptions.
 * It then adds a repeater of certificate vaccination strings, whose rows come from the certificate
 * template, and finally a single certificate description label. Both templates share one label
 * style and return a ViewCell, and every optional row passes through the same resource converter
 * for visibility.
 */
using MelvaDex.CommonCode.CustomControls;

using Prism.Navigation;


using Xamarin.CommunityToolkit.UI.Views;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Views.MyBookingDetails
{
	public partial class TravelAdvicePage : BasePage
	{
		#region Methods

		#region Navigation methods

		/// <summary>
		/// Returns a fixed screen name for analytics, regardless of page state.
		/// </summary>
		public string GetNameOfPageForAnalytics()
		{
			return "travel_advice_tab_itinerary_booking_detail";
		}

		#endregion
		#endregion

		#region Templates

		private sealed partial class CountryTravelAdviceTemplate
		{
			internal object LoadDataTemplate()
			{
				// Both resources are looked up by key on each call, so the keys must exist in the
				// application resources before a template is built.
				var labelStyle = (Style)Application.Current.Resources["DafTravelAdviceLabelStyleB"];
				var nullToNotVisibleConverter = (IValueConverter)Application.Current.Resources["NullToNotVisibleConverter"];

				var stackLayout = new StackLayout();

				var countryLabel = new ScaledLabel
				{
					Style = labelStyle,
					FontAttributes = FontAttributes.Bold
				};
				countryLabel.SetBinding(Label.TextProperty, "Country");
				stackLayout.Children.Add(countryLabel);

				var mandatoryVaccinationLabel = new ScaledLabel
				{
					Margin = new Thickness(0, 0, 0, 5),
					Style = labelStyle
				};
				mandatoryVaccinationLabel.SetBinding(Label.TextProperty, "MandatoryVaccinationDescription");
				// Visibility binds to the same property through the converter, so the row's
				// presence depends on the value itself and not on the text shown.
				mandatoryVaccinationLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("MandatoryVaccinationDescription", converter: nullToNotVisibleConverter));
				stackLayout.Children.Add(mandatoryVaccinationLabel);

				var recommendedVaccinationLabel = new ScaledLabel
				{
					Margin = new Thickness(0, 0, 0, 5),
					Style = labelStyle
				};
				recommendedVaccinationLabel.SetBinding(Label.TextProperty, "RecommendedVaccinationDescription");
				recommendedVaccinationLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("RecommendedVaccinationDescription", converter: nullToNotVisibleConverter));
				stackLayout.Children.Add(recommendedVaccinationLabel);

				var certificateVaccinationsView = new RepeaterView<string>();
				certificateVaccinationsView.SetBinding(RepeaterView<string>.ItemsSourceProperty, "CertificateVaccinationDescriptions");
				certificateVaccinationsView.SetBinding(VisualElement.IsVisibleProperty, new Binding("CertificateVaccinationDescriptions", converter: nullToNotVisibleConverter));
				// The delegate of one CertificateVaccinationTemplate instance is handed to
				// DataTemplate, which calls it to build each row's view.
				certificateVaccinationsView.SetValue(RepeaterView<string>.ItemTemplateProperty, new DataTemplate(new CertificateVaccinationTemplate().LoadDataTemplate));
				stackLayout.Children.Add(certificateVaccinationsView);

				var certificateVaccinationLabel = new ScaledLabel
				{
					Margin = new Thickness(0, 0, 0, 5),
					Style = labelStyle
				};
				certificateVaccinationLabel.SetBinding(Label.TextProperty, "CertificateVaccinationDescription");
				certificateVaccinationLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("CertificateVaccinationDescription", converter: nullToNotVisibleConverter));
				stackLayout.Children.Add(certificateVaccinationLabel);

				return new ViewCell
				{
					View = stackLayout
				};
			}
		}

		private sealed class CertificateVaccinationTemplate
		{
			/// <summary>
			/// Builds one row per certificate vaccination; the item is the description text itself.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var certificateVaccinationLabel = new ScaledLabel
				{
					Margin = new Thickness(0, 0, 0, 5),
					Style = (Style)Application.Current.Resources["DafTravelAdviceLabelStyleB"]
				};
				// The "." path binds the text to the binding context itself, which here is the
				// plain description string.
				certificateVaccinationLabel.SetBinding(Label.TextProperty, ".");

				return new ViewCell
				{
					View = certificateVaccinationLabel
				};
			}
		}

		#endregion
	}
}
