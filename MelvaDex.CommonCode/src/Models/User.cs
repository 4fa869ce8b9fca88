/*
 * Profile of the signed-in user: node, passenger, login and company ids, name, traveller type,
 * booking currency, flags and email addresses.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models
{
    public class User
    {
        [JsonProperty("clientNodeId")]
        public long ClientNodeId { get; set; }

        [JsonProperty("clientPaxId")]
        public long ClientPaxId { get; set; }

        [JsonProperty("loginId")]
        public long LoginId { get; set; }

        [JsonProperty("companyId")]
        public long CompanyId { get; set; }

        [JsonProperty("clientFirstName")]
        public string ClientFirstName { get; set; }

        [JsonProperty("clientSurname")]
        public string ClientSurname { get; set; }

        /// <summary>
        /// Kept as a raw long, with no enum mapping in this model.
        /// </summary>
        [JsonProperty("travellerType")]
        public long TravellerType { get; set; }

        [JsonProperty("isOverTravelled")]
        public bool IsOverTravelled { get; set; }

        [JsonProperty("bookingCurrency")]
        public string BookingCurrency { get; set; }

        [JsonProperty("isDeveloper")]
        public bool IsDeveloper { get; set; }

        /// <summary>
        /// A list of email addresses. It is null when the key is absent.
        /// </summary>
        [JsonProperty("emailAddresses")]
        public List<string> EmailAddresses { get; set; }
    }
}
