/*
 * Holds one itinerary date and the products booked on it. Each kind of product sits under its own
 * JSON key as a TypeUnion, so the API can send one product or several.
 */
using Newtonsoft.Json;
using System;

namespace MelvaDex.CommonCode.Models.MyBookingDetails {
    /// <summary>
    /// Represents the products within this day of the itinerary.
    /// </summary>
    public partial class ItineraryDay {
        /// <summary>
        /// A missing Date leaves the default DateTime.MinValue. Weekday is a separate string and is
        /// not derived from this value.
        /// </summary>
        [JsonProperty("Date")]
        /// <summary>
        /// Represents the itinerary date.
        /// </summary>
        public DateTime Date { get; set; }

        [JsonProperty("Weekday")]
        /// <summary>
        /// Represents the itinerary weekday name.
        /// </summary>
        public string Weekday { get; set; }

        [JsonProperty("PrimaryProductLocation")]
        /// <summary>
        /// Represents the itinerary primary product location.
        /// </summary>
        public string PrimaryProductLocation { get; set; }

        /// <summary>
        /// Like the Segment and Room unions in FlightInfo and HotelStart, each union here exposes a
        /// single product as Type or several as TypeArray.
        /// </summary>
        [JsonProperty("TourStart")]
        public TypeUnion<TourStart> TourStart { get; set; }

        [JsonProperty("TourEnd")]
        public TypeUnion<TourEnd> TourEnd { get; set; }

        [JsonProperty("CarStart")]
        public TypeUnion<CarStart> CarStart { get; set; }

        [JsonProperty("CarEnd")]
        public TypeUnion<CarEnd> CarEnd { get; set; }

        [JsonProperty("HotelStart")]
        public TypeUnion<HotelStart> HotelStart { get; set; }

        [JsonProperty("HotelEnd")]
        public TypeUnion<HotelEnd> HotelEnd { get; set; }

        [JsonProperty("Excursion")]
        public TypeUnion<Excursion> Excursion { get; set; }

        [JsonProperty("TransferStart")]
        public TypeUnion<TransferStart> TransferStart { get; set; }

        [JsonProperty("TransferEnd")]
        public TypeUnion<TransferEnd> TransferEnd { get; set; }

        [JsonProperty("MeetAndGreet")]
        public TypeUnion<MeetAndGreet> MeetAndGreet { get; set; }

        [JsonProperty("GreenFee")]
        public TypeUnion<GreenFee> GreenFee { get; set; }

        /// <summary>
        /// The JSON key is Flight, but the product type is FlightInfo.
        /// </summary>
        [JsonProperty("Flight")]
        public TypeUnion<FlightInfo> Flight {  get; set; }
    }
}
