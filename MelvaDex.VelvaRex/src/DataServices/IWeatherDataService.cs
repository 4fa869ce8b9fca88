/*
 * Declares weather lookups by destination or by booking, with intelligent and generic variants for
 * a whole booking or for one product in it.
 */
using MelvaDex.CommonCode.Models.MyBookingDetails.MyWeather;
using System.Threading.Tasks;

namespace MelvaDex.VelvaRex.DataServices
{
    public interface IWeatherDataService
    {
        /// <summary>
        /// The destination overload returns Weather, while every booking-based method returns
        /// WeatherForecast.
        /// </summary>
        Task<Weather> GetWeatherForecastAsync(
            string destination, string destinationCountry);
        Task<WeatherForecast> GetWeatherForecastAsync(
            string bookingId);
        Task<WeatherForecast> GetIntelligentBookingWeatherForecastAsync(
            string bookingId);
        Task<WeatherForecast> GetGenericBookingWeatherForecastAsync(
            string bookingId);
        Task<WeatherForecast> GetIntelligentProductWeatherForecastAsync(
            string bookingId, string productId, bool forceTimeMachine = false);
        Task<WeatherForecast> GetGenericProductWeatherForecastAsync(
            string bookingId, string productId);
    }
}
