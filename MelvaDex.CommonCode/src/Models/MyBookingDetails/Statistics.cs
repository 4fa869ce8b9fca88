/*
 * Carries the departure delay, in minutes, that Segment.FlightDepartureStatus turns into text.
 */
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
	public class Statistics
	{
		[JsonProperty("DepartureDelay")]
		public int DepartureDelay { get; set; }
	}
}
