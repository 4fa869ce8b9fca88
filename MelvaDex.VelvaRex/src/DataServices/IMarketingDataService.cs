/*
 * Declares fetching flights and fetching the excursion offers for a given booking.
 */
using MelvaDex.CommonCode.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelvaDex.VelvaRex.DataServices
{
    public interface IMarketingDataService
    {
        Task< IList<Flight>> GetFlightsAsync();
        Task< IList<ExcursionOffer>> GetExcursionOffers(Booking booking);
    }
}
