/*
 * Builds a pricing row cell in code, with the item name on the left and its amount on the right,
 * for the travel advice page. Styles, converters and fonts all come from GetStaticResource, which
 * checks the page's own resources before the application's.
 */
using MelvaDex.CommonCode.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Views.MyBookingDetails {
	public partial class TravelAdvicePage : BasePage {

		/// <summary>
		/// Builds one pricing item row in code: the name on the left and the amount on the right. The
		/// two amount labels share one column, and their visibility bindings are driven by the same
		/// "Label" value, so a row shows either the regular or the bold amount.
		/// </summary>
		ViewCell CreatePricingItemCell () {
			var cell = new ViewCell ();
			// Giving the cell its own name scope keeps "xPaymentLabel" registered per cell, so
			// repeated rows do not clash over that name.
			var nameScope = new NameScope ();
			NameScope.SetNameScope (cell, nameScope);

			var grid = new Grid {
				Margin = new Thickness (0, 0, 0, 4),
				ColumnSpacing = 4
			};
			// The star column gives the name all the width left over once the auto column is sized
			// to fit the amount.
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });

			var paymentLabel = new ScaledLabel {
				StyleId = "xPaymentLabel",
				Style = (Style)GetStaticResource ("DafPriceSummaryLabelStyleB"),
				HorizontalOptions = LayoutOptions.Start
			};
			((INameScope)nameScope).RegisterName ("xPaymentLabel", paymentLabel);
			Grid.SetColumn (paymentLabel, 0);
			// Both the font attributes and the text come from the item's "Label" property, which
			// is resolved against the cell's binding context.
			paymentLabel.SetBinding (Label.FontAttributesProperty, new Binding ("Label", converter: (IValueConverter)GetStaticResource ("PaymentLabelToFontAttributesConverter")));
			paymentLabel.SetBinding (Label.TextProperty, new Binding ("Label"));
			grid.Children.Add (paymentLabel);

			var valueLabel = new ScaledLabel {
				Style = (Style)GetStaticResource ("DafPriceSummaryLabelStyleB"),
				HorizontalOptions = LayoutOptions.End,
				FontFamily = (string)GetStaticResource ("OverpassMonoNormalFont")
			};
			Grid.SetColumn (valueLabel, 1);
			// FindByName is called on the page, so the element named "xBasePage" in the page's
			// scope goes to MoneyConverter as its parameter.
			valueLabel.SetBinding (Label.TextProperty, new Binding ("Value", converter: (IValueConverter)GetStaticResource ("MoneyConverter"), converterParameter: FindByName ("xBasePage")));
			valueLabel.SetBinding (VisualElement.IsVisibleProperty, new Binding ("Label", converter: (IValueConverter)GetStaticResource ("PaymentLabeltoNotVisibleConverter")));
			grid.Children.Add (valueLabel);

			var boldValueLabel = new ScaledLabel {
				Style = (Style)GetStaticResource ("DafPriceSummaryLabelStyleB"),
				HorizontalOptions = LayoutOptions.End,
				FontFamily = (string)GetStaticResource ("OverpassMonoBoldFont"),
				FontAttributes = FontAttributes.Bold
			};
			// This label goes in the same column as valueLabel, so the two overlap.
			Grid.SetColumn (boldValueLabel, 1);
			boldValueLabel.SetBinding (Label.TextProperty, new Binding ("Value", converter: (IValueConverter)GetStaticResource ("MoneyConverter"), converterParameter: FindByName ("xBasePage")));
			boldValueLabel.SetBinding (VisualElement.IsVisibleProperty, new Binding ("Label", converter: (IValueConverter)GetStaticResource ("PaymentLabeltoVisibleConverter")));
			grid.Children.Add (boldValueLabel);

			cell.View = grid;
			return cell;
		}

		object GetStaticResource (string key) {
			// Page-level entries win over application-level entries with the same key, and a null
			// page dictionary skips straight to the application lookup.
			if (Resources != null && Resources.TryGetValue (key, out var value))
				return value;
			return Application.Current.Resources [key];
		}
	}
}
