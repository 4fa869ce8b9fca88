/*
 * Holds one booked room as read from JSON and builds the display strings a view binds to. The raw
 * fields come from JSON. Every JsonIgnore member is either a settable display field or is computed
 * on each read from the raw fields and AppResources labels, so none of them round-trip through
 * serialization. The labelled strings put the label straight before the value with no separator.
 */
using System;
using System.Collections.Generic;
using MelvaDex.CommonCode.Resources;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
	public class Room
    {
		[JsonProperty("ProductId")]
		public long ProductId { get; set; }

		[JsonProperty("VoucherReady")]
		public bool VoucherReady { get; set; }

		[JsonProperty("Description")]
		public string Description { get; set; }

		[JsonProperty("Nights")]
		public long Nights { get; set; }

		[JsonProperty("BoardBasis")]
		public string BoardBasis { get; set; }

		[JsonProperty("VchrSupplements")]
		public string VchrSupplements { get; set; }

		[JsonProperty("Supplements")]
		public string Supplements { get; set; }

		[JsonProperty("VchrIncludes")]
		public string VchrIncludes { get; set; }

		[JsonProperty("Includes")]
		public string Includes { get; set; }

		[JsonProperty("VchrItemsPayableLocally")]
		public string VchrItemsPayableLocally { get; set; }

		[JsonProperty("VoucherNotes")]
		public string VoucherNotes { get; set; }

		[JsonProperty("ItineraryNotes")]
		public string ItineraryNotes { get; set; }

		[JsonProperty("Supplier")]
		public Supplier Supplier { get; set; }

		[JsonProperty("Passenger")]
		public PassengerUnion Passenger { get; set; }

		/// <summary>
		/// The JSON key is "BookingInfo" even though the property is named BookingStatus, so
		/// renaming the attribute would stop the value being read.
		/// </summary>
		[JsonProperty("BookingInfo")]
		public BookingStatus BookingStatus { get; set; }

		[JsonIgnore]
		public string GuestName { get; set; }

		[JsonIgnore]
		public List<string> GuestNameList { get; set; }

		[JsonIgnore]
		public string RoomTypeDescription => $"{AppResources.HotelRoomTypeLabel}{Description}";

		[JsonIgnore]
		public string BoardBasisDescription => $"{AppResources.HotelBoardBasisLabel}{BoardBasis}";

		/// <summary>
		/// The two parts are joined with a space: Nights 3 and BoardBasis "X" give "3 " plus
		/// MoreThanOneNightLabel, then " X".
		/// </summary>
		[JsonIgnore]
		public string NightsAndBoardBasisDescription => $"{NoOfNightsLabel} {BoardBasis}";

		[JsonIgnore]
		public string SupplementsDescription => $"{AppResources.HotelSupplementsLabel}{Supplements}";

		[JsonIgnore]
		public string IncludesDescription => $"{AppResources.HotelIncludesLabel}{Includes}";

		/// <summary>
		/// Each Optional property falls back to NoneLabel when its voucher text is null, empty or
		/// only whitespace.
		/// </summary>
		[JsonIgnore]
		public string OptionalVchrIncludes => string.IsNullOrWhiteSpace(VchrIncludes) ? AppResources.NoneLabel : VchrIncludes;

		[JsonIgnore]
		public string OptionalVchrSupplements => string.IsNullOrWhiteSpace(VchrSupplements) ? AppResources.NoneLabel : VchrSupplements;

		[JsonIgnore]
		public string OptionalVchrItemsPayableLocally => string.IsNullOrWhiteSpace(VchrItemsPayableLocally) ? AppResources.NoneLabel : VchrItemsPayableLocally;

		[JsonIgnore]
		public string OptionalVoucherNotes => string.IsNullOrWhiteSpace(VoucherNotes) ? AppResources.NoneLabel : VoucherNotes;

		/// <summary>
		/// Each "&lt;br /&gt;" is replaced with
		/// Environment.NewLine. Any literal "{" or "}" already in the notes is kept
		/// as it is.
		/// </summary>
		[JsonIgnore]
		public string FormattedItineraryNotes => string.IsNullOrWhiteSpace(ItineraryNotes) ? null : ItineraryNotes.Replace("<br />", Environment.NewLine);

		/// <summary>
		/// Only exactly 1 takes OneNightLabel. Zero, negative and larger counts all take the plural
		/// label, so 3 gives "3 " plus MoreThanOneNightLabel.
		/// </summary>
		[JsonIgnore]
		public string NoOfNightsLabel => Nights == 1 ? Nights + " " + AppResources.OneNightLabel : Nights + " " + AppResources.MoreThanOneNightLabel;
	}
}
