/*
 * Maps an identity service's error reply, binding the snake_case keys error, error_description and
 * error_code to these properties.
 */
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models
{
    public class IdentityErrorStatus
    {
        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }

        [JsonProperty("error_code")]
        public long ErrorCode { get; set; }
    }
}
