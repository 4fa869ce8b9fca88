/*
 * Lets an amendment arrive as one string or an array of strings. The Amendment struct reads
 * whichever token shape appears and writes back the field that is set.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    public class Amendments
    {
        [JsonProperty("Amendment")]
        public Amendment Amendment { get; set; }
    }

    public struct Amendment
    {
        public string String;
        public List<string> StringArray;

        /// <summary>
        /// StartArray fills StringArray. String or Date tokens fill String as text. Every other
        /// token throws, so JSON null is rejected here.
        /// </summary>
        public Amendment(JsonReader reader, JsonSerializer serializer)
        {
            String = null;
            StringArray = null;
            switch (reader.TokenType)
            {
                case JsonToken.StartArray:
                    this.StringArray = serializer.Deserialize<List<string>>(reader);
                    break;
                case JsonToken.String:
                case JsonToken.Date:
                    this.String = serializer.Deserialize<string>(reader);
                    break;
                default: throw new Exception("Cannot convert Amendment");
            }
        }

        /// <summary>
        /// String takes priority over StringArray. A default struct with both fields null throws.
        /// </summary>
        public void WriteJson(JsonWriter writer, JsonSerializer serializer)
        {
            if (String != null)
            {
                serializer.Serialize(writer, this.String);
                return;
            }
            if (StringArray != null)
            {
                serializer.Serialize(writer, this.StringArray);
                return;
            }
            throw new Exception("Union must not be null");
        }
    }
}
