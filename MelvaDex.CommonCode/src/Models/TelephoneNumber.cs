/*
 * Holds a phone number in national and international formats, plus its node text.
 */
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models
{
    public class TelephoneNumber
    {
        [JsonProperty("nationalFormat")]
        public string NationalFormat { get; set; }

        [JsonProperty("internationalFormat")]
        public string InternationalFormat { get; set; }

        [JsonProperty("nodeText")]
        public string NodeText { get; set; }
    }
}
