/*
 * Models one booking from the bookings list and adds client-side state on top of it. The API
 * fields are bound by explicit JSON keys. The other public properties carry no JsonProperty, so
 * Newtonsoft maps them by their C# names. Equality is by Id alone, so two copies of the same
 * booking match even when their details differ. LocalTime goes through Prism's SetProperty, so
 * bound views are told when it changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models.MyBookingDetails;
using Newtonsoft.Json;
using Prism.Mvvm;
using Xamarin.Forms.Internals;

namespace MelvaDex.CommonCode.Models
{
    public class Booking : BindableBase, IEquatable<Booking>
    {
        private const string Tag = "Booking - ";

        #region Api Properties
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

        [JsonProperty("websiteLocationNodeId")]
        public long WebsiteLocationNodeId { get; set; }

        [JsonProperty("departureDate")]
        public DateTime DepartureDate { get; set; }

        [JsonProperty("lastSaved")]
        public string LastSaved { get; set; }

        [JsonProperty("lastStatusChanged")]
        public string LastStatusChanged { get; set; }

        [JsonProperty("websiteUrl")]
        public string WebsiteUrl { get; set; }

        [JsonProperty("imageUri")]
        public string ImageUri { get; set; }

        [JsonProperty("isAccountBooking")]
        public bool IsAccountBooking { get; set; }

        [JsonProperty("isTravelled")]
        public bool IsTravelled { get; set; }

        [JsonProperty("isSuspended")]
        public bool IsSuspended { get; set; }

        [JsonProperty("contactDetails")]
        public ContactDetails ContactDetails { get; set; }

        [JsonProperty("currencies")]
        public List<MyBookingDetails.Currency> Currencies { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("ianaTimeZoneId")]
        public string IanaTimeZoneId { get; set; }

        [JsonProperty("winTimeZoneId")]
        public string WinTimeZoneId { get; set; }

        [JsonProperty("hasExcursions")]
        public bool HasExcursions { get; set; }

        [JsonProperty("isLinkeeBooking")]
        public bool IsLinkeeBooking { get; set; }

        #endregion

        /// <summary>
        /// Returns false for a null argument, otherwise compares Id only, ignoring every other
        /// field.
        /// </summary>
        public bool Equals(Booking other)
        {
            if (other is null)
            {
                return false;
            }

            return Id == other.Id;
        }

        /// <summary>
        /// These properties have no JsonProperty keys, so Newtonsoft matches them by property name.
        /// </summary>
        public bool IsOutOfSync { get; set; }

        public bool IsBookingSuspended { get; set; }

        public BookingDetails BookingDetails { get; set; }

        public PrivateNotes PrivateNotes { get; set; }

        public List<ExcursionOffer> ExcursionOffers { get; set; }

        /*****************Computed properties******************/

        public string ImageUriWithDPR
        {
            get
            {
                // A density of 0 returns ImageUri unchanged. Otherwise the value is appended as a
                // query parameter: density 2 turns "img?w=100" into "img?w=100&dpr=2".
                if (Settings.CurrentScreenDensity == 0)
                {
                    return ImageUri;
                }

                return ImageUri + "&dpr=" + Settings.CurrentScreenDensity;
            }
        }

        [JsonIgnore]
        public DateTime LastSavedChangedDateObj
        {
            get
            {
                DateTime dateObj;
                try
                {
                    // Parses LastStatusChanged, not LastSaved, with invariant culture. On a null
                    // or unparsable string TryParse leaves dateObj at DateTime.MinValue and
                    // returns false, and that value is returned as is.
                    DateTime.TryParse(LastStatusChanged, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateObj);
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
        private string m_localTime;

        public string LocalTime
        {
            get => m_localTime;
            // SetProperty stores the value and raises PropertyChanged only when it differs from
            // the current one.
            set => SetProperty(ref m_localTime, value);
        }
        /******************************************************/
    }
}
