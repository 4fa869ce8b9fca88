/*
 * Holds a booking's status text and voucher text as plain strings.
 */
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    public class BookingStatus
    {
        [JsonProperty("Status")]
        public string Status { get; set; }

        [JsonProperty("Vouchers")]
        public string Vouchers { get; set; }
    }

}
