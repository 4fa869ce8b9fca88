/*
 * Declares emailing an itinerary or vouchers for a booking node, each with a single-recipient and
 * a multiple-recipient overload.
 */
using System.Threading.Tasks;

namespace MelvaDex.VelvaRex.DataServices
{
    public interface ICorrespondenceDataService
    {
        Task<bool> SendItinerary(
            string bookingNodeId,
            string recipientEmailAddress,
            bool includeSensitiveData);
        Task<bool> SendItinerary(
            string bookingNodeId,
            string[] recipientEmailAddresses,
            bool includeSensitiveData);
        /// <summary>
        /// This overload takes product node ids as one string with one recipient; the next takes
        /// arrays for both.
        /// </summary>
        Task<bool> SendVoucher(string bookingNodeId,
            string productNodeIds,
            string recipientEmailAddress);
        Task<bool> SendVoucher(string bookingNodeId,
            string[] productNodeIds,
            string[] recipientEmailAddresses);
    }
}
