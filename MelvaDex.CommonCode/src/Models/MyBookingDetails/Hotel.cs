namespace MelvaDex.CommonCode.Models.MyBookingDetails {
    /// <summary>
    /// Represents the hotel block in the Hotels object.
    /// </summary>
    public partial class Hotel {
        [Newtonsoft.Json.JsonProperty("Name")]
        /// <summary>
        /// Represents the name of the hotel.
        /// </summary>
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("RateType")]
        /// <summary>
        /// Represents the rate type, e.g. Single/Twin, Double.
        /// </summary>
        public string RateType { get; set; }

        /// <summary>
        /// A null RateType or Name appears as an empty string, so the result can read ": Name".
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        /// <summary>
        /// Represents the day time hotel description.
        /// In the form <Rate Type>: <Hotel Name>
        /// </summary>
        public string TourDayHotelDescription { get => RateType + ": " + Name; }
    }
}
