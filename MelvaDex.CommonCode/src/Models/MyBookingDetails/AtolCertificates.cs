/*
 * Holds a booking's package and flight-only certificates, each typed as a union wrapper.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    public class AtolCertificates
    {
        [JsonProperty("PackageCertificate")]
        public PackageCertificateUnion PackageCertificate { get; set; }

        [JsonProperty("FlightOnlyCertificate")]
        public FlightOnlyCertificateUnion FlightOnlyCertificate { get; set; }
    }
}
