using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    /// <summary>
    /// Fields shared by every product of an itinerary day. The JSON carries the dates as text; the
    /// Obj properties parse them with the invariant culture and give default(DateTime) when absent
    /// or unparseable.
    /// </summary>
    public abstract class CommonItineraryProductBase : IItineraryProduct
    {
        [JsonProperty("ProductId")]
        public long ProductId { get; set; }

        [JsonProperty("StartDate")]
        public string StartDate { get; set; }

        [JsonProperty("EndDate")]
        public string EndDate { get; set; }

        [JsonProperty("SortWeighting")]
        public long SortWeighting { get; set; }

        [JsonProperty("Passenger")]
        public PassengerUnion Passenger { get; set; }

        [JsonIgnore]
        public DateTime StartDateObj => ParseDate(this.StartDate);

        [JsonIgnore]
        public DateTime EndDateObj => ParseDate(this.EndDate);

        /// <summary>
        /// Set by the app while it lays out the itinerary, not read from the JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsLast { get; set; }

        [JsonIgnore]
        public string PrimaryProductLocationUri { get; set; }

        [JsonIgnore]
        public string PassengerName { get; set; }

        [JsonIgnore]
        public List<string> PassengerNameList { get; set; }

        private static DateTime ParseDate(string date)
        {
            DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value);
            return value;
        }
    }
}
