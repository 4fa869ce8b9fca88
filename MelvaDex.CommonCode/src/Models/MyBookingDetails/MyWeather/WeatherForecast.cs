using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models.MyBookingDetails.MyWeather
{
    /// <summary>
    /// The forecast for a booking or a product: one entry per place visited.
    /// </summary>
    public class WeatherForecast
    {
        [JsonProperty("ForecastLocations")]
        public List<ForecastLocation> ForecastLocations { get; set; }

        public static WeatherForecast FromJson(string json) => JsonConvert.DeserializeObject<WeatherForecast>(json);
    }

    public class ForecastLocation
    {
        [JsonProperty("Location")]
        public WeatherLocation Location { get; set; }

        [JsonProperty("Forecast")]
        public Forecast Forecast { get; set; }
    }

    public class WeatherLocation
    {
        [JsonProperty("Name")]
        public string Name { get; set; }

        /// <summary>
        /// True for the booking's main destination, which heads a forecast of several places.
        /// </summary>
        [JsonProperty("IsBookingDestination")]
        public bool? IsBookingDestination { get; set; }
    }

    public class Forecast
    {
        [JsonProperty("Daily")]
        public List<Daily> Daily { get; set; }
    }

    /// <summary>
    /// One day of a forecast; probabilities and humidity are percentages (0 to 100).
    /// </summary>
    public class Daily
    {
        [JsonProperty("Date")]
        public DateTime Date { get; set; }

        [JsonProperty("Summary")]
        public string Summary { get; set; }

        [JsonProperty("Icon")]
        public string Icon { get; set; }

        [JsonProperty("TemperatureHigh")]
        public double TemperatureHigh { get; set; }

        [JsonProperty("TemperatureLow")]
        public double TemperatureLow { get; set; }

        [JsonProperty("PrecipProbability")]
        public long PrecipProbability { get; set; }

        [JsonProperty("Humidity")]
        public long Humidity { get; set; }

        [JsonProperty("WindSpeed")]
        public WindSpeed WindSpeed { get; set; }
    }

    public class WindSpeed
    {
        [JsonProperty("Mph")]
        public double Mph { get; set; }

        [JsonProperty("Kph")]
        public double Kph { get; set; }
    }
}
