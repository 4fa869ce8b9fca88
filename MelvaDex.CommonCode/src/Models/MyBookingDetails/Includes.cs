/*
 * Wraps the JSON Item element, which is a single string or a string list.
 */
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails {
    public partial class Includes {
        [JsonProperty("Item")]
        public Item Item { get; set; }
    }
}
