/*
 * Holds the core booking record from the itinerary under PascalCase JSON keys. It covers paper and
 * record types, references, dates and the days-before-departure count, plus owner and manager
 * names, conditions text, sales office, emergency phone and currency. Newtonsoft fills the
 * DateTime fields from the JSON value. DaysBeforeDeparture is read as sent rather than worked out
 * from the dates here.
 */
using System;

using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    public class BookingInfo
    {
        [JsonProperty("PaperType")]
        public long PaperType { get; set; }

        [JsonProperty("PaperSubType")]
        public long PaperSubType { get; set; }

        [JsonProperty("RecordType")]
        public string RecordType { get; set; }

        [JsonProperty("BookingConditionsSend")]
        public bool BookingConditionsSend { get; set; }

        [JsonProperty("BookingNodeId")]
        public long BookingNodeId { get; set; }

        [JsonProperty("BookingReference")]
        public string BookingReference { get; set; }

        [JsonProperty("CostCentre")]
        public string CostCentre { get; set; }

        [JsonProperty("ClientRef")]
        public string ClientRef { get; set; }

        /// <summary>
        /// These are DateTime, so a value that Newtonsoft cannot convert to a date fails
        /// deserialization of the whole object.
        /// </summary>
        [JsonProperty("CreatedDate")]
        public DateTime CreatedDate { get; set; }

        [JsonProperty("DepartureDate")]
        public DateTime DepartureDate { get; set; }

        [JsonProperty("DaysBeforeDeparture")]
        public long DaysBeforeDeparture { get; set; }

        [JsonProperty("ShortReference")]
        public string ShortReference { get; set; }

        [JsonProperty("AgentBooking")]
        public bool AgentBooking { get; set; }

        [JsonProperty("PricelessItinerary")]
        public bool PricelessItinerary { get; set; }

        [JsonProperty("SfpdRequired")]
        public bool SfpdRequired { get; set; }

        /// <summary>
        /// Same three owner names as in ContactDetails, but bound to PascalCase keys.
        /// </summary>
        [JsonProperty("Owner")]
        public string Owner { get; set; }

        [JsonProperty("OwnerBuddy")]
        public string OwnerBuddy { get; set; }

        [JsonProperty("OwnerManager")]
        public string OwnerManager { get; set; }

        [JsonProperty("BondingText")]
        public string BondingText { get; set; }

        [JsonProperty("Conditions")]
        public string Conditions { get; set; }

        [JsonProperty("SalesOffice")]
        public Supplier SalesOffice { get; set; }

        /// <summary>
        /// The emergency phone arrives twice: here as a plain string and below as a structured
        /// TelephoneNumber.
        /// </summary>
        [JsonProperty("EmergencyTelephone")]
        public string EmergencyTelephone { get; set; }

        [JsonProperty("EmergencyTelephoneNumber")]
        public TelephoneNumber EmergencyTelephoneNumber { get; set; }

        [JsonProperty("Currency")]
        public CurrencyElement Currency { get; set; }
    }
}
