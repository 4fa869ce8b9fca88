using Newtonsoft.Json;
using System;
using MelvaDex.CommonCode.Resources;

namespace MelvaDex.CommonCode.Models.MyBookingDetails {
    /// <summary>
    /// Reperesents the greenfee information in the booking.
    /// </summary>
    public partial class GreenFee : CommonItineraryProductBase {
        // Constants
        private const string ConfirmedStatus = "Confirmed";
        private const string OnRequestStatus = "On Request";
        private const string MidnightTime = "00:00";

        [JsonProperty("VoucherReady")]
        /// <summary>
        /// Represents a boolean value indicating whether the product is bookable and should show the voucher.
        /// </summary>
        public bool VoucherReady { get; set; }

        [JsonProperty("Time")]
        /// <summary>
        /// Represents the arrival time, e.g. 09:00.
        /// </summary>
        public string Time { get; set; }

        [JsonProperty("Course")]
        /// <summary>
        /// Represents the course time, e.g. 4 Hours.
        /// </summary>
        public string Course { get; set; }

        [JsonProperty("Description")]
        /// <summary>
        /// Represents the greenfee description.
        /// </summary>
        public string Description { get; set; }

        [JsonProperty("Golfers")]
        /// <summary>
        /// Represents the amount of golfers for the greenfee.
        /// </summary>
        public long Golfers { get; set; }

        [JsonProperty("VoucherNotes")]
        /// <summary>
        /// Represents the voucher notes.
        /// </summary>
        public string VoucherNotes { get; set; }

        [JsonProperty("ItineraryNotes")]
        /// <summary>
        /// Represents the itinerary notes.
        /// </summary>
        public string ItineraryNotes { get; set; }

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

        [JsonIgnore]
        /// <summary>
        /// Represents the tee time description in the form course description + tee time description + tee off time.
        /// </summary>
        public string TeeTimeDescription {
            get {
                // Status comparisons are exact and case-sensitive. Both Description and
                // BookingStatus must be non-null, or this throws.
                if (BookingStatus.Status == ConfirmedStatus) {
                    // The lower-cased Description is checked for "tee time" so that the tee time
                    // label is not repeated when the description already contains it.
                    if (!Description.ToLower().Contains("tee time"))
                        return Description + " - " + AppResources.GreenFeeTeeTimeLabel + Time;
                    else
                        return Description + " - " + Time;
                }
                else if (BookingStatus.Status == OnRequestStatus) {
                    if (!Description.ToLower().Contains("tee time"))
                        return Description + " - " + AppResources.GreenFeeTeeTimeLabel + AppResources.GreenFeeRequestedLabel;
                    else
                        return Description + " - " + AppResources.GreenFeeRequestedLabel;
                }
                else
                    return Description;
            }
        }

        [JsonIgnore]
        /// <summary>
        /// Represents the itinerary notes with the HTML elements removed.
        /// </summary>
        public string FormattedItineraryNotes => string.IsNullOrWhiteSpace(ItineraryNotes) == false ? ItineraryNotes.Replace("<br />", System.Environment.NewLine) : null;

        /// <summary>
        /// "00:00" is treated as a time that has not been set yet, so it shows as requested instead
        /// of as midnight.
        /// </summary>
        [JsonIgnore]
        /// <summary>
        /// Represents the tee off time.
        /// </summary>
        public string TeeOffTimeLabel => BookingStatus.Status == OnRequestStatus || Time == MidnightTime ? AppResources.RequestedValueLabel : Time;

        /// <summary>
        /// Null or whitespace notes show the "none" label rather than a blank.
        /// </summary>
        [JsonIgnore]
        /// <summary>
        /// Represents the voucher notes.
        /// </summary>
        public string OptionalVoucherNotes => string.IsNullOrWhiteSpace(VoucherNotes) ? AppResources.NoneLabel : VoucherNotes;
    }
}
