using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails {
    /// <summary>
    /// Represents the highlights of the booking.
    /// </summary>
    public partial class Highlights {
        [JsonProperty("Highlight")]
        /// <summary>
        /// Represents the highlight.
        /// </summary>
        public Highlight Highlight { get; set; }
    }
}
