using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MelvaDex.CommonCode.Models.MyBookingDetails {
    /// <summary>
    /// Represents the flight only booking (FOB) certificate details.
    /// </summary>
    public partial class FlightOnlyCertificate {
        [JsonProperty("Products")]
        /// <summary>
        /// Represents the products in FOB.
        /// </summary>
        public Products Products { get; set; }

        [JsonProperty("Passengers")]
        /// <summary>
        /// Represents the passengers list in FOB.
        /// </summary>
        public Passengers Passengers { get; set; }

        [JsonProperty("Issuer")]
        /// <summary>
        /// Represents the issuer name in FOB.
        /// </summary>
        public string Issuer { get; set; }

        [JsonProperty("AtolNumber")]
        /// <summary>
        /// Represents the total associated licenses number in FOB.
        /// </summary>
        public string AtolNumber { get; set; }

        [JsonProperty("ArrangerName")]
        /// <summary>
        /// Represents the agent name in FOB.
        /// </summary>
        public string ArrangerName { get; set; }

        [JsonProperty("ArrangerPhoneNumber")]
        /// <summary>
        /// Represents the agent phone number in FOB.
        /// </summary>
        public string ArrangerPhoneNumber { get; set; }

        [JsonProperty("ArrangerEmailAddress")]
        /// <summary>
        /// Represents the agent email in FOB.
        /// </summary>
        public string ArrangerEmailAddress { get; set; }

        [JsonProperty("ArrangerReference")]
        /// <summary>
        /// Represents the booking reference in FOB.
        /// </summary>
        public string ArrangerReference { get; set; }
    }

    // Converter classes to cast either { ... } or [ { ... } ]
    // to List<FlightOnlyCertificate> 
    public partial struct FlightOnlyCertificateUnion {
        public FlightOnlyCertificate FlightOnlyCertificateClass;
        public List<FlightOnlyCertificate> FlightOnlyCertificateArray;

        /// <summary>
        /// The certificate may arrive as one object or as an array. Any other token throws.
        /// </summary>
        public FlightOnlyCertificateUnion(JsonReader reader, JsonSerializer serializer) {
            FlightOnlyCertificateClass = null;
            FlightOnlyCertificateArray = null;

            switch (reader.TokenType) {
                case JsonToken.StartArray:
                    FlightOnlyCertificateArray = serializer.Deserialize<List<FlightOnlyCertificate>>(reader);
                    break;
                case JsonToken.StartObject:
                    FlightOnlyCertificateClass = serializer.Deserialize<FlightOnlyCertificate>(reader);
                    break;
                default:
                    throw new Exception("Cannot convert FlightOnlyCertificateUnion");
            }
        }

        public void WriteJson(JsonWriter writer, JsonSerializer serializer) {
            if (FlightOnlyCertificateClass != null) {
                serializer.Serialize(writer, FlightOnlyCertificateClass);
            } else if (FlightOnlyCertificateArray != null) {
                serializer.Serialize(writer, FlightOnlyCertificateArray);
            } else {
                throw new Exception("Union must not be null");
            }
        }
    }
}
