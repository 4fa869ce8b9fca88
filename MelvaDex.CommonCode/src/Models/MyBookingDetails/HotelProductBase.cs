using MelvaDex.CommonCode.Resources;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails {
    /// <summary>
    /// Represents the hotel product information in the booking.
    /// </summary>
    public abstract partial class HotelProductBase : CommonItineraryProductBase {

        [JsonProperty("Name")]
        /// <summary>
        /// Represents the name of the hotel.
        /// </summary>
        public string Name { get; set; }

        [JsonProperty("TelephoneNumber")]
        /// <summary>
        /// Represents the complex telephone number block.
        /// </summary>
        public TelephoneNumber TelephoneNumber { get; set; }

        [JsonProperty("Telephone")]
        /// <summary>
        /// Represents the telephone number in international format.
        /// </summary>
        public string Telephone {get; set; }
    }
}
