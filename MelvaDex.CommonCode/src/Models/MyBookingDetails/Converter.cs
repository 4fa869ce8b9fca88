using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    /// <summary>
    /// Serializer settings for the booking detail document. Dates are left as text until a
    /// property asks for a DateTime, and every union struct is read through UnionConverter.
    /// </summary>
    public static class Converter
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters = { new UnionConverter() },
        };
    }

    /// <summary>
    /// Reads a field that holds either one object or a list into its union struct. Structs with a
    /// (JsonReader, JsonSerializer) constructor read themselves and write through their WriteJson;
    /// the others (e.g. MandatoryVaccinationUnion) are built with their implicit conversion from
    /// the single item or from the list. As with the constructors, any other token throws.
    /// </summary>
    internal class UnionConverter : JsonConverter
    {
        private static readonly Type[] JsonArgumentTypes = { typeof(JsonReader), typeof(JsonSerializer) };

        public override bool CanConvert(Type objectType) =>
            objectType.IsValueType
            && objectType.Namespace == typeof(UnionConverter).Namespace
            && (objectType.GetConstructor(JsonArgumentTypes) != null || GetImplicitConversions(objectType).Any());

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var constructor = objectType.GetConstructor(JsonArgumentTypes);
            if (constructor != null)
            {
                return constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, new object[] { reader, serializer }, null);
            }

            if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
            {
                bool isList = reader.TokenType == JsonToken.StartArray;
                var conversion = GetImplicitConversions(objectType)
                    .FirstOrDefault(method => typeof(IList).IsAssignableFrom(method.GetParameters()[0].ParameterType) == isList);
                if (conversion != null)
                {
                    var value = serializer.Deserialize(reader, conversion.GetParameters()[0].ParameterType);
                    return conversion.Invoke(null, new[] { value });
                }
            }

            throw new Exception("Cannot convert " + objectType.Name);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var writeJson = value.GetType().GetMethod(nameof(this.WriteJson), new[] { typeof(JsonWriter), typeof(JsonSerializer) });
            if (writeJson != null)
            {
                writeJson.Invoke(value, BindingFlags.DoNotWrapExceptions, null, new object[] { writer, serializer }, null);
                return;
            }

            var item = value.GetType().GetFields().Select(field => field.GetValue(value)).FirstOrDefault(field => field != null);
            if (item == null)
            {
                throw new Exception("Union must not be null");
            }
            serializer.Serialize(writer, item);
        }

        private static MethodInfo[] GetImplicitConversions(Type objectType) =>
            objectType.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(method => method.Name == "op_Implicit" && method.ReturnType == objectType).ToArray();
    }
}
