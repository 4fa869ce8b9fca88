/*
 * Holds a supplier's contact record from JSON and builds the labels a view shows for it. The
 * address can arrive as one line or as a list of lines, and both address labels read whichever
 * form is present. Bonding text, when present, takes precedence over the address and also hides
 * the telephone number, so BondingTextOrSupplierAddressLabel and ShowTelephoneNumber follow the
 * same rule.
 */
using System;
using MelvaDex.CommonCode.Resources;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
	public class Supplier
    {
		[JsonProperty("Name")]
		public string Name { get; set; }

		[JsonProperty("Reference")]
		public string Reference { get; set; }

		[JsonProperty("BondingText")]
		public string BondingText { get; set; }

		[JsonProperty("Address")]
		public Address Address { get; set; }

		[JsonProperty("Telephone")]
		public string Telephone { get; set; }

		[JsonProperty("TelephoneNumber")]
		public TelephoneNumber TelephoneNumber { get; set; }

		[JsonProperty("FaxNumber")]
		public TelephoneNumber FaxNumber { get; set; }

		[JsonProperty("SosTelephoneNumber1")]
		public TelephoneNumber SosTelephoneNumber1 { get; set; }

		[JsonProperty("SosTelephoneNumber2")]
		public TelephoneNumber SosTelephoneNumber2 { get; set; }

		[JsonProperty("OfficeEmailAddress")]
		public string OfficeEmailAddress { get; set; }

		[JsonIgnore]
		public string BondingTextOrSupplierAddressLabel
		{
			get
			{
				// The order is: non-blank bonding text, then a single address line, then a list
				// joined with ", " (["A","B"] gives "A, B"). An empty list or no address gives
				// null.
				if (!string.IsNullOrWhiteSpace(BondingText))
					return BondingText;

				else if (Address?.AddressLine.String != null)
					return Address.AddressLine.String;

				else if (Address?.AddressLine.StringArray?.Count > 0)
					return string.Join(", ", Address.AddressLine.StringArray);

				return null;
			}
		}

		[JsonIgnore]
		public string SupplierAddressLabel
		{
			get
			{
				if (Address?.AddressLine.String != null)
					return Address.AddressLine.String;

				else if (Address?.AddressLine.StringArray?.Count > 0)
					return string.Join(", ", Address.AddressLine.StringArray);

				return null;
			}
		}

		[JsonIgnore]
		public string TelephoneNumberLabel => $"{AppResources.TelephonePrefixLabel}{TelephoneNumber?.InternationalFormat}";

		[JsonIgnore]
		public string FaxNumberLabel => $"{AppResources.FaxPrefixLabel}{FaxNumber?.InternationalFormat}";

		[JsonIgnore]
		public string SosTelephoneNumberLabel
		{
			get
			{
				// The second SOS number goes on a new line and is shown only together with the
				// first; when only the second is set, the result is null.
				if (SosTelephoneNumber1 != null && SosTelephoneNumber2 != null)
					return $"{AppResources.SosPrefixLabel}{SosTelephoneNumber1.InternationalFormat}{Environment.NewLine}{SosTelephoneNumber2.InternationalFormat}";
				else if (SosTelephoneNumber1 != null)
					return $"{AppResources.SosPrefixLabel}{SosTelephoneNumber1.InternationalFormat}";

				return null;

			}
		}

		[JsonIgnore]
		public bool ShowTelephoneNumber => TelephoneNumber != null && string.IsNullOrWhiteSpace(BondingText);

	}
}
