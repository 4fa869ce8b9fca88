/*
 * Generic status reply: numeric code, message and untyped data.
 */
using Newtonsoft.Json;


namespace MelvaDex.CommonCode.Models
{
    public class ServiceStatus
    {
        [JsonProperty("code")]
        public long Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("data")]
        public object Data { get; set; }
    }
}
