/*
 * Models a loyalty card, plus the CardUnion struct for a field that holds either one card or a
 * list of cards. UnionConverter calls the constructor that takes a reader, and that constructor
 * switches on the current token. WriteJson writes back the field that was filled.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    /// <summary>
    /// An airline loyalty card of a passenger, shown as "Number - Name".
    /// </summary>
    public class Card
    {
        [JsonProperty("Number")]
        public string Number { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// One loyalty card or a list of them. Exactly one field is set after reading.
    /// </summary>
    public struct CardUnion
    {
        public Card CardClass;
        /// <summary>
        /// A List here, not an array as in CancellationUnion, so code matching this union tests for
        /// List&lt;Card&gt;.
        /// </summary>
        public List<Card> CardArray;

        public CardUnion(JsonReader reader, JsonSerializer serializer)
        {
            CardClass = null;
            CardArray = null;
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    CardClass = serializer.Deserialize<Card>(reader);
                    break;
                case JsonToken.StartArray:
                    CardArray = serializer.Deserialize<List<Card>>(reader);
                    break;
                default:
                    // Any token other than the start of an object or an array throws.
                    throw new Exception("Cannot convert CardUnion");
            }
        }
        public void WriteJson(JsonWriter writer, JsonSerializer serializer)
        {
            // The single card is checked first, so it wins if both fields are set.
            if (CardClass != null)
            {
                serializer.Serialize(writer, CardClass);
            }
            else if (CardArray != null)
            {
                serializer.Serialize(writer, CardArray);
            }
            else
            {
                throw new Exception("Union must not be null");
            }
        }
    }
}
