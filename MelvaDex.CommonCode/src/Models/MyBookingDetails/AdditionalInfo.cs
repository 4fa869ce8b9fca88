/*
 * Groups extra itinerary details under PascalCase JSON keys. Most members are wrapper types rather
 * than plain models. Passport and Visa share the PassportUnion type, and OnlineCheckIn is a plain
 * string.
 */
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    public class AdditionalInfo
    {
        [JsonProperty("Status")]
        public TypeUnion<Status> Status { get; set; }

        [JsonProperty("OnlineCheckIn")]
        public string OnlineCheckIn { get; set; }

        [JsonProperty("AirlineCoding")]
        public TypeUnion<AirlineCoding> AirlineCoding { get; set; }

        [JsonProperty("Voucher")]
        public VoucherUnion Voucher { get; set; }

        [JsonProperty("RailCoding")]
        public RailCoding RailCoding { get; set; }

        [JsonProperty("Passport")]
        public PassportUnion Passport { get; set; }

        [JsonProperty("Visa")]
        public PassportUnion Visa { get; set; }

        [JsonProperty("VaccinationInfo")]
        public VaccinationInfo VaccinationInfo { get; set; }

        [JsonProperty("HealthAdvice")]
        public TypeUnion<HealthAdvice> HealthAdvice { get; set; }
    }
}
