/*
 * Holds a JSON value that may be either one object or an array of the same element type; the
 * constructor fills exactly one of the two fields, and WriteJson writes back whichever is present.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    public struct TypeUnion<T>
    {
        public T Type;
        public List<T> TypeArray;

        public TypeUnion(JsonReader reader, JsonSerializer serializer)
        {
            Type = default(T);
            TypeArray = null;

            // The reader must sit on the value's first token: an object fills Type, an array fills
            // TypeArray, and any other token, including a JSON null, throws.
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    Type = serializer.Deserialize<T>(reader);
                    break;
                case JsonToken.StartArray:
                    TypeArray = serializer.Deserialize<List<T>>(reader);
                    break;
                default:
                    throw new Exception("Cannot convert TypeUnion");
            }
        }

        public void WriteJson(JsonWriter writer, JsonSerializer serializer)
        {
            // Type is checked first, so it is written when both fields are set; for a value-type T
            // it is never null, so TypeArray is never written.
            if (Type != null)
            {
                serializer.Serialize(writer, Type);
                return;
            }

            if (TypeArray != null)
            {
                serializer.Serialize(writer, TypeArray);
                return;
            }

            throw new Exception("Union must not be null");
        }
    }
}
