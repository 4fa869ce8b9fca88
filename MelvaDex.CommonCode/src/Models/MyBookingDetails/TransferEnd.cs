/*
 * Maps the closing transfer of an itinerary from JSON, including its inbound route, method,
 * supplier and booking status, and derives a passenger count for display.
 */
using System;
using MelvaDex.CommonCode.Resources;
using Newtonsoft.Json;
namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    public class TransferEnd : CommonItineraryProductBase
    {
        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("IBTransferFrom")]
        public string IbTransferFrom { get; set; }

        [JsonProperty("IBTransferTo")]
        public string IbTransferTo { get; set; }

        [JsonProperty("TransferMethod")]
        public string TransferMethod { get; set; }

        [JsonProperty("Supplier")]
        public Supplier Supplier { get; set; }

        [JsonProperty("BookingInfo")]
        public BookingStatus BookingStatus { get; set; }

        [JsonIgnore]
        public string Passengers
        {
            get
            {
                // One passenger object gives "1", an array gives its length, and neither gives an
                // empty string rather than zero.
                if (Passenger.PassengerClass != null)
                {
                    return "1";
                }

                if (Passenger.PassengerArray != null)
                {
                    return (Passenger.PassengerArray.Count).ToString();
                }

                return string.Empty;
            }
        }
    }
}
