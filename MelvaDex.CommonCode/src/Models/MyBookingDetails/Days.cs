/*
 * Reads booking-day data whose JSON shape varies. Days holds a DayUnion, and the DayUnion,
 * Description, Highlight and Item structs each accept either one value or an array of values. Each
 * struct's constructor looks at the reader's current token and fills exactly one of its two
 * fields, leaving the other null. WriteJson then writes whichever field is set, so a value read as
 * a single object is written back as a single object, not as a list.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails {
    /// <summary>
    /// Represents the available booking days in the booking.
    /// </summary>
    public partial class Days {
        /// <summary>
        /// Holds either a single Day or a list of days, depending on the token the API sends.
        /// </summary>
        [JsonProperty("Day")]
        public DayUnion Day { get; set; }
    }

    // Converter classes to cast either { ... } or [ { ... } ]
    // to List<Day>
    public partial struct DayUnion {
        /// <summary>
        /// Set only when the token was an object, in which case DayArray stays null; for an array
        /// it is the other way round.
        /// </summary>
        public Day DayClass;
        public List<Day> DayArray;

        /// <summary>
        /// The reader must be positioned on the value's first token. For example, StartArray fills
        /// DayArray and StartObject fills DayClass, while a null, number or string token throws.
        /// </summary>
        public DayUnion(JsonReader reader, JsonSerializer serializer) {
            // Both fields are assigned before the switch because a struct constructor must set
            // every field before it returns.
            DayClass = null;
            DayArray = null;

            switch (reader.TokenType) {
                case JsonToken.StartArray:
                    DayArray = serializer.Deserialize<List<Day>>(reader);
                    break;
                case JsonToken.StartObject:
                    DayClass = serializer.Deserialize<Day>(reader);
                    break;
                default:
                    throw new Exception("Cannot convert DayUnion");
            }
        }

        /// <summary>
        /// DayClass is checked first, so if both fields were set, only the single day is written. A
        /// default DayUnion with neither field set throws.
        /// </summary>
        public void WriteJson(JsonWriter writer, JsonSerializer serializer) {
            if (DayClass != null) {
                serializer.Serialize(writer, DayClass);
            } else if (DayArray != null) {
                serializer.Serialize(writer, DayArray);
            } else {
                throw new Exception("Union must not be null");
            }
        }
    }

    public partial struct Description {
        public string String;
        public List<string> StringArray;

        /// <summary>
        /// Same one-or-many pattern for strings: a plain string sets String and an array sets
        /// StringArray.
        /// </summary>
        public Description(JsonReader reader, JsonSerializer serializer) {
            String = null;
            StringArray = null;

            switch (reader.TokenType) {
                case JsonToken.StartArray:
                    StringArray = serializer.Deserialize<List<string>>(reader);
                    break;
                case JsonToken.String:
                // Json.NET can report date-like strings as Date tokens when date parsing is on;
                // these are read into String rather than rejected.
                case JsonToken.Date:
                    String = serializer.Deserialize<string>(reader);
                    break;
                default:
                    throw new Exception("Cannot convert Description");
            }
        }

        public void WriteJson(JsonWriter writer, JsonSerializer serializer) {
            if (String != null) {
                serializer.Serialize(writer, String);
            } else if (StringArray != null) {
                serializer.Serialize(writer, StringArray);
            } else {
                throw new Exception("Union must not be null");
            }
        }
    }

    public partial struct Highlight {
        public string String;
        public List<string> StringArray;

        /// <summary>
        /// Identical to Description; only the error message differs.
        /// </summary>
        public Highlight(JsonReader reader, JsonSerializer serializer) {
            String = null;
            StringArray = null;

            switch (reader.TokenType) {
                case JsonToken.StartArray:
                    StringArray = serializer.Deserialize<List<string>>(reader);
                    break;
                case JsonToken.String:
                case JsonToken.Date:
                    String = serializer.Deserialize<string>(reader);
                    break;
                default:
                    throw new Exception("Cannot convert Highlight");
            }
        }

        public void WriteJson(JsonWriter writer, JsonSerializer serializer) {
            if (String != null) {
                serializer.Serialize(writer, String);
            } else if (StringArray != null) {
                serializer.Serialize(writer, StringArray);
            } else {
                throw new Exception("Union must not be null");
            }
        }
    }

    public partial struct Item {
        public string String;
        public List<string> StringArray;

        /// <summary>
        /// Used by Includes and DoesNotInclude, and behaves like Description and Highlight.
        /// </summary>
        public Item(JsonReader reader, JsonSerializer serializer) {
            String = null;
            StringArray = null;

            switch (reader.TokenType) {
                case JsonToken.StartArray:
                    StringArray = serializer.Deserialize<List<string>>(reader);
                    break;
                case JsonToken.String:
                case JsonToken.Date:
                    String = serializer.Deserialize<string>(reader);
                    break;
                default:
                    throw new Exception("Cannot convert Item");
            }
        }

        public void WriteJson(JsonWriter writer, JsonSerializer serializer) {
            if (String != null) {
                serializer.Serialize(writer, String);
            } else if (StringArray != null) {
                serializer.Serialize(writer, StringArray);
            } else {
                throw new Exception("Union must not be null");
            }
        }
    }
}
