/*
 * Models the booking itinerary JSON document as classes annotated for Newtonsoft.Json, where each
 * JsonProperty name maps a JSON key onto a property. Many source fields can arrive either as one
 * object or as an array of them. Paired "Union" structs hold the two alternatives: the reader
 * constructors inspect the current token and fill one field, and WriteJson writes back whichever
 * field is set, checking the single value first. Note and RailCoding use the same scheme for a
 * string versus a list of strings. Date strings are stored as text and parsed into DateTime on
 * demand by the computed Obj properties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Newtonsoft.Json;

using Prism.Mvvm;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    /// <summary>
    /// Holds an itinerary day read from a value that may be either a single object or an array;
    /// after the reader constructor runs, only the matching field is non-null.
    /// </summary>
    public struct ItineraryDayUnion
    {
        public ItineraryDay ItineraryDayClass;
        public List<ItineraryDay> ItineraryDayArray;
        /// <summary>
        /// Expects reader to sit on the first token of the value. The token type alone picks the
        /// field: StartObject fills ItineraryDayClass and StartArray fills ItineraryDayArray. Any
        /// other token, including a JSON null, throws instead of leaving both fields empty.
        /// </summary>
        public ItineraryDayUnion(JsonReader reader, JsonSerializer serializer)
        {
            // Both fields are assigned before the switch because a struct constructor must assign
            // every field before it returns; the switch then overwrites one of them.
            ItineraryDayClass = null;
            ItineraryDayArray = null;
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    ItineraryDayClass = serializer.Deserialize<ItineraryDay>(reader);
                    break;
                case JsonToken.StartArray:
                    ItineraryDayArray = serializer.Deserialize<List<ItineraryDay>>(reader);
                    break;
                default:
                    throw new Exception("Cannot convert ItineraryDayUnion");
            }
        }
        /// <summary>
        /// The single value is checked first, so if both fields were set only ItineraryDayClass
        /// would be written. A default union, such as one never filled by the reader constructor,
        /// has both fields null and throws here rather than writing a JSON null.
        /// </summary>
        public void WriteJson(JsonWriter writer, JsonSerializer serializer)
        {
            if (ItineraryDayClass != null)
            {
                serializer.Serialize(writer, ItineraryDayClass);
            }
            else if (ItineraryDayArray != null)
            {
                serializer.Serialize(writer, ItineraryDayArray);
            }
            else
            {
                throw new Exception("Union must not be null");
            }
        }
    }
    /// <summary>
    /// Root content of the itinerary; ItineraryJson wraps it under the "ItineraryDocument" key.
    /// Most dates stay as strings, and GeneratedDateObj gives the parsed form.
    /// </summary>
    public class ItineraryDocument
    {
        const string Tag = "ItineraryDocument - ";

        [JsonProperty("GeneratedDate")]
        public string GeneratedDate { get; set; }

        [JsonProperty("Status")]
        public string Status { get; set; }

        [JsonProperty("Booking")]
        public BookingInfo BookingInfo { get; set; }

        [JsonProperty("Client")]
        public Client Client { get; set; }

        [JsonProperty("Itinerary")]
        public Itinerary Itinerary { get; set; }

        [JsonProperty("Miscellaneous")]
        public TypeUnion<Miscellaneous> Miscellaneous { get; set; }

        [JsonProperty("Amendments")]
        public Amendments Amendments { get; set; }

        [JsonProperty("Cancellations")]
        public Cancellations Cancellations { get; set; }

        [JsonProperty("AdditionalInfo")]
        public AdditionalInfo AdditionalInfo { get; set; }

        [JsonProperty("AtolCertificates")]
        public AtolCertificates AtolCertificates { get; set; }

        [JsonProperty("Pricing")]
        public Pricing Pricing { get; set; }

        [JsonProperty("Payments")]
        public Payments Payments { get; set; }

        [JsonProperty("Adverts")]
        public Adverts Adverts { get; set; }

        /// <summary>
        /// Parsed again on every read and never cached, so a change to GeneratedDate shows up on
        /// the next read.
        /// </summary>
        [JsonIgnore]
        public DateTime GeneratedDateObj
        {
            get
            {
                // The bool returned by TryParse is ignored, so null, empty or unparseable text
                // such as "n/a" gives default(DateTime), the minimum DateTime value, rather than
                // an error. Callers must treat that value as "no date". Parsing uses the invariant
                // culture, so the device's regional settings do not change how the text is read.
                DateTime value;
                try
                {
                    DateTime.TryParse(GeneratedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
                    return value;
                }
                catch (Exception)
                {
                    value = default(DateTime);
                }
                return value;
            }
        }

        /// <summary>
        /// Has no JsonProperty attribute, so Newtonsoft maps it under its own property name. No
        /// code here derives it from GeneratedDate.
        /// </summary>
        public DateTime LastUpdatedDate { get; set; }
    }

    /// <summary>
    /// Outer wrapper for the whole payload: a JSON object whose "ItineraryDocument" key holds the
    /// document. Deserialize to this type, not to ItineraryDocument, when reading the full
    /// response.
    /// </summary>
    public class ItineraryJson
    {
        [JsonProperty("ItineraryDocument")]
        public ItineraryDocument ItineraryDocument { get; set; }
    }

    public class LoyaltyCards
    {
        [JsonProperty("Card")]
        public CardUnion Card { get; set; }
    }

    public class MandatoryVaccination
    {
        [JsonProperty("Description")]
        public Description Description { get; set; }
    }
    /// <summary>
    /// Unlike the other unions in this file it has no reader constructor and no WriteJson. It is
    /// filled only through the two implicit conversions below, so assigning a MandatoryVaccination
    /// or a list of them to this type produces a union with just that field set and the other null.
    /// </summary>
    public struct MandatoryVaccinationUnion
    {
        public MandatoryVaccination MandatoryVaccinationClass;
        public List<MandatoryVaccination> MandatoryVaccinationArray;

        public static implicit operator MandatoryVaccinationUnion(MandatoryVaccination MandatoryVaccinationClass) => new MandatoryVaccinationUnion { MandatoryVaccinationClass = MandatoryVaccinationClass };
        public static implicit operator MandatoryVaccinationUnion(List<MandatoryVaccination> MandatoryVaccinationArray) => new MandatoryVaccinationUnion { MandatoryVaccinationArray = MandatoryVaccinationArray };
    }

    /// <summary>
    /// Adds description and itinerary notes on top of the shared product base class.
    /// </summary>
    public class MeetAndGreet : CommonItineraryProductBase
    {
        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("ItineraryNotes")]
        public string ItineraryNotes { get; set; }

#nullable enable
        /// <summary>
        /// Turns the HTML break tags in the notes into platform line breaks for plain-text display.
        /// For example "Meet at gate&lt;br /&gt;Bring ID" becomes two lines. Only the exact form
        /// "&lt;br /&gt;" is replaced; variants such as "&lt;br&gt;" stay as they are. Null, empty
        /// or whitespace-only notes return null, so the UI can tell "no notes" apart from empty
        /// text.
        /// </summary>
        [JsonIgnore]
        public string? FormattedItineraryNotes => !string.IsNullOrWhiteSpace(ItineraryNotes) ? ItineraryNotes.Replace("<br />", Environment.NewLine) : null;
#nullable restore
    }
    /// <summary>
    /// Miscellaneous booking item. Its Passenger value may be one passenger or a list, as handled
    /// by PassengerUnion.
    /// </summary>
    public class Miscellaneous
    {
        [JsonProperty("ProductId")]
        public long ProductId { get; set; }

        [JsonProperty("VoucherReady")]
        public bool VoucherReady { get; set; }

        [JsonProperty("DisplayIfPricelessItineraryCopy")]
        public bool DisplayIfPricelessItineraryCopy { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("ItineraryNotes")]
        public string ItineraryNotes { get; set; }

        [JsonProperty("AdditionalInfo")]
        public string AdditionalInfo { get; set; }

        [JsonProperty("Passenger")]
        public PassengerUnion Passenger { get; set; }

#nullable enable
        /// <summary>
        /// Same conversion as MeetAndGreet.FormattedItineraryNotes: exact "&lt;br /&gt;" tags
        /// become Environment.NewLine, and blank notes give null.
        /// </summary>
        [JsonIgnore]
        public string? FormattedItineraryNotes => !string.IsNullOrWhiteSpace(ItineraryNotes) ? ItineraryNotes.Replace("<br />", Environment.NewLine) : null;
#nullable restore
    }

    /// <summary>
    /// A note that may be a single string or an array of strings. The reader constructor fills
    /// exactly one of String and StringArray.
    /// </summary>
    public struct Note
    {
        public string String;
        public List<string> StringArray;
        public Note(JsonReader reader, JsonSerializer serializer)
        {
            String = null;
            StringArray = null;
            switch (reader.TokenType)
            {
                case JsonToken.StartArray:
                    StringArray = serializer.Deserialize<List<string>>(reader);
                    break;
                // Under its default date handling Newtonsoft reports date-like strings as Date
                // tokens. Handling that token here lets such a note still land in String instead
                // of falling through to the exception.
                case JsonToken.Date:
                case JsonToken.String:
                    String = serializer.Deserialize<string>(reader);
                    break;
                default:
                    throw new Exception("Cannot convert Note");
            }
        }
        /// <summary>
        /// String takes priority over StringArray. A default Note with neither field set throws
        /// instead of writing null.
        /// </summary>
        public void WriteJson(JsonWriter writer, JsonSerializer serializer)
        {
            if (String != null)
            {
                serializer.Serialize(writer, String);
            }
            else if (StringArray != null)
            {
                serializer.Serialize(writer, StringArray);
            }
            else
            {
                throw new Exception("Union must not be null");
            }
        }
    }

    public class Notes
    {
        [JsonProperty("Note")]
        public Note Note { get; set; }
    }

    /// <summary>
    /// ATOL package certificate details. Products and Passengers are nested objects whose inner
    /// items may each be a single object or an array.
    /// </summary>
    public class PackageCertificate
    {
        [JsonProperty("PackageDetails")]
        public string PackageDetails { get; set; }

        [JsonProperty("Products")]
        public Products Products { get; set; }

        [JsonProperty("Passengers")]
        public Passengers Passengers { get; set; }

        [JsonProperty("Issuer")]
        public string Issuer { get; set; }

        [JsonProperty("AtolNumber")]
        public string AtolNumber { get; set; }

        [JsonProperty("ArrangerName")]
        public string ArrangerName { get; set; }

        [JsonProperty("ArrangerPhoneNumber")]
        public string ArrangerPhoneNumber { get; set; }

        [JsonProperty("ArrangerEmailAddress")]
        public string ArrangerEmailAddress { get; set; }

        [JsonProperty("ArrangerReference")]
        public string ArrangerReference { get; set; }
    }

    /// <summary>
    /// Certificate container that accepts either one certificate object or an array of them.
    /// </summary>
    public struct PackageCertificateUnion
    {
        public PackageCertificate PackageCertificateClass;
        public List<PackageCertificate> PackageCertificateArray;
        /// <summary>
        /// StartObject fills PackageCertificateClass and StartArray fills PackageCertificateArray.
        /// Every other token throws, and both fields are first set to null to satisfy the struct
        /// assignment rule.
        /// </summary>
        public PackageCertificateUnion(JsonReader reader, JsonSerializer serializer)
        {
            PackageCertificateClass = null;
            PackageCertificateArray = null;
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    PackageCertificateClass = serializer.Deserialize<PackageCertificate>(reader);
                    break;
                case JsonToken.StartArray:
                    PackageCertificateArray = serializer.Deserialize<List<PackageCertificate>>(reader);
                    break;
                default:
                    throw new Exception("Cannot convert PackageCertificateUnion");
            }
        }
        /// <summary>
        /// Writes the single certificate if present, otherwise the list. A union with neither set
        /// throws.
        /// </summary>
        public void WriteJson(JsonWriter writer, JsonSerializer serializer)
        {
            if (PackageCertificateClass != null)
            {
                serializer.Serialize(writer, PackageCertificateClass);
            }
            else if (PackageCertificateArray != null)
            {
                serializer.Serialize(writer, PackageCertificateArray);
            }
            else
            {
                throw new Exception("Union must not be null");
            }
        }
    }

    /// <summary>
    /// Age is kept as the raw JSON string and is not parsed into a number here.
    /// </summary>
    public class Passenger
    {
        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Infant")]
        public bool Infant { get; set; }

        [JsonProperty("Age")]
        public string Age { get; set; }
    }

    /// <summary>
    /// Count and EstimatedTextWidth are read as given in the JSON. Nothing here checks Count
    /// against the number of entries in Passenger.
    /// </summary>
    public class Passengers
    {
        [JsonProperty("Count")]
        public long Count { get; set; }

        [JsonProperty("EstimatedTextWidth")]
        public double EstimatedTextWidth { get; set; }

        [JsonProperty("Passenger")]
        public PassengerUnion Passenger { get; set; }
    }

    /// <summary>
    /// One passenger or a list of passengers, chosen by the JSON token type.
    /// </summary>
    public struct PassengerUnion
    {
        public Passenger PassengerClass;
        public List<Passenger> PassengerArray;

        /// <summary>
        /// StartObject gives PassengerClass and StartArray gives PassengerArray. Any other token,
        /// including null, throws.
        /// </summary>
        public PassengerUnion(JsonReader reader, JsonSerializer serializer)
        {
            PassengerClass = null;
            PassengerArray = null;
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    PassengerClass = serializer.Deserialize<Passenger>(reader);
                    break;
                case JsonToken.StartArray:
                    PassengerArray = serializer.Deserialize<List<Passenger>>(reader);
                    break;
                default:
                    throw new Exception("Cannot convert PassengerUnion");
            }
        }
        /// <summary>
        /// The single passenger takes precedence. With both fields null the write throws.
        /// </summary>
        public void WriteJson(JsonWriter writer, JsonSerializer serializer)
        {
            if (PassengerClass != null)
            {
                serializer.Serialize(writer, PassengerClass);
            }
            else if (PassengerArray != null)
            {
                serializer.Serialize(writer, PassengerArray);
            }
            else
            {
                throw new Exception("Union must not be null");
            }
        }
    }

    public class Passport
    {
        [JsonProperty("Country")]
        public string Country { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }
    }
    /// <summary>
    /// A passport requirement given as one object or as an array.
    /// </summary>
    public struct PassportUnion
    {
        public Passport PassportClass;
        public List<Passport> PassportArray;

        /// <summary>
        /// Fills PassportClass on StartObject or PassportArray on StartArray, and throws otherwise.
        /// </summary>
        public PassportUnion(JsonReader reader, JsonSerializer serializer)
        {
            PassportClass = null;
            PassportArray = null;
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    PassportClass = serializer.Deserialize<Passport>(reader);
                    break;
                case JsonToken.StartArray:
                    PassportArray = serializer.Deserialize<List<Passport>>(reader);
                    break;
                default:
                    throw new Exception("Cannot convert PassportUnion");
            }
        }
        /// <summary>
        /// Serializes whichever field is non-null, checking PassportClass first, and throws when
        /// both are null.
        /// </summary>
        public void WriteJson(JsonWriter writer, JsonSerializer serializer)
        {
            if (PassportClass != null)
            {
                serializer.Serialize(writer, PassportClass);
            }
            else if (PassportArray != null)
            {
                serializer.Serialize(writer, PassportArray);
            }
            else
            {
                throw new Exception("Union must not be null");
            }
        }
    }

    /// <summary>
    /// Inherits BindableBase so that IsLast can raise change notifications to bound views. The
    /// remaining properties are plain data read from JSON.
    /// </summary>
    public class Payment : BindableBase
    {
        const string Tag = "Payment - ";

        /// <summary>
        /// Backing field for IsLast, written only through SetProperty so that change notification
        /// is not skipped.
        /// </summary>
        bool m_isLast;

        [JsonProperty("Date")]
        public string Date { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("CardHolder")]
        public string CardHolder { get; set; }

        [JsonProperty("CardNumber")]
        public string CardNumber { get; set; }

        [JsonProperty("Amount")]
        public decimal Amount { get; set; }

        /// <summary>
        /// Same parsing rule as GeneratedDateObj: invariant culture, with default(DateTime) for a
        /// missing or unparseable Date.
        /// </summary>
        [JsonIgnore]
        public DateTime DateObj
        {
            get
            {
                DateTime value;
                try
                {
                    DateTime.TryParse(Date, CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
                    return value;
                }
                catch (Exception)
                {
                    value = default(DateTime);
                }
                return value;
            }
        }

        /// <summary>
        /// SetProperty stores the value and raises PropertyChanged only when the new value differs
        /// from the old one. No code here sets it. It has no JsonIgnore, so Newtonsoft also maps it
        /// under its own name.
        /// </summary>
        public bool IsLast { get => m_isLast; set => SetProperty(ref m_isLast, value); }
    }

    public class Payments
    {
        [JsonProperty("Payment")]
        public PaymentUnion Payment { get; set; }
    }

    /// <summary>
    /// A payment value that arrives as one object or as an array.
    /// </summary>
    public struct PaymentUnion
    {
        public Payment PaymentClass;
        public List<Payment> PaymentArray;

        /// <summary>
        /// StartObject sets PaymentClass and StartArray sets PaymentArray. Any other token throws
        /// "Cannot convert PaymentUnion".
        /// </summary>
        public PaymentUnion(JsonReader reader, JsonSerializer serializer)
        {
            PaymentClass = null;
            PaymentArray = null;
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    PaymentClass = serializer.Deserialize<Payment>(reader);
                    break;
                case JsonToken.StartArray:
                    PaymentArray = serializer.Deserialize<List<Payment>>(reader);
                    break;
                default:
                    throw new Exception("Cannot convert PaymentUnion");
            }
        }
        /// <summary>
        /// PaymentClass is preferred when both fields are set. A union with neither set throws.
        /// </summary>
        public void WriteJson(JsonWriter writer, JsonSerializer serializer)
        {
            if (PaymentClass != null)
            {
                serializer.Serialize(writer, PaymentClass);
            }
            else if (PaymentArray != null)
            {
                serializer.Serialize(writer, PaymentArray);
            }
            else
            {
                throw new Exception("Union must not be null");
            }
        }
    }

    /// <summary>
    /// Unlike the string dates elsewhere, BalanceDueDate is typed DateTime?, so Newtonsoft parses
    /// it during deserialization and leaves it null when the key is absent or null.
    /// </summary>
    public class Pricing
    {
        [JsonProperty("PricingItem")]
        public PricingItemUnion PricingItem { get; set; }

        [JsonProperty("Outstanding")]
        public decimal Outstanding { get; set; }

        [JsonProperty("BalanceDueDate")]
        public DateTime? BalanceDueDate { get; set; }
    }

    public class PricingItem
    {
        [JsonProperty("Label")]
        public string Label { get; set; }

        [JsonProperty("Value")]
        public decimal Value { get; set; }

        ///  <summary>
        ///  If 'true' then also display for Agent Customer Copy - used for negative Pricing Items e.g. Discounts
        ///  </summary>
        [JsonProperty("DisplayIfAgentCustomerCopy")]
        public bool DisplayIfAgentCustomerCopy { get; set; }
    }
    /// <summary>
    /// One pricing line or a list of them, chosen by token type.
    /// </summary>
    public struct PricingItemUnion
    {
        public PricingItem PricingItemClass;
        public List<PricingItem> PricingItemArray;

        /// <summary>
        /// Fills PricingItemClass for an object and PricingItemArray for an array. Any other token
        /// throws.
        /// </summary>
        public PricingItemUnion(JsonReader reader, JsonSerializer serializer)
        {
            PricingItemClass = null;
            PricingItemArray = null;
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    PricingItemClass = serializer.Deserialize<PricingItem>(reader);
                    break;
                case JsonToken.StartArray:
                    PricingItemArray = serializer.Deserialize<List<PricingItem>>(reader);
                    break;
                default:
                    throw new Exception("Cannot convert PricingItemUnion");
            }
        }
        /// <summary>
        /// Writes the single item first if present, otherwise the list. It throws when both fields
        /// are null.
        /// </summary>
        public void WriteJson(JsonWriter writer, JsonSerializer serializer)
        {
            if (PricingItemClass != null)
            {
                serializer.Serialize(writer, PricingItemClass);
            }
            else if (PricingItemArray != null)
            {
                serializer.Serialize(writer, PricingItemArray);
            }
            else
            {
                throw new Exception("Union must not be null");
            }
        }
    }

    /// <summary>
    /// A class to contain the Notes model data.
    /// </summary>
    public class PrivateNotes
    {
        /// <summary>
        /// Content contains the notes.
        /// </summary>
        [JsonProperty("content")]
        public string Content { get; set; }

        /// <summary>
        /// lastSaved is the date for when the notes were last saved, when saving notes offline we do not have access to a date
        /// as we make the call later when we are connected to the internet, so we use a blank datetime.
        /// In those instances we use the LastSavedOffline property below to get a date.
        /// </summary>
        [JsonProperty("lastSaved")]
        public DateTime? LastSaved { get; set; }

        /// <summary>
        /// isSavedOfflineOnly is a flag to show the UI whether we are allowed to edit our note.
        /// When first load we will not know whether we are online or offline, so we set this property
        /// when calling the Api and we can return results based on whether we are online or offline.
        /// </summary>
        public bool IsSavedOfflineOnly { get; set; }

        /// <summary>
        /// LastSavedOffline is a date used for UI, when we save offline we will have no meaningful value for lastSaved property above
        /// In these instance, we save the current date and time in this property so we can use it when binding the Text property.
        /// </summary>
        public DateTime? LastSavedOffline { get; set; }
    }

    /// <summary>
    /// Segments is a count read straight from the JSON as a long.
    /// </summary>
    public class Product
    {
        [JsonProperty("Type")]
        public string Type { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("Segments")]
        public long Segments { get; set; }
    }

    /// <summary>
    /// TotalPrice is taken as given and is not summed from the Product entries.
    /// </summary>
    public class Products
    {
        [JsonProperty("TotalPrice")]
        public decimal TotalPrice { get; set; }

        [JsonProperty("Product")]
        public ProductUnion Product { get; set; }
    }

    /// <summary>
    /// One product or a list of products, chosen from the JSON token.
    /// </summary>
    public struct ProductUnion
    {
        public Product ProductClass;
        public List<Product> ProductArray;

        /// <summary>
        /// StartObject fills ProductClass and StartArray fills ProductArray. Other tokens throw
        /// after both fields have been set to null.
        /// </summary>
        public ProductUnion(JsonReader reader, JsonSerializer serializer)
        {
            ProductClass = null;
            ProductArray = null;
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    ProductClass = serializer.Deserialize<Product>(reader);
                    break;
                case JsonToken.StartArray:
                    ProductArray = serializer.Deserialize<List<Product>>(reader);
                    break;
                default:
                    throw new Exception("Cannot convert ProductUnion");
            }
        }
        /// <summary>
        /// ProductClass wins over ProductArray, and a union with neither set throws.
        /// </summary>
        public void WriteJson(JsonWriter writer, JsonSerializer serializer)
        {
            if (ProductClass != null)
            {
                serializer.Serialize(writer, ProductClass);
            }
            else if (ProductArray != null)
            {
                serializer.Serialize(writer, ProductArray);
            }
            else
            {
                throw new Exception("Union must not be null");
            }
        }
    }
    /// <summary>
    /// Rail coding that may be a single string or an array of strings, with the same layout as
    /// Note.
    /// </summary>
    public struct RailCoding
    {
        public string String;
        public List<string> StringArray;

        public RailCoding(JsonReader reader, JsonSerializer serializer)
        {
            String = null;
            StringArray = null;
            switch (reader.TokenType)
            {
                case JsonToken.StartArray:
                    StringArray = serializer.Deserialize<List<string>>(reader);
                    break;
                // A Date token is accepted as well as String, so a coding value that Newtonsoft's
                // date detection reads as a date still ends up in String.
                case JsonToken.Date:
                case JsonToken.String:
                    String = serializer.Deserialize<string>(reader);
                    break;
                default:
                    throw new Exception("Cannot convert RailCoding");
            }
        }
        /// <summary>
        /// String is checked before StringArray. A default RailCoding throws when written.
        /// </summary>
        public void WriteJson(JsonWriter writer, JsonSerializer serializer)
        {
            if (String != null)
            {
                serializer.Serialize(writer, String);
            }
            else if (StringArray != null)
            {
                serializer.Serialize(writer, StringArray);
            }
            else
            {
                throw new Exception("Union must not be null");
            }
        }
    }

    public class RecommendedVaccination
    {
        [JsonProperty("Description")]
        public Description Description { get; set; }
    }
    /// <summary>
    /// Like MandatoryVaccinationUnion, it is built only through its implicit conversions and has no
    /// reader constructor or WriteJson. A converted value has exactly one field set.
    /// </summary>
    public struct RecommendedVaccinationUnion
    {
        public RecommendedVaccination RecommendedVaccinationClass;
        public List<RecommendedVaccination> RecommendedVaccinationArray;

        public static implicit operator RecommendedVaccinationUnion(RecommendedVaccination RecommendedVaccinationClass) => new RecommendedVaccinationUnion { RecommendedVaccinationClass = RecommendedVaccinationClass };
        public static implicit operator RecommendedVaccinationUnion(List<RecommendedVaccination> RecommendedVaccinationArray) => new RecommendedVaccinationUnion { RecommendedVaccinationArray = RecommendedVaccinationArray };
    }
}
