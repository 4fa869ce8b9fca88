/*
 * Declares reading the private notes of a booking node and saving notes; saveBookingToCache
 * defaults to true.
 */
using MelvaDex.CommonCode.Models;
using MelvaDex.CommonCode.Models.MyBookingDetails;
using System.Threading.Tasks;

namespace MelvaDex.VelvaRex.DataServices
{
    public interface INotesAndRemindersDataService
    {
        Task<PrivateNotes> GetNotes(string bookingNodeId);
        Task<bool> SaveNotes(Booking booking,
            string notes,
            bool saveBookingToCache = true);
    }
}
