/*
 * Maps the opening transfer of an itinerary from JSON, holding the outbound leg and an optional
 * inbound leg, and adds derived properties for display. The inbound date arrives as text and is
 * parsed on each read, as the base class dates are. The other derived values decide whether
 * inbound details appear and what to show when information is missing.
 */
using System;
using System.Globalization;
using MelvaDex.CommonCode.Resources;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    public class TransferStart : CommonItineraryProductBase
    {
        const string Tag = "TransferStart - ";

        [JsonProperty("VoucherReady")]
        public bool VoucherReady { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("OBTransferFrom")]
        public string ObTransferFrom { get; set; }

        [JsonProperty("OBTransferTo")]
        public string ObTransferTo { get; set; }

        [JsonProperty("IBTransferDate")]
        public string IbTransferDate { get; set; }

        [JsonProperty("IBTransferFrom")]
        public string IbTransferFrom { get; set; }

        [JsonProperty("IBTransferTo")]
        public string IbTransferTo { get; set; }

        [JsonProperty("TransferMethod")]
        public string TransferMethod { get; set; }

        [JsonProperty("Information")]
        public string Information { get; set; }

        [JsonProperty("VoucherNotes")]
        public string VoucherNotes { get; set; }

        [JsonProperty("Supplier")]
        public Supplier Supplier { get; set; }

        [JsonProperty("BookingInfo")]
        public BookingStatus BookingStatus { get; set; }

        [JsonIgnore]
        public string Passengers
        {
            get
            {
                // Counts passengers the same way as TransferEnd: one object gives "1", an array of
                // four gives "4", and neither gives an empty string.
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

        [JsonIgnore]
        public bool ShowIbTransferDetails
        {
            get
            {
                // Inbound details show only when both ends of the return leg are non-blank, so a
                // destination without an origin hides the section.
                return !string.IsNullOrWhiteSpace(IbTransferTo) && !string.IsNullOrWhiteSpace(IbTransferFrom);
            }
        }

        [JsonIgnore]
        public string OptionalInformation
        {
            get
            {
                // Null, empty or whitespace-only information falls back to the localized none
                // label instead of a blank value.
                if (string.IsNullOrWhiteSpace(Information))
                    return AppResources.NoneLabel;
                else
                    return Information;
            }
        }

        [JsonIgnore]
        public DateTime IbTransferDateObj
        {
            get
            {
                DateTime transferDate;

                try
                {
                    // Parses with the invariant culture; a null or unparseable IbTransferDate
                    // leaves transferDate at default(DateTime), which is then returned.
                    System.DateTime.TryParse(IbTransferDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out transferDate);
                    return transferDate;
                }
                catch (Exception)
                {
                    transferDate = default(DateTime);
                }

                return transferDate;
            }
        }
    }
}
