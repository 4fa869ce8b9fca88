/*
 * Holds one cancellation record: its date string, product, description, notes and passenger. It
 * adds a parsed date and a headline built from it. Three display strings are marked JsonIgnore and
 * are not read from the JSON.
 */
using System;
using System.Globalization;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Resources;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    public class Cancellation
    {
        private const string Tag = "Cancellation - ";

        [JsonProperty("Date")]
        public string Date { get; set; }

        [JsonProperty("Product")]
        public string Product { get; set; }

        [JsonProperty("Description")]
        public Description Description { get; set; }

        [JsonProperty("Notes")]
        public Notes Notes { get; set; }

        [JsonProperty("Passenger")]
        public PassengerUnion Passenger { get; set; }

        [JsonIgnore]
        public DateTime DateObj
        {
            get
            {
                DateTime dateObj;
                try
                {
                    // Uses invariant culture. A null or unparsable Date leaves dateObj at
                    // DateTime.MinValue, which is returned.
                    DateTime.TryParse(Date, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateObj);
                    return dateObj;

                }
                catch (Exception)
                {
                    dateObj = default;
                }

                return dateObj;
            }
        }

        [JsonIgnore]
        public string CancellationHeadline => this.Product + AppResources.CancellationMadeOnLabel + DateObj.ToString("dd MMM yyyy ").ToUpper();

        /// <summary>
        /// JsonIgnore keeps these three out of deserialization, so they stay null until code
        /// assigns them.
        /// </summary>
        [JsonIgnore]
        public string PassengerName { get; set; }
        [JsonIgnore]
        public string FormattedDescription { get; set; }
        [JsonIgnore]
        public string FormattedNotes { get; set; }

    }
}
