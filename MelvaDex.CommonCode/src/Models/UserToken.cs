/*
 * Token reply from the login service, with snake_case keys. It holds the access and refresh
 * tokens, their expiry as a string and a count, account flags, and a nested ServiceStatus.
 */
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models
{
    public class UserToken
    {
        [JsonProperty("login_id")]
        public long LoginId { get; set; }

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// The expiry is a raw string and is not parsed here, while ExpiresIn is a separate number.
        /// </summary>
        [JsonProperty("access_token_expires_at")]
        public string AccessTokenExpiresAt { get; set; }

        [JsonProperty("expires_in")]
        public long ExpiresIn { get; set; }

        [JsonProperty("is_verified")]
        public bool IsVerified { get; set; }

        [JsonProperty("is_corporate")]
        public bool IsCorporate { get; set; }

        [JsonProperty("is_client")]
        public bool IsClient { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("status")]
        public ServiceStatus Status { get; set; }

    }
}
