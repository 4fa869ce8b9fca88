using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails {
    /// <summary>
    /// Represents the health advice of the booking.
    /// </summary>
    public partial class HealthAdvice {
        [JsonProperty("Name")]
        /// <summary>
        /// Represents the health advice title.
        /// </summary>
        public string Name { get; set; }

        [JsonProperty("Description")]
        /// <summary>
        /// Represents the health advice description.
        /// </summary>
        public string Description { get; set; }
    }
}
