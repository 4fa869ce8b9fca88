/*
 * Top-level booking detail: a summary, the itinerary, notes and reminders. Two client-side fields
 * have no JSON keys. FromJson deserializes with the shared Converter.Settings of this namespace.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{

    public class BookingDetails
    {
        [JsonProperty("summary")]
        public Summary Summary { get; set; }

        [JsonProperty("itineraryJson")]
        public ItineraryJson ItineraryJson { get; set; }
        
        /// <summary>
        /// Held as List&lt;object&gt;, so the element shape is not fixed by this model.
        /// </summary>
        [JsonProperty("notes")]
        public List<object> Notes { get; set; }

        [JsonProperty("reminders")]
        public List<object> Reminders { get; set; }

        /// <summary>
        /// Neither field has a JsonProperty, so Newtonsoft matches them by C# name.
        /// </summary>
        public string CurrentAppVersion { get; set; }

        public bool AreNewDetailsSuspended { get; set; }

        public static BookingDetails FromJson(string json) => JsonConvert.DeserializeObject<BookingDetails>(json, MelvaDex.CommonCode.Models.MyBookingDetails.Converter.Settings);
    }
}
