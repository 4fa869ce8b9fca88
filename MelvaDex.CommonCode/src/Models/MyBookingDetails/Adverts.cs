/*
 * Lets the Advert entry arrive as either a single object or an array of objects. The AdvertUnion
 * struct reads whichever shape appears and writes back whichever field is set.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    public class Adverts
    {
        [JsonProperty("Advert")]
        public AdvertUnion Advert { get; set; }
    }

    public struct AdvertUnion
    {
        public Advert AdvertClass;
        public List<Advert> AdvertArray;

        /// <summary>
        /// StartObject fills AdvertClass and StartArray fills AdvertArray. Any other token,
        /// including null, throws. One field is set and the other stays null.
        /// </summary>
        public AdvertUnion(JsonReader reader, JsonSerializer serializer)
        {
            AdvertClass = null;
            AdvertArray = null;
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    this.AdvertClass = serializer.Deserialize<Advert>(reader);
                    break;
                case JsonToken.StartArray:
                    this.AdvertArray = serializer.Deserialize<List<Advert>>(reader);
                    break;
                default: throw new Exception("Cannot convert AdvertUnion");
            }
        }

        /// <summary>
        /// AdvertClass is written first if present, then AdvertArray. With neither set, it throws
        /// instead of writing null.
        /// </summary>
        public void WriteJson(JsonWriter writer, JsonSerializer serializer)
        {
            if (AdvertClass != null)
            {
                serializer.Serialize(writer, this.AdvertClass);
                return;
            }
            if (AdvertArray != null)
            {
                serializer.Serialize(writer, this.AdvertArray);
                return;
            }
            throw new Exception("Union must not be null");
        }
    }
}
