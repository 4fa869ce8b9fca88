using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails {
    /// <summary>
    /// Represents the flight status object containing the flight delay information.
    /// </summary>
    public partial class FlightStatus {
        /// <summary>
        /// Mapped from camelCase keys, unlike the PascalCase keys used by the booking models.
        /// </summary>
        [JsonProperty("departureGateDelayMinutes")]
        /// <summary>
        /// Represents the departure delay in minutes.
        /// </summary>
        public long DepartureGateDelayMinutes { get; set; }

        [JsonProperty("arrivalGateDelayMinutes")]
        /// <summary>
        /// Represents the arrival delay in minutes.
        /// </summary>
        public long ArrivalGateDelayMinutes { get; set; }
    }
}
