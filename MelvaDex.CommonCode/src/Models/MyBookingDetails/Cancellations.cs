/*
 * Wraps the Cancellation entry, typed as a union wrapper.
 */
namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class Cancellations
    {
        [JsonProperty("Cancellation")]
        public CancellationUnion Cancellation { get; set; }
    }
}
