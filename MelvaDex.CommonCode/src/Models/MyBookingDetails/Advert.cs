/*
 * Holds one advert's type and decimal price.
 */
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    public class Advert
    {
        [JsonProperty("Type")]
        public string Type { get; set; }

        [JsonProperty("Price")]
        public decimal Price { get; set; }
    }
}
