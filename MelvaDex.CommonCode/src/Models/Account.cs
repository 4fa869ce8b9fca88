/*
 * Holds the account profile returned by the API: client and passenger ids, the holder's name,
 * display flags for bookings and itineraries, alternative server details, and the cap on linked
 * accounts. It has no logic of its own.
 */
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models
{
    public class Account
    {
        /// <summary>
        /// Each JsonProperty binds a property to a camelCase JSON key, so renaming a C# property
        /// leaves the wire format unchanged.
        /// </summary>
        [JsonProperty("clientId")]
        public long ClientId { get; set; }

        [JsonProperty("paxId")]
        public long PaxId { get; set; }

        [JsonProperty("isClient")]
        public bool IsClient { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("surname")]
        public string Surname { get; set; }

        [JsonProperty("hideCancelledBookings")]
        public bool HideCancelledBookings { get; set; }

        [JsonProperty("suppressSharedData")]
        public bool SuppressSharedData { get; set; }

        [JsonProperty("pricelessItineraries")]
        public bool PricelessItineraries { get; set; }

        [JsonProperty("developer")]
        public bool Developer { get; set; }

        [JsonProperty("altServerIpAddress")]
        public string AltServerIpAddress { get; set; }

        [JsonProperty("altServerHostHeader")]
        public string AltServerHostHeader { get; set; }

        [JsonProperty("maxLinkedAccounts")]
        public long MaxLinkedAccounts { get; set; }
    }
}
