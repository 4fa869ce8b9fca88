/*
 * Maps the JSON of a car-hire pick-up and adds two display-only properties that JsonIgnore keeps
 * out of serialization.
 */
using System;
using MelvaDex.CommonCode.Resources;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    /// <summary>
    /// The pick-up of a car hire; shaped like TransferStart, with pick-up and drop-off places.
    /// </summary>
    public class CarStart : CommonItineraryProductBase
    {
        [JsonProperty("VoucherReady")]
        public bool VoucherReady { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("PickUpDescription")]
        public string PickUpDescription { get; set; }

        [JsonProperty("DropOffDescription")]
        public string DropOffDescription { get; set; }

        [JsonProperty("Information")]
        public string Information { get; set; }

        [JsonProperty("ItineraryNotes")]
        public string ItineraryNotes { get; set; }

        [JsonProperty("VoucherNotes")]
        public string VoucherNotes { get; set; }

        [JsonProperty("Supplier")]
        public Supplier Supplier { get; set; }

        /// <summary>
        /// The JSON name BookingInfo differs from the property name; the attribute binds them.
        /// </summary>
        [JsonProperty("BookingInfo")]
        public BookingStatus BookingStatus { get; set; }

        /// <summary>
        /// Whitespace-only information counts as missing and shows the localized None label instead
        /// of a blank.
        /// </summary>
        [JsonIgnore]
        public string OptionalInformation => string.IsNullOrWhiteSpace(this.Information) ? AppResources.NoneLabel : this.Information;

        /// <summary>
        /// Unlike OptionalInformation, this gives null when empty. Only the exact "&lt;br /&gt;"
        /// tag becomes a line break, e.g. "A&lt;br /&gt;B" turns into two lines while "&lt;br&gt;"
        /// stays as it is.
        /// </summary>
        [JsonIgnore]
        public string FormattedItineraryNotes => string.IsNullOrWhiteSpace(this.ItineraryNotes) ? null : this.ItineraryNotes.Replace("<br />", Environment.NewLine);
    }
}
