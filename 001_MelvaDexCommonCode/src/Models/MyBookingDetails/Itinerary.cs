using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelvaDex.CommonCode.Models.MyBookingDetails {
    /// <summary>
    /// Represents an itinerary of products.
    /// </summary>
    public partial class Itinerary {
        /// <summary>
        /// Mapped to the "Day" key and declared as a union of days.
        /// </summary>
        [JsonProperty("Day")]
        /// <summary>
        /// Represents a day within the itinerary.
        /// </summary>
        public ItineraryDayUnion ItineraryDay { get; set; }
    }

    // Converter classes to cast either { ... } or [ { ... } ]
    // to List<ItineraryDay> 
    public partial struct ItineraryDayUnion {
        /// <summary>
        /// Only the list form is declared in this part, so the single-day field is not set here.
        /// </summary>
        public List<ItineraryDay> ItineraryDayArray;
    }
}
