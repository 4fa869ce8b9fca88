using MelvaDex.CommonCode.Resources;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelvaDex.CommonCode.Models.MyBookingDetails {
    /// <summary>
    /// Represents the FlightInfo information in the booking.
    /// </summary>
    public partial class FlightInfo : CommonItineraryProductBase {

        [JsonProperty("Type")]
        /// <summary>
        /// Represents the flight type.
        /// </summary>
        public string Type { get; set; }

        [JsonProperty("SubType")]
        /// <summary>
        /// Represents the subtype.
        /// </summary>
        public string SubType { get; set; }

        [JsonProperty("Pnr")]
        /// <summary>
        /// Represents the pnr code.
        /// </summary>
        public string Pnr { get; set; }

        [JsonProperty("ItineraryNotes")]
        /// <summary>
        /// Represents the itinerary notes.
        /// </summary>
        public string ItineraryNotes { get; set; }

        [JsonProperty("TicketInfo")]
        /// <summary>
        /// Represents the ticket information. E.g whether the product is BA E-Ticket.
        /// </summary>
        public string TicketInfo { get; set; }

        [JsonProperty("LoyaltyCards")]
        /// <summary>
        /// Represents the loyalty cards of the passengers.
        /// </summary>
        public LoyaltyCards LoyaltyCards { get; set; }

        [JsonProperty("Segment")]
        /// <summary>
        /// Represents the flight segments.
        /// </summary>
        public TypeUnion<Segment> Segment { get; set; }

        /// <summary>
        /// A single segment acts as both origin and destination. A list gives its first element; an
        /// empty list or no segment gives null.
        /// </summary>
        [JsonIgnore]
        /// <summary>
        /// Represents the departing segment.
        /// </summary>
        public Segment OriginSegment {
            get {
                if (Segment.Type != null) {
                    // Non combinable FlightInfo.
                    return Segment.Type;
                } else if (Segment.TypeArray != null && Segment.TypeArray.Count > 0) {
                    // Combinable FlightInfo.
                    return Segment.TypeArray[0];
                } else {
                    return null;
                }
            }
        }

        /// <summary>
        /// For a list, the last element is the destination, so with segments A to B and B to C the
        /// route reads A to C.
        /// </summary>
        [JsonIgnore]
        /// <summary>
        /// Represents the arrival segment.
        /// </summary>
        public Segment DestinationSegment {
            get {
                if (Segment.Type != null) {
                    // Non combinable FlightInfo.
                    return Segment.Type;
                } else if (Segment.TypeArray != null && Segment.TypeArray.Count > 0) {
                    // Combinable FlightInfo.
                    return Segment.TypeArray[Segment.TypeArray.Count - 1];
                } else {
                    return null;
                }
            }
        }

        /// <summary>
        /// True even for a list holding one segment, because this checks the list form, not the
        /// number of flights.
        /// </summary>
        [JsonIgnore]
        /// <summary>
        /// Represents a flag indicating the flight is multi segment flight (i.e. more than just a single segment flight).
        /// </summary>
        public bool IsMultiSegmentFlight {
            get {
                if (Segment.TypeArray != null && Segment.TypeArray.Count > 0) {
                    // Combinable FlightInfo.
                    return true;
                } else {
                    return false;
                }
            }
        }

        /// <summary>
        /// The null-conditional only guards a missing segment. A null OriginName or DestinationName
        /// still throws. When both segments are missing, only the "to" label remains.
        /// </summary>
        [JsonIgnore]
        /// <summary>
        /// Represents the route description.
        /// </summary>
        public string RouteDescription => OriginSegment?.OriginName.ToUpperInvariant() + AppResources.ToLabel + DestinationSegment?.DestinationName.ToUpperInvariant();

        [JsonIgnore]
        /// <summary>
        /// Represents the unique segment.
        /// </summary>
        public Segment MySegment {
            get {
                if (Segment.Type != null) {
                    return Segment.Type;
                } else {
                    // Combinable FlightInfo.
                    return null;
                }
            }
        }

        [JsonIgnore]
        /// <summary>
        /// Represents the list of segments for a combinable flight.
        /// </summary>
        public List<Segment> Segments {
            get {
                if (Segment.TypeArray != null && Segment.TypeArray.Count > 0) {
                    // Combinable FlightInfo.
                    return Segment.TypeArray;
                } else {
                    // Non combinable FlightInfo.
                    return null;
                }
            }
        }

        /// <summary>
        /// Same newline substitution as Excursion.
        /// </summary>
        [JsonIgnore]
        /// <summary>
        /// Represents the itinerary notes with the HTML elements removed.
        /// </summary>
        public string FormattedItineraryNotes => string.IsNullOrWhiteSpace(ItineraryNotes) == false ? ItineraryNotes.Replace("<br />", System.Environment.NewLine) : null;

        /// <summary>
        /// Has no JSON mapping, so it stays null unless other code sets it.
        /// </summary>
        [JsonIgnore]
        /// <summary>
        /// Represents the loyatly cards separated by commas and displayed in a single string instead of a list of cards.
        /// </summary>
        public string LoyaltyCardsInfo { get; set; }
    }
}
