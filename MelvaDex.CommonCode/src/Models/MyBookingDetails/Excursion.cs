using Newtonsoft.Json;
using System;
using MelvaDex.CommonCode.Resources;

namespace MelvaDex.CommonCode.Models.MyBookingDetails {
    /// <summary>
    /// Reperesents the excursion information in the booking.
    /// </summary>
    public partial class Excursion : CommonItineraryProductBase {
        // Constants
        private const string LoungePassType = "Lounge Pass";

        [JsonProperty("Version")]
        /// <summary>
        /// Represents the version of the booking.
        /// </summary>
        public string Version { get; set; }

        [JsonProperty("VoucherReady")]
        /// <summary>
        /// Represents a boolean value indicating whether the product is bookable and should show the voucher.
        /// </summary>
        public bool VoucherReady { get; set; }

        [JsonProperty("Description")]
        /// <summary>
        /// Represents the voucher label.
        /// </summary>
        public string Description { get; set; }

        [JsonProperty("Type")]
        /// <summary>
        /// Represents the type of ticket, e.g. Active / Couple.
        /// </summary>
        public string Type { get; set; }

        [JsonProperty("Location")]
        /// <summary>
        /// Represents the type of location, e.g. Edinburgh.
        /// </summary>
        public string Location { get; set; }

        [JsonProperty("ArrivalTime")]
        /// <summary>
        /// Represents the arrival time, e.g. 09:00.
        /// </summary>
        public string ArrivalTime { get; set; }

        [JsonProperty("Information")]
        /// <summary>
        /// Represents the information for the excursion.
        /// </summary>
        public string Information { get; set; }

        [JsonProperty("TourCode")]
        /// <summary>
        /// Represents the tour code.
        /// </summary>
        public string TourCode { get; set; }

        [JsonProperty("ItineraryNotes")]
        /// <summary>
        /// Represents the itinerary notes.
        /// </summary>
        public string ItineraryNotes { get; set; }

        [JsonProperty("VoucherNotes")]
        /// <summary>
        /// Represents the voucher notes.
        /// </summary>
        public string VoucherNotes { get; set; }

        [JsonProperty("Supplier")]
        /// <summary>
        /// Represents the supplier information.
        /// </summary>
        public Supplier Supplier { get; set; }

        [JsonProperty("BookingInfo")]
        /// <summary>
        /// Represents the booking status information from the API for this product.
        /// </summary>
        public BookingStatus BookingStatus { get; set; }

        /// <summary>
        /// Only an exact, case-sensitive match on "Lounge Pass" gives the lounge label; every other
        /// Type, including null, gives the excursion label.
        /// </summary>
        [JsonIgnore]
        /// <summary>
        /// Represents the product label, e.g. EXCURSION / PARTNER HOST.
        /// </summary>
        public string ProductLabel { get => Type == LoungePassType ? AppResources.LoungeProductLabel : AppResources.ExcursionProductLabel; }

        [JsonIgnore]
        /// <summary>
        /// Represents the passengers in the excursion.
        /// </summary>
        public string Tickets {
            get {
                // Passenger is assumed to be a union on the base class. A single passenger gives
                // the one-person label; a list of 3 gives "3" followed by the plural label.
                if (Passenger.PassengerClass != null) {
                    return AppResources.OnePersonLabel;
                } else if (Passenger.PassengerArray != null) {
                    return Passenger.PassengerArray.Count.ToString() + AppResources.MoreThanOnePersonLabel;
                } else {
                    return string.Empty;
                }
            }
        }

        [JsonIgnore]
        /// <summary>
        /// Represents the locatoin description.
        /// </summary>
        public string LocationDescription { get => AppResources.ExcursionLocationLabel + Location; }

        [JsonIgnore]
        /// <summary>
        /// Represents the type description.
        /// </summary>
        public string TypeDescription { get => AppResources.ExcursionTypeLabel + Type; }

        /// <summary>
        /// Each "&lt;br /&gt;" becomes a newline. Blank notes give
        /// null.
        /// </summary>
        [JsonIgnore]
        /// <summary>
        /// Represents the formatted itinerary notes with the <br /> removed.
        /// </summary>
        public string FormattedItineraryNotes => string.IsNullOrWhiteSpace(ItineraryNotes) == false ? ItineraryNotes.Replace("<br />", Environment.NewLine) : null;
    }
}
