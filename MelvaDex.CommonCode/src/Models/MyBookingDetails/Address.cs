/*
 * Lets an address line arrive as either one string or an array of strings. The AddressLine struct
 * reads whichever shape the current JSON token starts and writes back whichever field is set.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    public class Address
    {
        [JsonProperty("AddressLine")]
        public AddressLine AddressLine { get; set; }
    }

    public struct AddressLine
    {
        public string String;
        public List<string> StringArray;

        /// <summary>
        /// Branches on the reader's current token. StartArray fills StringArray. String or Date
        /// fills String, so a date-like value is kept as text. Any other token, such as null or an
        /// object, throws. Exactly one field ends up non-null.
        /// </summary>
        public AddressLine(JsonReader reader, JsonSerializer serializer)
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
                default: throw new Exception("Cannot convert AddressLine");
            }
        }

        /// <summary>
        /// String is checked before StringArray. A default struct with both fields null throws
        /// rather than writing JSON null.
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
