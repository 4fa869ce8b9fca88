using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails {
    /// <summary>
    /// Represents the hotels available in the booking day.
    /// </summary>
    public partial class Hotels {
        /// <summary>
        /// A single Hotel object here; this property is not a union.
        /// </summary>
        [JsonProperty("Hotel")]
        /// <summary>
        /// Represents the hotel for each available rate type.
        /// </summary>
        public Hotel Hotel { get; set; }
    }
}
