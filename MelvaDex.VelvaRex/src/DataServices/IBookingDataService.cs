/*
 * Declares booking retrieval, adding, syncing and deletion, plus flight status lookup for a
 * booking. Several methods take an optional maskErrors flag and a CancellationTokenSource that
 * defaults to null, so callers can omit both.
 */
using MelvaDex.CommonCode.Models;
using MelvaDex.CommonCode.Models.MyBookingDetails;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MelvaDex.VelvaRex.DataServices
{
    public interface IBookingDataService
    {
        Task<BookingDetails> GetBookingDetailsAsync(string bookingId);
        Task<BookingDetails> GetBookingDetailsAsync(
            string bookingId, 
            string lastUpdatedDate,
            bool maskErrors = false,
            CancellationTokenSource cts = null);
        /// <summary>
        /// Returns only a bool; any updated details are not part of the return value.
        /// </summary>
        Task<bool> GetUpdatedBookingDetailsAsync(Booking booking);
        Task<bool> GetUpdatedBookingDetailsAsync(Booking booking, CancellationTokenSource cts);
        Task<IList<Booking>> GetBookingsAsync(
            bool checkForBookingDetails = true, 
            bool maskErrors = false,
            CancellationTokenSource cts = null);
        Task<Booking> AddBookingAsync(
            string shortBookingRef, 
            string firstName, 
            string surname);
        /// <summary>
        /// Unlike GetBookingsAsync, this returns a DataServiceResponseMessage rather than Booking
        /// objects.
        /// </summary>
        Task<DataServiceResponseMessage> GetBookingAsync(
            string bookingId,
            bool checkForBookingDetails = true,
            bool maskErrors = false,
            CancellationTokenSource cts = null);
        Task<bool> SyncBookingsAsync(string[] bookingIds);
        /// <summary>
        /// Takes a long id, while the lookups above take booking ids as strings.
        /// </summary>
        Task<bool> DeleteBookingAsync(long bookingId);
        Task<bool> SyncAllBookingsAsync();
        Task<Booking> FindBookingInListAsync(IList<Booking> bookingList, Booking booking);
        Task<FlightStatus> GetFlightStatusAsync(string airlineCode,
            string flightNumber,
            System.DateTime depatureDate);

        Task UpdateFlightStatusAsync(Booking booking);
    }
}
