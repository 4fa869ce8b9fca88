/*
 * Describes the end of a tour, swapping tailor-made descriptions for a fixed label.
 */
using MelvaDex.CommonCode.Resources;
using Newtonsoft.Json;
using Xamarin.Forms.Xaml;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    public class TourEnd : CommonItineraryProductBase
    {
		[JsonProperty("Description")]
		public string Description { get; set; }

		[JsonProperty("BookingInfo")]
		public BookingStatus BookingStatus { get; set; }

		[JsonIgnore]
		public string TourNameDescription
		{
			get
			{
				// Matches three spellings without regard to case. Description must not be null,
				// because ToLower is called on it directly.
				if (Description.ToLower().Contains("tailormade") || Description.ToLower().Contains("tailor-made") || Description.ToLower().Contains("tailor made"))
					return AppResources.TailorMadeTourEndLabel;
				else
					return Description;
			}
		}
	}
}
