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
}
