/*
 * Declares building itinerary product lists for a booking, collecting vouchers from those
 * products, and checking for flights about to depart. Neither list method returns products; the
 * caller supplies the lists they work on.
 */
using MelvaDex.CommonCode.Models;
using MelvaDex.CommonCode.Models.MyBookingDetails;
using MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelvaDex.VelvaRex.Services
{
    public interface IItineraryProductsExtractorService
    {
        Task GetItineraryProductsAsync(
            Booking booking,
            List<IItineraryProduct> itineraryProducts,
            List<IItineraryProduct> sortedItineraryProducts);
        void GetItineraryVouchers(
            List<IItineraryProduct> itineraryProducts,
            List<ItineraryVoucher> itineraryVouchers);
        bool IsAnyFlightProductsAboutToDepart(Booking booking);
    }
}
