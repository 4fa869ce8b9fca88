using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails.MyWeather
{
    /// <summary>
    /// The forecast for a single destination, looked up by country and destination name.
    /// </summary>
    public class Weather : ForecastLocation
    {
        public static Weather FromJson(string json) => JsonConvert.DeserializeObject<Weather>(json);
    }
}
