/*
 * Holds one phone number in national and international forms plus NodeText; the Supplier labels
 * read only InternationalFormat.
 */
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
	public class TelephoneNumber
    {
		[JsonProperty("NationalFormat")]
		public string NationalFormat { get; set; }

		[JsonProperty("InternationalFormat")]
		public string InternationalFormat { get; set; }

		[JsonProperty("NodeText")]
		public string NodeText { get; set; }
	}
}
