/*
 * Maps the lead client's title, name and email from the booking detail JSON; a field missing from
 * the JSON stays null.
 */
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    /// <summary>
    /// The lead client of the booking.
    /// </summary>
    public class Client
    {
        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("FirstName")]
        public string FirstName { get; set; }

        [JsonProperty("LastName")]
        public string LastName { get; set; }

        [JsonProperty("EmailAddress")]
        public string EmailAddress { get; set; }
    }
}
