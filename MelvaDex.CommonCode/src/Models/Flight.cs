/*
 * Describes a flight offer at a location, with display order, whole-number price, image and link.
 * Equality compares Id only.
 */
using System;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models
{
    public class Flight : IEquatable<Flight>
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("locationName")]
        public string LocationName { get; set; }

        [JsonProperty("websiteNodeId")]
        public long WebsiteNodeId { get; set; }

        [JsonProperty("displayOrder")]
        public long DisplayOrder { get; set; }

        [JsonProperty("price")]
        public long Price { get; set; }

        /// <summary>
        /// Typed as object, so any JSON value can land here: a string, null, or a Newtonsoft token
        /// for objects and arrays.
        /// </summary>
        [JsonProperty("headline")]
        public object Headline { get; set; }

        [JsonProperty("description")]
        public object Description { get; set; }

        [JsonProperty("imageUri")]
        public string ImageUri { get; set; }

        [JsonProperty("websiteUrl")]
        public string WebsiteUrl { get; set; }

        /// <summary>
        /// A null argument gives false. Otherwise only Id is compared.
        /// </summary>
        public bool Equals(Flight other)
        {
            if (other == null)
            {
                return false;
            }

            return Id == other.Id;
        }

    }
}
