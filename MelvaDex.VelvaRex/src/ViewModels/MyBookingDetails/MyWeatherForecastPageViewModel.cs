/*
 * Loads a weather forecast for a booking, or for one product within a booking, when the page is
 * navigated to, and turns it into view models that the page binds to. Initialize reads bookingId
 * and an optional productId from the navigation parameters. It then calls one of the two
 * GetLatestWeatherForecastAsync overloads, or HandleUnavailableWeatherForecastAsync when an id is
 * zero. Each overload checks for internet access and a reachable database, then fetches through
 * the weather data service. It fills KeyLocation for a single location, or BookingLocations plus a
 * chosen KeyLocation when there are several. An empty result, an exception or no internet
 * connection each ends with an alert followed by navigating back.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MelvaDex.CommonCode.Models.MyBookingDetails.MyWeather;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails
{
    public class MyWeatherForecastPageViewModel : ViewModelBase
    {
        private const string Tag = nameof(MyWeatherForecastPageViewModel) + " - ";

        /// <summary>
        /// Used here only to check that the database can be reached before each fetch; the false
        /// argument is passed through unchanged.
        /// </summary>
        private readonly IStatusDataService m_statusDataService;

        /// <summary>
        /// Kept so each failure branch can call GoBackAsync and leave the page; the same instance
        /// is also handed to the base class.
        /// </summary>
        private readonly INavigationService m_navigationService;

        private readonly IPageDialogService m_dialogService;

        private readonly IWeatherDataService m_weatherDataService;

        /// <summary>
        /// Backing field for BookingLocations, which is filled only when a booking forecast returns
        /// more than one location.
        /// </summary>
        private ObservableCollection<ForecastLocationViewModel> m_BookingLocations;
        /// <summary>
        /// Backing field for KeyLocation, the location shown as the main forecast, whichever path
        /// sets it.
        /// </summary>
        private ForecastLocationViewModel m_selectedBookingLocation;

        public MyWeatherForecastPageViewModel(
            IStatusDataService statusDataService,
            INavigationService navigationService,
            IPageDialogService dialogService,
            IWeatherDataService weatherDataService)
            : base(navigationService, dialogService)
        {
            m_statusDataService = statusDataService;
            m_navigationService = navigationService;
            m_dialogService = dialogService;
            m_weatherDataService = weatherDataService;
        }
        
        public ObservableCollection<ForecastLocationViewModel> BookingLocations
        {
            get { return m_BookingLocations; }
            set { SetProperty(ref m_BookingLocations, value); }
        }
        
        public ForecastLocationViewModel KeyLocation
        {
            get { return m_selectedBookingLocation; }
            set { SetProperty(ref m_selectedBookingLocation, value); }
        }

        /// <summary>
        /// The method is async void, so the base Initialize call below runs only after the forecast
        /// load and its alerts or back-navigation have completed. Without a bookingId key, nothing
        /// is loaded and IsBusy is never touched.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.WeatherForecastTitlePage;

            //Did we get a booking Id?
            if (parameters.ContainsKey("bookingId"))
            {
                IsBusy = true;

                // The cast unboxes the parameter, so the caller must store a boxed long; a boxed
                // int would throw InvalidCastException here.
                var bookingId = (long)parameters["bookingId"];
                if (bookingId != 0)
                {
                    //Do we have a specific Product Id?
                    if (parameters.ContainsKey("productId"))
                    {
                        var productId = (long)parameters["productId"];
                        // A productId of zero counts as unusable and shows the generic unavailable
                        // alert, not the product forecast.
                        if (productId != 0)
                        {
                            await GetLatestWeatherForecastAsync(bookingId, productId);
                        }
                        else
                        {
                            await HandleUnavailableWeatherForecastAsync();
                        }
                    }
                    else
                    {
                        // With no productId key, the whole booking is loaded, which is the only
                        // path that can return several locations.
                        await GetLatestWeatherForecastAsync(bookingId);
                    }
                }
                else
                {
                    await HandleUnavailableWeatherForecastAsync();
                }
                // IsBusy is cleared after every branch above has been awaited, including alert
                // dialogs, so the busy state lasts until the user dismisses any alert.
                IsBusy = false;
            }
                    
            base.Initialize(parameters);
        }

        /// <summary>
        /// Product forecast: only a result with exactly one location is shown. A null result, a
        /// null list, or a count of 0 or 2 or more all fall to the unavailable alert. For example,
        /// a count of 3 makes the comparison false.
        /// </summary>
        private async Task GetLatestWeatherForecastAsync(long bookingId, long productId)
        {
            var networkAccess = Connectivity.NetworkAccess;
            if (networkAccess == NetworkAccess.Internet)
            {
                // When the database is unreachable, this method returns without an alert or
                // navigation, so the page stays open with no forecast.
                var databaseAvailable = await m_statusDataService.IsDatabaseReachableAsync(false);
                if (databaseAvailable)
                {
                    try
                    {
                        var weatherResult =
                            await m_weatherDataService.GetGenericProductWeatherForecastAsync(bookingId.ToString(),
                                productId.ToString());
                        // The null-conditional chain yields a null int? when the result or its
                        // list is null, and null == 1 is false, so those cases take the else
                        // branch.
                        if (weatherResult?.ForecastLocations?.Count == 1)
                        {
                            var forecastLocation = weatherResult.ForecastLocations.First();
                            // KeyLocation is assigned before the days are checked, so it is still
                            // set when the later branch finds no days and navigates back.
                            KeyLocation = new ForecastLocationViewModel(forecastLocation);
                            KeyLocation.Location = forecastLocation?.Location?.Name;
                            var forecastDays = forecastLocation?.Forecast?.Daily;
                            if (forecastDays?.Count > 0)
                            {
                                // The first daily entry is the headline day. The null check covers
                                // a list whose first element is itself null, in which case neither
                                // the headline strings nor GeneralForecast are filled.
                                KeyLocation.HeadlineDay = forecastDays.First();
                                if (KeyLocation.HeadlineDay != null)
                                {
                                    // Each headline string is a resource label, the value's
                                    // ToString and a unit label. For example, a PrecipProbability
                                    // of 40 gives RainLabel, then "40", then PercentageLabel.
                                    KeyLocation.HeadlineDayRain = AppResources.RainLabel +
                                                                  KeyLocation.HeadlineDay.PrecipProbability +
                                                                  AppResources.PercentageLabel;
                                    KeyLocation.HeadlineDayHumidity = AppResources.HumidityLabel +
                                                                      KeyLocation.HeadlineDay.Humidity +
                                                                      AppResources.PercentageLabel;
                                    KeyLocation.HeadlineDayWind = AppResources.WindLabel +
                                                                  KeyLocation.HeadlineDay.WindSpeed.Mph +
                                                                  AppResources.MphLabel;
                                    // The 50 ms wait separates clearing from refilling. The days
                                    // are then added in list order, so the headline day is also
                                    // the first entry of GeneralForecast.
                                    KeyLocation.GeneralForecast.Clear();
                                    await Task.Delay(50);
                                    for (var i = 0; i < forecastDays.Count; i++)
                                    {
                                        KeyLocation.GeneralForecast.Add(forecastDays[i]);
                                    }
                                }
                            }
                            else
                            {
                                await m_dialogService.DisplayAlertAsync(AppResources.UnavailableTitleAlert,
                                    AppResources.NoWeatherForThisProductAvailableMessageAlert,
                                    AppResources.CancelBtnAlert);
                                await m_navigationService.GoBackAsync();
                            }
                        }
                        else
                        {
                            await m_dialogService.DisplayAlertAsync(AppResources.UnavailableTitleAlert,
                                AppResources.NoWeatherForThisProductAvailableMessageAlert,
                                AppResources.CancelBtnAlert);
                            await m_navigationService.GoBackAsync();
                        }
                    }
                    catch (Exception)
                    {
                        await m_dialogService.DisplayAlertAsync(AppResources.WeatherForecastErrorTitleAlert,
                            AppResources.PleaseTryAgainMessageAlert,
                            AppResources.CancelBtnAlert);
                        await m_navigationService.GoBackAsync();
                    }
                }
            }
            else
            {
                await m_dialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert,
                    AppResources.WeatherForecastUnavailabilityMessageAlert,
                    AppResources.CancelBtnAlert);
                await m_navigationService.GoBackAsync();
            }
        }

        /// <summary>
        /// Booking forecast. One location fills KeyLocation just as in the product overload.
        /// Several locations build BookingLocations and pick KeyLocation from them. Zero locations
        /// or a null result show the booking-specific unavailable alert.
        /// </summary>
        private async Task GetLatestWeatherForecastAsync(long id)
        {
            var networkAccess = Connectivity.NetworkAccess;
            if (networkAccess == NetworkAccess.Internet)
            {
                var databaseAvailable = await m_statusDataService.IsDatabaseReachableAsync(false);
                if (databaseAvailable)
                {
                    try
                    {
                        var weatherResult = await m_weatherDataService.GetGenericBookingWeatherForecastAsync(id.ToString());
                        // A null result is tested separately here, unlike the product overload,
                        // but it ends in the same alert and back-navigation.
                        if (weatherResult != null)
                        {
                            if (weatherResult.ForecastLocations?.Count == 1)
                            {
                                var forecastLocation = weatherResult.ForecastLocations.First();
                                KeyLocation = new ForecastLocationViewModel(forecastLocation);
                                KeyLocation.Location = forecastLocation?.Location?.Name;
                                var forecastDays = forecastLocation?.Forecast?.Daily;
                                if (forecastDays?.Count > 0)
                                {
                                    KeyLocation.HeadlineDay = forecastDays.First();
                                    if (KeyLocation.HeadlineDay != null)
                                    {
                                        KeyLocation.HeadlineDayRain = AppResources.RainLabel +
                                                                      KeyLocation.HeadlineDay.PrecipProbability +
                                                                      AppResources.PercentageLabel;
                                        KeyLocation.HeadlineDayHumidity = AppResources.HumidityLabel +
                                                                          KeyLocation.HeadlineDay.Humidity +
                                                                          AppResources.PercentageLabel;
                                        KeyLocation.HeadlineDayWind = AppResources.WindLabel +
                                                                      KeyLocation.HeadlineDay.WindSpeed.Mph +
                                                                      AppResources.MphLabel;
                                        KeyLocation.GeneralForecast.Clear();
                                        await Task.Delay(50);
                                        for (var i = 0; i < forecastDays.Count; i++)
                                        {
                                            KeyLocation.GeneralForecast.Add(forecastDays[i]);
                                        }
                                    }
                                }
                                else
                                {
                                    await m_dialogService.DisplayAlertAsync(AppResources.UnavailableTitleAlert,
                                        AppResources.NoWeatherForThisBookingAvailableMessageAlert,
                                        AppResources.CancelBtnAlert);
                                    await m_navigationService.GoBackAsync();
                                }
                            }
                            else if (weatherResult.ForecastLocations?.Count > 1)
                            {
                                // A fresh collection replaces any earlier one, so repeated loads
                                // do not mix in locations from a previous booking.
                                BookingLocations = new ObservableCollection<ForecastLocationViewModel>();
                                foreach (var weatherForecastLocation in weatherResult.ForecastLocations)
                                {
                                    // Every location is added even when it has no daily entries.
                                    // Such an entry carries only its name, with no headline
                                    // strings or GeneralForecast items.
                                    var newForecastViewModel = new ForecastLocationViewModel(weatherForecastLocation)
                                    {
                                        Location = weatherForecastLocation.Location?.Name
                                    };
                                    
                                    var forecastDays = weatherForecastLocation.Forecast?.Daily;
                                    if (forecastDays?.Count > 0)
                                    {
                                        newForecastViewModel.HeadlineDay = forecastDays.First();
                                        if (newForecastViewModel.HeadlineDay != null)
                                        {
                                            newForecastViewModel.HeadlineDayRain = AppResources.RainLabel +
                                                                          newForecastViewModel.HeadlineDay.PrecipProbability +
                                                                          AppResources.PercentageLabel;
                                            newForecastViewModel.HeadlineDayHumidity = AppResources.HumidityLabel +
                                                                              newForecastViewModel.HeadlineDay.Humidity +
                                                                              AppResources.PercentageLabel;
                                            newForecastViewModel.HeadlineDayWind = AppResources.WindLabel +
                                                                          newForecastViewModel.HeadlineDay.WindSpeed.Mph +
                                                                          AppResources.MphLabel;
                                            newForecastViewModel.GeneralForecast.Clear();
                                            // The 50 ms wait runs once per location that has a
                                            // headline day, so three such locations add about 150
                                            // ms before the list is complete.
                                            await Task.Delay(50);
                                            for (var i = 0; i < forecastDays.Count; i++)
                                            {
                                                newForecastViewModel.GeneralForecast.Add(forecastDays[i]);
                                            }
                                        }
                                    }
                                    BookingLocations.Add(newForecastViewModel);
                                }

                                // Here the count equals the number of returned locations, at least
                                // two, so the final entry is always flagged as last.
                                if (BookingLocations.Count > 0)
                                {
                                    BookingLocations.Last().IsLast = true;
                                }

                                // The collection was assigned before the items were added, so a
                                // second change notification is raised now that it holds all
                                // entries and the IsLast flag.
                                RaisePropertyChanged(nameof(BookingLocations));

                                // The first location marked as the booking destination becomes
                                // KeyLocation. The == true comparison skips entries whose Location
                                // is null. If none is marked, KeyLocation keeps whatever value it
                                // had before this call.
                                foreach (var forecastModel in BookingLocations)
                                {
                                    if (forecastModel.ForecastLocation.Location?.IsBookingDestination == true)
                                    {
                                        KeyLocation = forecastModel;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                await m_dialogService.DisplayAlertAsync(AppResources.UnavailableTitleAlert,
                                    AppResources.NoWeatherForThisBookingAvailableMessageAlert,
                                    AppResources.CancelBtnAlert);
                                await m_navigationService.GoBackAsync();
                            }
                        }
                        else
                        {
                            await m_dialogService.DisplayAlertAsync(AppResources.UnavailableTitleAlert,
                                AppResources.NoWeatherForThisBookingAvailableMessageAlert,
                                AppResources.CancelBtnAlert);
                            await m_navigationService.GoBackAsync();
                        }
                    }
                    catch (Exception)
                    {
                        await m_dialogService.DisplayAlertAsync(AppResources.WeatherForecastErrorTitleAlert,
                            AppResources.PleaseTryAgainMessageAlert,
                            AppResources.CancelBtnAlert);
                        await m_navigationService.GoBackAsync();
                    }
                }
            }
            else
            {
                await m_dialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert,
                    AppResources.WeatherForecastUnavailabilityMessageAlert,
                    AppResources.CancelBtnAlert);
                await m_navigationService.GoBackAsync();
            }
        }

        /// <summary>
        /// Used when a supplied id is zero. It shows a generic unavailable alert and then navigates
        /// back, without checking the network or calling the weather service.
        /// </summary>
        private async Task HandleUnavailableWeatherForecastAsync()
        {
            // The alert is awaited before GoBackAsync, so navigation happens only after the user
            // dismisses the dialog.
            await m_dialogService.DisplayAlertAsync(AppResources.UnknownWeatherForecastUnavailablityTitleAlert, AppResources.UnknownWeatherForecastUnavailablityMessageAlert, AppResources.CancelBtnAlert); await
                m_navigationService.GoBackAsync();
        }
    }
}
