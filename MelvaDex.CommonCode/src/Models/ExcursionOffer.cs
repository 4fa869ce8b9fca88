/*
 * Describes an excursion offer from the API, with its images, links and decimal price. Offers are
 * equal by Id alone. The class adds a whole-number price string and an IsLast flag that are not
 * read from the JSON.
 */
using System;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models
{
    public class ExcursionOffer : IEquatable<ExcursionOffer>
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("webDescriptionHeader")]
        public string WebDescriptionHeader { get; set; }

        [JsonProperty("webDescription")]
        public string WebDescription { get; set; }

        [JsonProperty("imageUri")]
        public Uri ImageUri { get; set; }

        [JsonProperty("websiteUrl")]
        public Uri WebsiteUrl { get; set; }

        [JsonProperty("primaryWebLocation")]
        public bool PrimaryWebLocation { get; set; }

        [JsonProperty("primaryWebLocationId")]
        public long PrimaryWebLocationId { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }

        /// <summary>
        /// A null argument gives false. Otherwise only Id is compared.
        /// </summary>
        public bool Equals(ExcursionOffer other)
        {
            if (other == null)
            {
                return false;
            }

            return Id == other.Id;
        }

        /// <summary>
        /// The cast truncates toward zero: 49.99 gives "49" and -1.5 gives "-1". A price outside
        /// the int range makes the explicit decimal-to-int cast throw OverflowException. ToString
        /// uses the current culture.
        /// </summary>
        public string IntergralPrice => ((int)Price).ToString();

        /// <summary>
        /// JsonIgnore keeps this out of deserialization, so it stays false unless code sets it.
        /// </summary>
        [JsonIgnore]
        public bool IsLast { get; set; }
        
    }
}
