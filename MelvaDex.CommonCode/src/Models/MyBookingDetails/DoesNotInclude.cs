using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails {
    /// <summary>
    /// Represents the doesn't include items in booking.
    /// </summary>
    public partial class DoesNotInclude {

        /// <summary>
        /// Item can hold either one string or a list of strings.
        /// </summary>
        [JsonProperty("Item")]
        public Item Item { get; set; }
    }
}
