/*
 * Maps a tour's Display flag, header and description, plus its Highlights, Includes,
 * DoesNotInclude and Days sections, from JSON; each section is null when its key is absent.
 */
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
	public class TourDetails
    {
		[JsonProperty("Display")]
		public bool Display { get; set; }

		[JsonProperty("Header")]
		public string Header { get; set; }

		[JsonProperty("Description")]
		public string Description { get; set; }

		[JsonProperty("Highlights")]
		public Highlights Highlights { get; set; }

		[JsonProperty("Includes")]
		public Includes Includes { get; set; }

		[JsonProperty("DoesNotInclude")]
		public DoesNotInclude DoesNotInclude { get; set; }

		[JsonProperty("Days")]
		public Days Days { get; set; }
    }
}
