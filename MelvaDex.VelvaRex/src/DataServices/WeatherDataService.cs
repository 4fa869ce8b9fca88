/*
 * Fetches weather data over HTTP for a destination, a booking or one product in a booking, and
 * parses each reply into a Weather or WeatherForecast. Every public method follows the same path:
 * it builds a relative URL on the current prefix and sends a GET through the client from the base
 * class. It parses the body on 200; otherwise it shows an alert or hands the exception to the base
 * class and returns null. The prefix is shared state, set in the constructor and recomputed
 * whenever the dev environment setting is toggled.
 */
using MelvaDex.CommonCode.Models;
using MelvaDex.CommonCode.Models.MyBookingDetails.MyWeather;
using MelvaDex.VelvaRex;
using MelvaDex.VelvaRex.Services;
using Microsoft.AppCenter.Crashes;
using Prism.Events;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using MelvaDex.CommonCode.Events;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.VelvaRex.Resources;

namespace MelvaDex.VelvaRex.DataServices
{
    public class WeatherDataService
        : DataServiceBase, IWeatherDataService
    {
        private const string Tag = nameof(WeatherDataService) + " - ";
        /// <summary>
        /// Path prefix used unless the dev environment is selected without the alternative server.
        /// </summary>
        private const string ProdMobileApiWeatherUrl = "/app/weather/";
        /// <summary>
        /// Prefix used only when Settings.UseDevEnvironment is on and Settings.UseAltServer is off.
        /// </summary>
        private const string DevMobileApiWeatherUrl = "/weather/";
        private readonly IEventAggregator m_eventAggregator;
        private readonly IPageDialogService m_dialogService;
        /// <summary>
        /// Current prefix read by every request. It starts as the production prefix and is changed
        /// only by the constructor and the toggle handler.
        /// </summary>
        private string m_mobileApiWeatherUrl = ProdMobileApiWeatherUrl;

        public WeatherDataService(IEventAggregator eventAggregator, 
                                  IPageDialogService dialogService,
                                  IAppDataHelper appDataHelper)
            : base(dialogService, appDataHelper)
        {
            m_eventAggregator = eventAggregator;
            m_dialogService = dialogService;

            // Later toggles of the dev setting rerun the same check in
            // OnUserToggledUseDevEnvironmentSettingEvent, so the prefix can change while this
            // instance is alive.
            m_eventAggregator
                .GetEvent<UserToggledUseDevEnvironmentSettingEvent>()
                .Subscribe(OnUserToggledUseDevEnvironmentSettingEvent);
            
            // With the alternative server selected, the production prefix stays in place even in
            // the dev environment.
            if (Settings.UseDevEnvironment && !Settings.UseAltServer)
            {
                m_mobileApiWeatherUrl = DevMobileApiWeatherUrl;
            }
        }

        /// <summary>
        /// Looks up weather for a destination. The path is the country followed by the destination,
        /// so "Spain" and "Palma" give "/app/weather/Spain/Palma" with the production prefix. Both
        /// values are concatenated without escaping.
        /// </summary>
        public async Task<Weather> GetWeatherForecastAsync(
            string destination, string destinationCountry)
        {
            // The URI is relative, so it resolves against the base address of the client returned
            // by GetHttpClientAsync.
            HttpRequestMessage request = new HttpRequestMessage(
                HttpMethod.Get,
                m_mobileApiWeatherUrl + destinationCountry + "/" + destination);

            try
            {
                // Every method here requests its client with the same three arguments.
                HttpResponseMessage response = await (await GetHttpClientAsync("", false, "2.0"))
                    .SendAsync(request);

                // Only 200 is parsed; any other success code, such as 204, falls through to the
                // error alert below.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseData = await response.Content.ReadAsStringAsync();
                    // A parse failure throws inside the try and goes through the catch, so it also
                    // ends as null.
                    return Weather.FromJson(responseData);
                }

                // A 503 response gets a fixed alert instead of the error text built from the
                // response.
                if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    await m_dialogService.DisplayAlertAsync(
                        AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert,
                        AppResources.CancelBtnAlert);
                    return null;
                }

                // Any other status becomes an alert whose text the base class helper builds from
                // the response, and the caller still gets null.
                string errorMessage = await FormatServiceErrorMessageAsync(response);
                await m_dialogService.DisplayAlertAsync(
                  AppResources.DataServiceErrorTitleAlert,
                  errorMessage,
                  AppResources.CancelBtnAlert);
                return null;
            }
            catch (Exception ex)
            {
                // The base class handles the exception first and then it is reported to App
                // Center. This overload attaches no properties because it has no booking id.
                await HandleHttpRequestExceptionAsync(ex);
                Crashes.TrackError(ex);
                return null;
            }
        }

        /// <summary>
        /// Forecast for a whole booking; with the production prefix, booking id "B1" gives
        /// "/app/weather/B1". Status and error handling match the destination overload.
        /// </summary>
        public async Task<WeatherForecast> GetWeatherForecastAsync(
            string bookingId)
        {
            HttpRequestMessage request = new HttpRequestMessage(
                HttpMethod.Get,
                m_mobileApiWeatherUrl + bookingId);

            try
            {
                HttpResponseMessage response = await (await GetHttpClientAsync("", false, "2.0"))
                    .SendAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseData = await response.Content.ReadAsStringAsync();
                    return WeatherForecast.FromJson(responseData);
                }

                if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    await m_dialogService.DisplayAlertAsync(
                        AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert,
                        AppResources.CancelBtnAlert);
                    return null;
                }

                string errorMessage = await FormatServiceErrorMessageAsync(response);
                await m_dialogService.DisplayAlertAsync(
                  AppResources.DataServiceErrorTitleAlert,
                  errorMessage,
                  AppResources.CancelBtnAlert);
                return null;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                // Attaches the booking id to the App Center error report.
                Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    { "BookingId", bookingId }
                };

                Crashes.TrackError(ex, properties);
                return null;
            }
        }

        /// <summary>
        /// Intelligent forecast for a booking. The C# literal "intelligent\\" holds one backslash,
        /// so booking id "B1" gives the path string /app/weather/intelligent\B1.
        /// </summary>
        public async Task<WeatherForecast> GetIntelligentBookingWeatherForecastAsync(
            string bookingId)
        {
            HttpRequestMessage request = new HttpRequestMessage(
                HttpMethod.Get,
                m_mobileApiWeatherUrl + "intelligent\\" + bookingId);

            try
            {
                HttpResponseMessage response = await (await GetHttpClientAsync("", false, "2.0"))
                    .SendAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseData = await response.Content.ReadAsStringAsync();
                    return WeatherForecast.FromJson(responseData);
                }

                if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    await m_dialogService.DisplayAlertAsync(
                        AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert,
                        AppResources.CancelBtnAlert);
                    return null;
                }

                string errorMessage = await FormatServiceErrorMessageAsync(response);
                await m_dialogService.DisplayAlertAsync(
                  AppResources.DataServiceErrorTitleAlert,
                  errorMessage,
                  AppResources.CancelBtnAlert);
                return null;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    { "BookingId", bookingId }
                };

                Crashes.TrackError(ex, properties);
                return null;
            }
        }

        /// <summary>
        /// Generic forecast for a booking, built the same way with "generic\\", so "B1" gives
        /// /app/weather/generic\B1.
        /// </summary>
        public async Task<WeatherForecast> GetGenericBookingWeatherForecastAsync(
            string bookingId)
        {
            HttpRequestMessage request = new HttpRequestMessage(
                HttpMethod.Get,
                m_mobileApiWeatherUrl + "generic\\" + bookingId);

            try
            {
                HttpResponseMessage response = await (await GetHttpClientAsync("", false, "2.0"))
                    .SendAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseData = await response.Content.ReadAsStringAsync();
                    return WeatherForecast.FromJson(responseData);
                }

                if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    await m_dialogService.DisplayAlertAsync(
                        AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert,
                        AppResources.CancelBtnAlert);
                    return null;
                }

                string errorMessage = await FormatServiceErrorMessageAsync(response);
                await m_dialogService.DisplayAlertAsync(
                  AppResources.DataServiceErrorTitleAlert,
                  errorMessage,
                  AppResources.CancelBtnAlert);
                return null;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    { "BookingId", bookingId }
                };

                Crashes.TrackError(ex, properties);
                return null;
            }
        }

        /// <summary>
        /// Intelligent forecast for one product. bool.ToString gives "True" or "False", so "B1",
        /// "P2" and the default false give /app/weather/intelligent\B1\P2\False.
        /// </summary>
        public async Task<WeatherForecast> GetIntelligentProductWeatherForecastAsync(
            string bookingId,
            string productId,
            bool forceTimeMachine = false)
        {
            HttpRequestMessage request = new HttpRequestMessage(
                HttpMethod.Get,
                m_mobileApiWeatherUrl + "intelligent\\" + bookingId + "\\" + productId + "\\" + forceTimeMachine.ToString());

            try
            {
                HttpResponseMessage response = await (await GetHttpClientAsync("", false, "2.0"))
                    .SendAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseData = await response.Content.ReadAsStringAsync();
                    return WeatherForecast.FromJson(responseData);
                }

                if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    await m_dialogService.DisplayAlertAsync(
                        AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert,
                        AppResources.CancelBtnAlert);
                    return null;
                }

                string errorMessage = await FormatServiceErrorMessageAsync(response);
                await m_dialogService.DisplayAlertAsync(
                  AppResources.DataServiceErrorTitleAlert,
                  errorMessage,
                  AppResources.CancelBtnAlert);
                return null;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                // Product errors carry both ids, with the product id reported under the key
                // ProductIdKey.
                Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    { "BookingId", bookingId },
                    { "ProductIdKey", productId }
                };

                Crashes.TrackError(ex, properties);
                return null;
            }
        }

        /// <summary>
        /// Generic forecast for one product, with no time machine segment, so "B1" and "P2" give
        /// /app/weather/generic\B1\P2.
        /// </summary>
        public async Task<WeatherForecast> GetGenericProductWeatherForecastAsync(
            string bookingId,
            string productId)
        {
            HttpRequestMessage request = new HttpRequestMessage(
                HttpMethod.Get,
                m_mobileApiWeatherUrl + "generic\\" + bookingId + "\\" + productId);

            try
            {
                HttpResponseMessage response = await (await GetHttpClientAsync("", false, "2.0"))
                    .SendAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseData = await response.Content.ReadAsStringAsync();
                    return WeatherForecast.FromJson(responseData);
                }

                if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    await m_dialogService.DisplayAlertAsync(
                        AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert,
                        AppResources.CancelBtnAlert);
                    return null;
                }

                string errorMessage = await FormatServiceErrorMessageAsync(response);
                await m_dialogService.DisplayAlertAsync(
                  AppResources.DataServiceErrorTitleAlert,
                  errorMessage,
                  AppResources.CancelBtnAlert);
                return null;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    { "BookingId", bookingId },
                    { "ProductIdKey", productId }
                };

                Crashes.TrackError(ex, properties);
                return null;
            }
        }

        /// <summary>
        /// Runs on each UserToggledUseDevEnvironmentSettingEvent and recomputes the prefix from the
        /// current settings, going back to production whenever the dev condition no longer holds.
        /// Requests already built keep the path they were created with.
        /// </summary>
        private void OnUserToggledUseDevEnvironmentSettingEvent()
        {
            if (Settings.UseDevEnvironment && !Settings.UseAltServer)
            {
                m_mobileApiWeatherUrl = DevMobileApiWeatherUrl;
            }
            else
            {
                m_mobileApiWeatherUrl = ProdMobileApiWeatherUrl;
            }
        }
    }
}
