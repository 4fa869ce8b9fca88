/*
 * Wraps one ForecastLocation for data binding. It holds a headline day with its rain, humidity and
 * wind text, a location label, a list of daily forecasts and a last-item flag, and each setter
 * raises change notifications through SetProperty. The constructor stores only the location and
 * starts an empty forecast list, so callers must assign every other value after construction.
 */
using MelvaDex.CommonCode.Models.MyBookingDetails.MyWeather;
using Prism.Mvvm;
using System.Collections.ObjectModel;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails
{
    public class ForecastLocationViewModel : BindableBase
    {
        private ForecastLocation m_forecastLocation;
        private Daily m_headlineDay;
        private string m_headlineDayRain;
        private string m_headlineDayHumidity;
        private string m_headlineDayWind;
        private string m_location;
        private ObservableCollection<Daily> m_generalForecast;

        private bool m_isLast;

        public ForecastLocationViewModel(ForecastLocation forecastLocation)
        {
            ForecastLocation = forecastLocation;
            // Created here so that bindings see an empty list rather than null before any days are
            // added; assigning a new collection through the setter raises its own notification.
            GeneralForecast = new ObservableCollection<Daily>();
        }

        public ForecastLocation ForecastLocation
        {
            get => m_forecastLocation;
            set => SetProperty(ref m_forecastLocation, value);
        }

        public Daily HeadlineDay
        {
            get => m_headlineDay;
            set => SetProperty(ref m_headlineDay, value);
        }

        public string HeadlineDayRain
        {
            get => m_headlineDayRain;
            set => SetProperty(ref m_headlineDayRain, value);
        }

        public string HeadlineDayHumidity
        {
            get => m_headlineDayHumidity;
            set => SetProperty(ref m_headlineDayHumidity, value);
        }

        public string HeadlineDayWind
        {
            get => m_headlineDayWind;
            set => SetProperty(ref m_headlineDayWind, value);
        }

        public string Location
        {
            get => m_location;
            set => SetProperty(ref m_location, value);
        }

        public ObservableCollection<Daily> GeneralForecast
        {
            get => m_generalForecast;
            set => SetProperty(ref m_generalForecast, value);
        }

        public bool IsLast
        {
            get => m_isLast;
            // SetProperty raises PropertyChanged only when the new value differs from the stored
            // one, so setting the same flag twice notifies once.
            set => SetProperty(ref m_isLast, value);
        }
    }
}
