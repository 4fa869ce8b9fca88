/*
 * Models the vaccination advice in a booking's details as read by Newtonsoft.Json, where some
 * fields arrive either as one object or as a list. VaccinationUnion fills whichever field matches
 * the token the reader is on, and writes back whichever one is set. Vaccination's computed
 * Description properties flatten the mandatory and recommended groups into newline-joined text for
 * display, dropping blank lines, so views bind to plain strings instead of the union shapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    /// <summary>
    /// Health advice on vaccinations: an intro script, up to two links and the advice per country.
    /// </summary>
    public class VaccinationInfo
    {
        [JsonProperty("Script")]
        public string Script { get; set; }

        [JsonProperty("Url1")]
        public string Url1 { get; set; }

        [JsonProperty("Url2")]
        public string Url2 { get; set; }

        [JsonProperty("Vaccination")]
        public VaccinationUnion Vaccinations { get; set; }
    }

    /// <summary>
    /// The vaccinations of one country. The Description texts join each group's lines for display
    /// and are null when the group is absent or blank.
    /// </summary>
    public class Vaccination
    {
        [JsonProperty("Country")]
        public string Country { get; set; }

        [JsonProperty("MandatoryVaccination")]
        public MandatoryVaccinationUnion MandatoryVaccination { get; set; }

        [JsonProperty("RecommendedVaccination")]
        public RecommendedVaccinationUnion RecommendedVaccination { get; set; }

        /// <summary>
        /// One certificate requirement as a string, or several as a list.
        /// </summary>
        [JsonProperty("CertificateVaccination")]
        public Description CertificateVaccination { get; set; }

        /// <summary>
        /// A single class takes precedence over the array. When neither is set, null reaches
        /// JoinDescriptions and this property is null.
        /// </summary>
        [JsonIgnore]
        public string MandatoryVaccinationDescription => JoinDescriptions(this.MandatoryVaccination.MandatoryVaccinationClass != null
            ? new[] { this.MandatoryVaccination.MandatoryVaccinationClass.Description }
            : this.MandatoryVaccination.MandatoryVaccinationArray?.Select(vaccination => vaccination.Description));

        [JsonIgnore]
        public string RecommendedVaccinationDescription => JoinDescriptions(this.RecommendedVaccination.RecommendedVaccinationClass != null
            ? new[] { this.RecommendedVaccination.RecommendedVaccinationClass.Description }
            : this.RecommendedVaccination.RecommendedVaccinationArray?.Select(vaccination => vaccination.Description));

        /// <summary>
        /// This is the list form of the certificate field. CertificateVaccinationDescription below
        /// gives the single-string form.
        /// </summary>
        [JsonIgnore]
        public List<string> CertificateVaccinationDescriptions => this.CertificateVaccination.StringArray;

        [JsonIgnore]
        public string CertificateVaccinationDescription => this.CertificateVaccination.String;

        private static string JoinDescriptions(IEnumerable<Description> descriptions)
        {
            // Each Description contributes its String when set, otherwise every item of its
            // StringArray, otherwise nothing, and blank lines are then dropped. Example: {String
            // "Yellow fever"} and {StringArray ["Hep A", " "]} give "Yellow fever" and "Hep A" on
            // two lines.
            var lines = descriptions?
                .SelectMany(description => description.String != null ? new List<string> { description.String } : description.StringArray ?? new List<string>())
                .Where(line => !string.IsNullOrWhiteSpace(line))
                .ToList();

            // Environment.NewLine separates the lines, so the break follows the platform running
            // the code.
            return lines == null || lines.Count == 0 ? null : string.Join(Environment.NewLine, lines);
        }
    }

    /// <summary>
    /// One country's vaccinations or a list of them. Exactly one field is set after reading.
    /// </summary>
    public struct VaccinationUnion
    {
        public Vaccination VaccinationClass;
        public List<Vaccination> VaccinationArray;

        /// <summary>
        /// An object token fills VaccinationClass and an array token fills VaccinationArray. Any
        /// other token, a JSON null included, throws.
        /// </summary>
        public VaccinationUnion(JsonReader reader, JsonSerializer serializer)
        {
            // Both fields are assigned first because a struct constructor must set every field
            // before it returns.
            VaccinationClass = null;
            VaccinationArray = null;
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    VaccinationClass = serializer.Deserialize<Vaccination>(reader);
                    break;
                case JsonToken.StartArray:
                    VaccinationArray = serializer.Deserialize<List<Vaccination>>(reader);
                    break;
                default:
                    throw new Exception("Cannot convert VaccinationUnion");
            }
        }
        /// <summary>
        /// A set single object is written in preference to the list. A default union with neither
        /// field set throws.
        /// </summary>
        public void WriteJson(JsonWriter writer, JsonSerializer serializer)
        {
            if (VaccinationClass != null)
            {
                serializer.Serialize(writer, VaccinationClass);
            }
            else if (VaccinationArray != null)
            {
                serializer.Serialize(writer, VaccinationArray);
            }
            else
            {
                throw new Exception("Union must not be null");
            }
        }
    }
}
