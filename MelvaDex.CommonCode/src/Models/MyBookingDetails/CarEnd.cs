using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    /// <summary>
    /// The drop-off of a car hire; shaped like TransferEnd.
    /// </summary>
    public class CarEnd : CommonItineraryProductBase
    {
        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("DropOffDescription")]
        public string DropOffDescription { get; set; }

        [JsonProperty("Supplier")]
        public Supplier Supplier { get; set; }

        [JsonProperty("BookingInfo")]
        public BookingStatus BookingStatus { get; set; }
    }
}
