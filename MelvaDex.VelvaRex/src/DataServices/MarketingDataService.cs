/*
 * Fetches flights and a booking's excursion offers from a mobile API and mirrors the results into
 * the Akavache UserAccount cache. The relative path prefix switches between a dev and a prod
 * value, once in the constructor and again whenever a toggle event arrives. Each fetch builds a
 * GET request and sends it through the client supplied by the base class. On 200 it deserializes
 * the list, updates the cache and returns the list. Any other status shows an alert and returns
 * null, as does any exception after it is handed to the base handler and reported to App Center,
 * so callers can tell failure (null) from an empty result.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

using System.Collections.Generic;
using Prism.Events;
using Prism.Services;
using Akavache;
using System.Reactive.Subjects;
using Newtonsoft.Json;
using System.Linq;
using MelvaDex.CommonCode.Models;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Events;
using MelvaDex.VelvaRex.Services;
using Microsoft.AppCenter.Crashes;
using MelvaDex.VelvaRex.Resources;

namespace MelvaDex.VelvaRex.DataServices
{
    public class MarketingDataService : DataServiceBase, IMarketingDataService
    {
        const string Tag = "MarketingDataService - ";
        const string ProdMobileApiMarketingUrl = "/app/marketing/";
        const string DevMobileApiMarketingUrl = "/marketing/";

        readonly IEventAggregator m_eventAggregator;
        readonly IPageDialogService m_dialogService;

        /// <summary>
        /// Read each time a request is built, so a toggle only affects requests created after it.
        /// </summary>
        string m_mobileApiMarketingUrl = ProdMobileApiMarketingUrl;

        public MarketingDataService(IEventAggregator eventAggregator, IPageDialogService dialogService, IAppDataHelper appDataHelper)
            : base(dialogService, appDataHelper)
        {
            m_eventAggregator = eventAggregator;
            m_dialogService = dialogService;

            // The subscription keeps the prefix in step with later toggles; the check below covers
            // settings already in place when the service is created.
            m_eventAggregator.GetEvent<UserToggledUseDevEnvironmentSettingEvent>().Subscribe(OnUserToggledUseDevEnvironmentSettingEvent);

            //Set api endpoint based on wether dev environment setting is toggled and main server is active
            if (Settings.UseDevEnvironment && !Settings.UseAltServer)
            {
                // The dev prefix applies only when dev is on and the alt server is off; with both
                // settings true the prod prefix stays.
                m_mobileApiMarketingUrl = DevMobileApiMarketingUrl;
            }
        }

        public async Task<IList<Flight>> GetFlightsAsync()
        {
            // With the prod prefix this yields "/app/marketing/flights".
            var request = new HttpRequestMessage(HttpMethod.Get, m_mobileApiMarketingUrl + "flights");

            try
            {
                var httpClient = await GetHttpClientAsync("", false, "2.0");
                var response = await httpClient.SendAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // A body of JSON null becomes an empty list, so success is never reported as
                    // null.
                    var flights = JsonConvert.DeserializeObject<IList<Flight>>(await response.Content.ReadAsStringAsync()) ?? new List<Flight>();

                    // Awaited before returning; exceptions rethrown by the cache merge land in the
                    // catch below, making the method return null even after a 200.
                    await SaveFlightsToCacheAsync(flights);

                    return flights;
                }
                else if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert, AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                }
                else
                {
                    string errorMessage = await FormatServiceErrorMessageAsync(response);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert, errorMessage, AppResources.CancelBtnAlert);
                }

                // Reached after either alert branch; null marks failure to the caller.
                return null;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                Crashes.TrackError(ex);

                return null;
            }
        }

        public async Task<IList<ExcursionOffer>> GetExcursionOffers(Booking booking)
        {
            // The booking is dereferenced outside the try, so it must be non-null. With node id
            // 42, currency "EUR" and the prod prefix the path is
            // "/app/marketing/excursions/42/EUR".
            var request = new HttpRequestMessage(HttpMethod.Get, m_mobileApiMarketingUrl + "excursions/" + booking.WebsiteLocationNodeId.ToString() + "/" + booking.Currency);

            try
            {
                var httpClient = await GetHttpClientAsync("", false, "2.0");
                var response = await httpClient.SendAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var excursionOffers = JsonConvert.DeserializeObject<IList<ExcursionOffer>>(await response.Content.ReadAsStringAsync()) ?? new List<ExcursionOffer>();

                    // A new list is stored, so the booking does not hold the same list instance
                    // that is returned.
                    booking.ExcursionOffers = new List<ExcursionOffer>(excursionOffers);

                    // This helper swallows every exception, so cache problems never change what is
                    // returned here.
                    await SaveUpdatedBookingToCacheAsync(booking);

                    return excursionOffers;
                }
                else if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert, AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                }
                else
                {
                    string errorMessage = await FormatServiceErrorMessageAsync(response);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert, errorMessage, AppResources.CancelBtnAlert);
                }

                return null;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                Crashes.TrackError(ex);

                return null;
            }
        }

        /// <summary>
        /// Sets both branches, unlike the constructor, so switching back restores the prod prefix.
        /// </summary>
        void OnUserToggledUseDevEnvironmentSettingEvent()
        {
            //Set api endpoint based on wether dev environment setting is toggled and main server is active
            if (Settings.UseDevEnvironment && !Settings.UseAltServer)
            {
                m_mobileApiMarketingUrl = DevMobileApiMarketingUrl;
            }
            else
            {
                m_mobileApiMarketingUrl = ProdMobileApiMarketingUrl;
            }
        }

        /// <summary>
        /// Merges the fresh list into the list cached under "flights". A missing key or a null
        /// entry stores a copy of the fresh list. Otherwise new flights are added, ones whose
        /// location name, price or image URI changed are replaced, and ones absent from the API
        /// list are removed. The cache is only written when something changed.
        /// </summary>
        async Task SaveFlightsToCacheAsync(IList<Flight> flights)
        {
            try
            {
                var cachedFlights = await BlobCache.UserAccount.GetObject<IList<Flight>>("flights");

                if (cachedFlights == null)
                {
                    await AddflightsToCacheAsync(flights);

                    return;
                }

                bool save = false;

                foreach (Flight cachedFlight in flights)
                {
                    if (cachedFlights.Contains(cachedFlight))
                    {
                        // Membership uses Flight equality, while the stored version to compare is
                        // looked up by Id.
                        Flight match = await FindFlightInList(cachedFlights, cachedFlight);

                        if (match != null && (match.LocationName != cachedFlight.LocationName || match.Price != cachedFlight.Price || match.ImageUri != cachedFlight.ImageUri))
                        {
                            //Remove outdated version so the new one will be added instead
                            cachedFlights.Remove(cachedFlight);
                            // Removing first and then adding puts the fresh object at the end of
                            // the list.
                            cachedFlights.Add(cachedFlight);

                            save = true;
                        }
                    }
                    else
                    {
                        // A flight the cache has not seen counts as a change.
                        cachedFlights.Add(cachedFlight);

                        save = true;
                    }
                }

                //Remove from cache any flight that is no longer in the flights from api list
                foreach (Flight flight in cachedFlights.ToArray())
                {
                    if (!flights.Contains(flight))
                    {
                        cachedFlights.Remove(flight);

                        save = true;
                    }
                }

                // Skips the write when the list is unchanged.
                if (!save)
                {
                    return;
                }

                await BlobCache.UserAccount.InsertObject("flights", cachedFlights);
            }
            catch (KeyNotFoundException ex)
            {
                _ = ex; //If the user hasn't booked any flights the cache won't exist
                await AddflightsToCacheAsync(flights);
            }
            catch (Exception)
            {
                // Other errors go back to GetFlightsAsync, whose catch turns them into a null
                // result.
                throw;
            }
        }

        async Task AddflightsToCacheAsync(IList<Flight> flights)
        {
            // Copied into a new list before storing.
            var cached = new List<Flight>();
            cached.AddRange(flights);

            await BlobCache.UserAccount.InsertObject("flights", cached);
        }

        /// <summary>
        /// Returns the flight with the same Id only when exactly one exists. Zero or duplicate
        /// matches give null, which makes the caller skip the comparison. The query runs on the
        /// thread pool through Task.Run.
        /// </summary>
        async Task<Flight> FindFlightInList(IList<Flight> flightList, Flight flight)
        {
            Flight match = null;

            await Task.Run(() =>
            {
                var flights = flightList.Where(f => f.Id == flight.Id);
                if (flights != null && flights.Count() == 1)
                {
                    match = flights.First();
                }
            });

            return match;
        }

        /// <summary>
        /// Replaces a booking already in the "bookings" cache with the updated object. Bookings
        /// that are not cached are not added. A missing key and any other exception are ignored.
        /// </summary>
        async Task SaveUpdatedBookingToCacheAsync(Booking booking)
        {
            try
            {
                var cachedBookings = await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings");

                if (cachedBookings != null && cachedBookings.Contains(booking))
                {
                    cachedBookings.Remove(booking);
                    cachedBookings.Add(booking);

                    await BlobCache.UserAccount.InsertObject("bookings", cachedBookings);
                }
            }
            catch (KeyNotFoundException)
            {
                //Do nothing since no bookings were cached
            }
            catch (Exception)
            {
            }
        }
    }
}
