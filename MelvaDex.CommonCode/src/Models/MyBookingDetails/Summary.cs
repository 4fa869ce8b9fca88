/*
 * Maps a booking's summary record from JSON, using camelCase keys unlike the PascalCase keys of
 * the other booking models here. Keys absent from the JSON leave properties at their defaults:
 * zero ids, false flags, null references and DateTime.MinValue dates.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
	public class Summary
    {
		[JsonProperty("id")]
		public long Id { get; set; }

		[JsonProperty("clientId")]
		public long ClientId { get; set; }

		[JsonProperty("shortRef")]
		public string ShortRef { get; set; }

		[JsonProperty("destination")]
		public string Destination { get; set; }

		[JsonProperty("destinationCountry")]
		public string DestinationCountry { get; set; }

		[JsonProperty("aztecPath")]
		public string AztecPath { get; set; }

		[JsonProperty("destinationNodeId")]
		public long DestinationNodeId { get; set; }

		/// <summary>
		/// Not nullable, so a booking without a departure date reads as DateTime.MinValue rather
		/// than null.
		/// </summary>
		[JsonProperty("departureDate")]
		public DateTime DepartureDate { get; set; }

		[JsonProperty("lastSaved")]
		public DateTime LastSaved { get; set; }

		[JsonProperty("lastStatusChanged")]
		public DateTime LastStatusChanged { get; set; }

		[JsonProperty("imageUri")]
		public string ImageUri { get; set; }

		[JsonProperty("isAccountBooking")]
		public bool IsAccountBooking { get; set; }

		[JsonProperty("isTravelled")]
		public bool IsTravelled { get; set; }

		[JsonProperty("isSuspended")]
		public bool IsSuspended { get; set; }

		[JsonProperty("suppressSharedData")]
		public bool SuppressSharedData { get; set; }

		[JsonProperty("contactDetails")]
		public ContactDetails ContactDetails { get; set; }

		/// <summary>
		/// Null, not empty, when the key is missing.
		/// </summary>
		[JsonProperty("currencies")]
		public List<Currency> Currencies { get; set; }

        [JsonProperty("isLinkeeBooking")]
        public bool IsLinkeeBooking { get; set; }
	}
}
