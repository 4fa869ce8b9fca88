/*
 * Pairs a code with its description; StatusDescription joins them as "Code - Description", and a
 * null part prints as empty.
 */
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
	public class Status
	{
		[JsonProperty("Code")]
		public string Code { get; set; }

		[JsonProperty("Description")]
		public string Description { get; set; }

		[JsonIgnore]
		public string StatusDescription => Code + " - " + Description;
	}
}
