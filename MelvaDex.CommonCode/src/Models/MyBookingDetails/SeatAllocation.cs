/*
 * Holds a seat value that JSON may send either as one string or as an array of strings, and keeps
 * whichever form arrived in its own field. The constructor reads the value and WriteJson writes it
 * back in the same form.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
	public struct SeatAllocation
    {
        public string String;
        public List<string> StringArray;

        public SeatAllocation(JsonReader reader, JsonSerializer serializer)
        {
            String = null;
            StringArray = null;

            // The reader's current token picks the slot. A token the reader has already typed as a
            // date also lands in String, and any other token, null included, throws.
            switch (reader.TokenType)
            {
                case JsonToken.StartArray:
                    StringArray = serializer.Deserialize<List<string>>(reader);
                    break;
                case JsonToken.String:
                case JsonToken.Date:
                    this.String = serializer.Deserialize<string>(reader);
                    break;
                default:
                    throw new Exception("Cannot convert SeatAllocation");
            }
        }

        public void WriteJson(JsonWriter writer, JsonSerializer serializer)
        {
            // String wins when both fields are set, and a default instance, with both fields null,
            // throws.
            if (String != null)
            {
                serializer.Serialize(writer, String);
                return;
            }
            if (StringArray != null)
            {
                serializer.Serialize(writer, StringArray);
                return;
            }
            throw new Exception("Union must not be null");
        }
    }
}
