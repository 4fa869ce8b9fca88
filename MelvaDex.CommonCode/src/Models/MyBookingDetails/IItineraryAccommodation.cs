/*
 * Describes an itinerary product whose dates exist both as settable strings and as read-only
 * DateTime values, and lists the kinds of product.
 */
using System;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    public interface IItineraryProduct
    {
        long ProductId { get; set; }
        string StartDate { get; set; }
        string EndDate { get; set; }
        long SortWeighting { get; set; }
        bool IsLast { get; set; }
        string PrimaryProductLocationUri { get; set; }
        /// <summary>
        /// Read-only, unlike StartDate; each implementer decides how this value is produced.
        /// </summary>
        DateTime StartDateObj { get; }
        DateTime EndDateObj { get; }
    }
    /// <summary>
    /// Members number up from zero in declared order (Hotel 0, FlightTransfer 10), so inserting one
    /// mid-list renumbers all later members.
    /// </summary>
    public enum ItineraryProductType
    {
        Hotel,
        Flight,
        Transfer,
        Tour,
        Excursion,
        CarHire,
        Rail,
        Boat,
        MeetAndGreet,
        GreenFee,
        FlightTransfer
    }
}
