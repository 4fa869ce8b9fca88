/*
 * Holds a JSON field that is either a single Cancellation object or an array of them.
 * UnionConverter finds the (JsonReader, JsonSerializer) constructor and calls it while reading.
 * WriteJson writes back whichever field is set, so a value that was read keeps the same shape when
 * written.
 */
using System;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    /// <summary>
    /// One cancellation or a list of them. The list form is an array, as the price summary
    /// matches it with "is Cancellation[]".
    /// </summary>
    public struct CancellationUnion
    {
        public Cancellation CancellationClass;
        public Cancellation[] CancellationArray;

        public CancellationUnion(JsonReader reader, JsonSerializer serializer)
        {
            // A struct constructor must assign every field, so both start null and exactly one is
            // filled below.
            CancellationClass = null;
            CancellationArray = null;
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    CancellationClass = serializer.Deserialize<Cancellation>(reader);
                    break;
                case JsonToken.StartArray:
                    CancellationArray = serializer.Deserialize<Cancellation[]>(reader);
                    break;
                default:
                    // Any token other than the start of an object or an array, such as a scalar,
                    // throws.
                    throw new Exception("Cannot convert CancellationUnion");
            }
        }
        public void WriteJson(JsonWriter writer, JsonSerializer serializer)
        {
            // The single object is checked first, so it wins if both fields are set.
            if (CancellationClass != null)
            {
                serializer.Serialize(writer, CancellationClass);
            }
            else if (CancellationArray != null)
            {
                serializer.Serialize(writer, CancellationArray);
            }
            else
            {
                throw new Exception("Union must not be null");
            }
        }
    }
}
