using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    /// <summary>
    /// A travel document (e.g. an e-ticket) listed in the additional info. Type "O" marks the
    /// outward one.
    /// </summary>
    public class Voucher
    {
        [JsonProperty("Type")]
        public string Type { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("Url")]
        public string Url { get; set; }
    }

    /// <summary>
    /// One voucher or a list of them. Exactly one field is set after reading.
    /// </summary>
    public struct VoucherUnion
    {
        public Voucher VoucherClass;
        public List<Voucher> VoucherArray;

        public VoucherUnion(JsonReader reader, JsonSerializer serializer)
        {
            VoucherClass = null;
            VoucherArray = null;
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    VoucherClass = serializer.Deserialize<Voucher>(reader);
                    break;
                case JsonToken.StartArray:
                    VoucherArray = serializer.Deserialize<List<Voucher>>(reader);
                    break;
                default:
                    throw new Exception("Cannot convert VoucherUnion");
            }
        }
        public void WriteJson(JsonWriter writer, JsonSerializer serializer)
        {
            if (VoucherClass != null)
            {
                serializer.Serialize(writer, VoucherClass);
            }
            else if (VoucherArray != null)
            {
                serializer.Serialize(writer, VoucherArray);
            }
            else
            {
                throw new Exception("Union must not be null");
            }
        }
    }
}
