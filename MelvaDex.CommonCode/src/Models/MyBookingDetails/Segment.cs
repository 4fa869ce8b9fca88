/*
 * Models one leg of travel (flight, rail, ferry or transfer) as read from JSON and derives the
 * text a booking view shows for it. Dates arrive as strings and are parsed afresh on every read of
 * DepartureDateObj and ArrivalDateObj. Those two values feed the time, day-change and status
 * strings, and nothing is cached, so changing DepartureDate or ArrivalDate changes each derived
 * value at once. AirlineName, RailOperatorName, CanOnlineCheckin and SeatAllocationDescription are
 * not in the JSON and must be set by other code before the descriptions that use them show
 * anything.
 */
using System;
using System.Globalization;
using MelvaDex.CommonCode.Resources;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
	public class Segment
	{
		const string Tag = "Segment - ";

		[JsonProperty("ProductId")]
		public long ProductId { get; set; }

		[JsonProperty("OriginName")]
		public string OriginName { get; set; }

		[JsonProperty("OriginAirportName")]
		public string OriginAirportName { get; set; }

		[JsonProperty("OriginAirportTerminal")]
		public string OriginAirportTerminal { get; set; }

		[JsonProperty("OriginCode")]
		public string OriginCode { get; set; }

		[JsonProperty("DestinationName")]
		public string DestinationName { get; set; }

		[JsonProperty("DestinationAirportName")]
		public string DestinationAirportName { get; set; }

		[JsonProperty("DestinationAirportTerminal")]
		public string DestinationAirportTerminal { get; set; }

		[JsonProperty("DestinationCode")]
		public string DestinationCode { get; set; }

		[JsonProperty("DepartureDate")]
		public string DepartureDate { get; set; }

		[JsonProperty("ArrivalDate")]
		public string ArrivalDate { get; set; }

		[JsonProperty("ArrivalDateDifferent")]
		public bool ArrivalDateDifferent { get; set; }

		[JsonProperty("AirlineCode")]
		public string AirlineCode { get; set; }

		[JsonProperty("OnlineCheckinAvailability")]
		public DateTime? OnlineCheckinAvailability { get; set; }

		[JsonProperty("FlightNumber")]
		public string FlightNumber { get; set; }

		[JsonProperty("FlightNumberOnly")]
		public string FlightNumberOnly { get; set; }

		[JsonProperty("AirlineLocator")]
		public string AirlineLocator { get; set; }

		[JsonProperty("OperatedBy")]
		public string OperatedBy { get; set; }

		[JsonProperty("Touchdowns")]
		public string Touchdowns { get; set; }

		[JsonProperty("CabinClass")]
		public string CabinClass { get; set; }

		[JsonProperty("RailNotes")]
		public string RailNotes { get; set; }

		[JsonProperty("TransportEqp")]
		public string TransportEqp { get; set; }

		[JsonProperty("ObrAdvanceSegment")]
		public bool ObrAdvanceSegment { get; set; }

		[JsonProperty("SeatAllocation")]
		public SeatAllocation SeatAllocation { get; set; }

		/// <summary>
		/// Read from the "BookingInfo" key, not from "BookingStatus".
		/// </summary>
		[JsonProperty("BookingInfo")]
		public BookingStatus BookingStatus { get; set; }

		[JsonProperty("Statistics")]
		public Statistics Statistics { get; set; }

		[JsonProperty("CheckInDate")]
		public DateTime? CheckInDate { get; set; }

		[JsonIgnore]
		public string AirlineName { get; set; }

		[JsonIgnore]
		public string RailOperatorName { get; set; }

		[JsonIgnore]
		public bool CanOnlineCheckin { get; set; }

		/// <summary>
		/// Gives the terminal, a space and the code, or null when no terminal is given, even if the
		/// code is set.
		/// </summary>
		[JsonIgnore]
		public string OriginAirportTerminalDesc => !string.IsNullOrWhiteSpace(OriginAirportTerminal) ? OriginAirportTerminal + " " + OriginCode : null;

		[JsonIgnore]
		public string DestinationAirportTerminalDesc => !string.IsNullOrWhiteSpace(DestinationAirportTerminal) ? DestinationAirportTerminal + " " + DestinationCode : null;

		/// <summary>
		/// ToLabel is lowercased with the current culture and placed between the two names with no
		/// added spaces.
		/// </summary>
		[JsonIgnore]
		public string RouteDescription => $"{OriginName}{AppResources.ToLabel.ToLower()}{DestinationName}";

		[JsonIgnore]
		public string FlightDescription => $"{FlightNumber} - {CabinClass}";

		/// <summary>
		/// When FlightNumberOnly is set, AirlineCode is put in front of it; otherwise FlightNumber
		/// is used as it stands.
		/// </summary>
		[JsonIgnore]
		public string AirlineCodeAndFlightNumber => !string.IsNullOrWhiteSpace(FlightNumberOnly) ? AirlineCode + FlightNumberOnly : FlightNumber;

		[JsonIgnore]
		public string DepartureAndArrivalTimeDescription
		{
			get
			{
				// Only the weekday is compared, not the full date. An arrival on a different
				// weekday adds its day, month abbreviation and two-digit year, while a
				// same-weekday arrival shows just the time. Month names follow the current
				// culture.
				if (ArrivalDateObj.DayOfWeek != DepartureDateObj.DayOfWeek)
				{
					return AppResources.FlightDepartureLabel + DepartureDateObj.ToString("HH:mm") + " | " + AppResources.FlightArrivalLabel + ArrivalDateObj.ToString("HH:mm on dd MMM yy");
				}
				else
				{
					return AppResources.FlightDepartureLabel + DepartureDateObj.ToString("HH:mm") + " | " + AppResources.FlightArrivalLabel + ArrivalDateObj.ToString("HH:mm");
				}
			}
		}

		[JsonIgnore]
		public DateTime DepartureDateObj
		{
			get
			{
				// A missing or unparseable string is not an error: TryParse leaves
				// DateTime.MinValue, so the times show as 00:00.
				DateTime.TryParse(DepartureDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedDepartureDate);
				return parsedDepartureDate;
			}
		}

		[JsonIgnore]
		public string DepartureTime => $"{DepartureDateObj.ToString("HH:mm")}";

		[JsonIgnore]
		public DateTime ArrivalDateObj
		{
			get
			{
				// Parsed the same way as DepartureDateObj, with the same DateTime.MinValue
				// fallback.
				DateTime.TryParse(ArrivalDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedArrivalDate);
				return parsedArrivalDate;
			}
		}

		[JsonIgnore]
		public string ArrivalTime => $"{ArrivalDateObj.ToString("HH:mm")}";

		/// <summary>
		/// Null when both dates fall on the same weekday; otherwise the arrival formatted as "on dd
		/// MMM".
		/// </summary>
		[JsonIgnore]
		public string ArrivalTimeExtra => ArrivalDateObj.DayOfWeek != DepartureDateObj.DayOfWeek ? ArrivalDateObj.ToString("on dd MMM") : null;

		/// <summary>
		/// With no OperatedBy, the separately set AirlineName is shown; otherwise the operator
		/// label and OperatedBy replace the airline name rather than being added to it.
		/// </summary>
		[JsonIgnore]
		public string AirlineDescription => string.IsNullOrWhiteSpace(OperatedBy) ? AirlineName : AppResources.OperatedByLabel + OperatedBy;

		[JsonIgnore]
		public string RailOperatorDescription => string.IsNullOrWhiteSpace(OperatedBy) ? RailOperatorName : RailOperatorName + " (" + AppResources.OperatedByLabel + OperatedBy + ")";

		/// <summary>
		/// The rail, ferry and transfer descriptions differ only in their prefix label. Each gives
		/// the prefix, FlightNumber, " | " and CabinClass, then the operator in parentheses when
		/// OperatedBy is not blank.
		/// </summary>
		[JsonIgnore]
		public string RailDescription => $"{(string.IsNullOrWhiteSpace(OperatedBy) ? AppResources.RailDescLabel + FlightNumber + " | " + CabinClass : AppResources.RailDescLabel + FlightNumber + " | " + CabinClass + " (" + AppResources.OperatedByLabel + OperatedBy + ")")}";

		[JsonIgnore]
		public string FerryDescription => $"{(string.IsNullOrWhiteSpace(OperatedBy) ? AppResources.FerryDescLabel + FlightNumber + " | " + CabinClass : AppResources.FerryDescLabel + FlightNumber + " | " + CabinClass + " (" + AppResources.OperatedByLabel + OperatedBy + ")")}";

		[JsonIgnore]
		public string FlightTransferDescription => $"{(string.IsNullOrWhiteSpace(OperatedBy) ? AppResources.FlightTransferDescLabel + FlightNumber + " | " + CabinClass : AppResources.FlightTransferDescLabel + FlightNumber + " | " + CabinClass + " (" + AppResources.OperatedByLabel + OperatedBy + ")")}";

		/// <summary>
		/// Wraps the label and the stops in parentheses, or gives null when there are none.
		/// </summary>
		[JsonIgnore]
		public string TouchdownsDescription => string.IsNullOrWhiteSpace(Touchdowns) ? null : "(" + AppResources.TouchsDownLabel + Touchdowns + ")";

		[JsonIgnore]
		public string SeatAllocationDescription { get; set; }

		[JsonIgnore]
		public string FlightDepartureStatus
		{
			get
			{
				// A null Statistics makes every comparison false, so the getter returns null.
				// Otherwise the delay is in minutes: 0 means on time, 1 and 2 to 59 pick the
				// singular or plural minute label, exactly 60 reads as one hour, and negative
				// values mean departed.
				if (Statistics?.DepartureDelay == 0)
					return AppResources.FlightOnTimeLabel;
				else if (Statistics?.DepartureDelay == 1)
					return Statistics.DepartureDelay + AppResources.OneMinLabel + AppResources.FlightDelayedLabel;
				else if (Statistics?.DepartureDelay > 0 && Statistics?.DepartureDelay < 60)
					return Statistics.DepartureDelay + AppResources.MoreThanOneMinLabel + AppResources.FlightDelayedLabel;
				else if (Statistics?.DepartureDelay == 60)
					return 1 + AppResources.HourLabel + AppResources.FlightDelayedLabel;
				else if (Statistics?.DepartureDelay > 60)
				{
					// Splits the delay into whole hours and leftover minutes. For example, 135
					// gives 2 and 15 with the plural minute label, 61 gives 1 and 1 with the
					// singular label, and 120 gives 2 and 0 with the plural label. The hours label
					// is always HoursLabel in this branch.
					var delay = Statistics.DepartureDelay;
					var hours = delay / 60;
					var minutes = delay % 60;

					if (minutes == 1)
						return hours + AppResources.HoursLabel + minutes + AppResources.OneMinLabel + AppResources.FlightDelayedLabel;
					else
						return hours + AppResources.HoursLabel + minutes + AppResources.MoreThanOneMinLabel + AppResources.FlightDelayedLabel;
				}
				else if (Statistics?.DepartureDelay < 0)
					return AppResources.FlightDepartedLabel;

				return null;
			}
		}
	}
}
