/*
 * Holds the airline code used for check-in and its node text.
 */
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    public class AirlineCoding
    {
        [JsonProperty("CheckinAirlineCode")]
        public string CheckinAirlineCode { get; set; }

        [JsonProperty("NodeText")]
        public string NodeText { get; set; }
    }
}
