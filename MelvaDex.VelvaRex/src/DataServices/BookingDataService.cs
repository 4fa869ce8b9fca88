/*
 * Fetches bookings, booking details, flight status and sync requests from the booking web service,
 * and keeps one "bookings" list in Akavache's UserAccount cache in step with them. Each public
 * request method maps HTTP status codes to a result, an alert or a ServiceAuthenticationException.
 * Callers catch that exception, refresh the token through the identity service and retry once; the
 * shared m_isRetryRequest field decides whether a 401 throws or is reported. List and
 * single-booking loads go through cache-comparison helpers, which refetch details, copy them from
 * cache or merge private notes, and then through save helpers that rewrite the cached list only
 * when something changed. Detail refreshes also recompute the suspended and out-of-sync flags, and
 * in those cases look up live flight status for segments departing within five hours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using MelvaDex.CommonCode.Events;
using MelvaDex.CommonCode.Exceptions;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models;
using MelvaDex.CommonCode.Models.MyBookingDetails;
using MelvaDex.VelvaRex.Resources;
using MelvaDex.VelvaRex.Services;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Services;

namespace MelvaDex.VelvaRex.DataServices
{
    ///<summary>
    /// BookingDataService - this service class is used to interact with the Akavache cache and the webservice to get the latest booking info and save it to Akavache.
    /// 
    /// To start off, we are going to:
    /// - Read the booking info from the cache when loading up a page.
    /// - If we don't have a matching booking, make a webservice call to get the latest details for a booking.
    /// - If we do have a matching booking, then compare the lastSavedChangedDate for each booking and if they don't match, then call the webservice and save the details to cache.
    /// 
    /// </summary>
    public class BookingDataService : DataServiceBase, IBookingDataService
    {
        const string Tag = "BookingDataService - ";
        /// <summary>
        /// Relative path prefixes that start every request URL. The dev prefix is chosen only while
        /// the dev-environment setting is on and the alternate-server setting is off; otherwise the
        /// production prefix is used. Both the constructor and
        /// OnUserToggledUseDevEnvironmentSettingEvent apply this same rule.
        /// </summary>
        const string ProdMobileApiBookingUrl = "/app/booking/";
        const string DevMobileApiBookingUrl = "/booking/";
        /// <summary>
        /// Compared with ItineraryDocument.Status in CheckDetailsToUpdateAsync. An exact match
        /// marks the booking IsOutOfSync; any other value, including null, clears the flag.
        /// </summary>
        const string OutOfSyncStatus = "OutOfSync";

        readonly IEventAggregator m_eventAggregator;
        readonly IPageDialogService m_dialogService;
        readonly IIdentityDataService m_identityDataService;
        readonly INotesAndRemindersDataService m_notesAndRemindersDataService;
        readonly IAppDataHelper m_appDataHelper;
        readonly IItineraryProductsExtractorService m_itineraryProductsExtractorService;

        /// <summary>
        /// Shared by every method that handles 401. The first 401 sets it and throws, so the caller
        /// can refresh the token and call again. A 401 on that retry finds it set, clears it and
        /// falls through to the error alert instead of looping. Any OK, 503, 304 or other handled
        /// response clears it. Because one field serves all methods, a 401 in one method followed
        /// by a call to a different method makes the second call's 401 report rather than throw.
        /// </summary>
        bool m_isRetryRequest;
        /// <summary>
        /// Starts as the production prefix and can be switched at any time by the settings-toggle
        /// event. A request built afterwards uses the new prefix; a request already built keeps its
        /// URL.
        /// </summary>
        string m_mobileApiBookingUrl = ProdMobileApiBookingUrl;
        /// <summary>
        /// Read once in the constructor and copied into every BookingDetails accepted by
        /// CheckDetailsToUpdateAsync. It stays null if reading the version threw.
        /// </summary>
        string m_currentAppVersion;

        public BookingDataService(IEventAggregator eventAggregator, IPageDialogService dialogService, IAppDataHelper appDataHelper, IIdentityDataService identityDataService, INotesAndRemindersDataService notesAndRemindersDataService, IItineraryProductsExtractorService itineraryProductsExtractorService) : base(dialogService, appDataHelper)
        {
            m_eventAggregator = eventAggregator;
            m_dialogService = dialogService;
            m_appDataHelper = appDataHelper;
            m_identityDataService = identityDataService;
            m_notesAndRemindersDataService = notesAndRemindersDataService;
            m_itineraryProductsExtractorService = itineraryProductsExtractorService;

            // Keeps m_mobileApiBookingUrl following the dev-environment setting for the life of
            // this service, without the caller having to rebuild it.
            m_eventAggregator.GetEvent<UserToggledUseDevEnvironmentSettingEvent>().Subscribe(OnUserToggledUseDevEnvironmentSettingEvent);

            // Same rule as OnUserToggledUseDevEnvironmentSettingEvent, applied once so the first
            // requests already use the right prefix.
            if (Settings.UseDevEnvironment && !Settings.UseAltServer)
            {
                m_mobileApiBookingUrl = DevMobileApiBookingUrl;
            }

            // A failure to read the version is ignored on purpose. Construction still succeeds and
            // m_currentAppVersion stays null.
            try
            {
                m_currentAppVersion = m_appDataHelper.GetApplicationVersionName();
            }
            catch (Exception) { }
        }

        #region API Methods
        /**
         * Get Booking Details:
         * Gets booking details from the WebService and returns Booking Details
         **/
        public async Task<BookingDetails> GetBookingDetailsAsync(string bookingId)
        {
            HttpResponseMessage response;
            // With the production prefix and booking id 12345 the request path is
            // /app/booking/detail/12345. The path is relative, so the client from
            // GetHttpClientAsync must supply the base address.
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, m_mobileApiBookingUrl + "detail/" + bookingId);

            try
            {
                HttpClient client = await GetHttpClientAsync(Settings.AccessToken, false, "2.0");
                response = await client.SendAsync(request);

                string content;

                // OK returns parsed details. 503 shows the service-unavailable alert and returns
                // null. The first 401 throws for a token refresh. Any other status, or a second
                // 401, reaches the generic error alert below and returns null.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    m_isRetryRequest = false;

                    content = await response.Content.ReadAsStringAsync();

                    BookingDetails returnValue = BookingDetails.FromJson(content);

                    if (returnValue?.ItineraryJson?.ItineraryDocument != null)
                    {
                        // Stamps the time of this fetch in device local time, not any server
                        // value. The stamp lets the UI tell when the itinerary was last pulled.
                        returnValue.ItineraryJson.ItineraryDocument.LastUpdatedDate = DateTime.Now;
                    }

                    return returnValue;
                }
                else if(response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert, AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);

                    return null;
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // First 401: set the flag and throw so UpdateBookingWithDetails can refresh
                    // the token and call again. Second 401 in a row: clear the flag and report the
                    // error, so a failed refresh cannot cause an endless retry.
                    if (!m_isRetryRequest)
                    {
                        m_isRetryRequest = true;

                        throw new ServiceAuthenticationException();
                    }

                    m_isRetryRequest = false;
                }
                else
                {
                    m_isRetryRequest = false;
                }

                // In this overload every non-OK, non-503 outcome shows the formatted service
                // error; there is no option to mask it.
                content = await FormatServiceErrorMessageAsync(response);
                await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert, content, AppResources.CancelBtnAlert);

                return null;
            }
            catch (ServiceAuthenticationException saEx)
            {
                throw saEx;
            }
            catch (Exception ex)
            {
                // Network, parsing or other failures are shown to the user by the base-class
                // handler. They are then reported to App Center with the booking and login ids,
                // and turned into a null result.
                await HandleHttpRequestExceptionAsync(ex);

                var properties = new Dictionary<string, string>
                {
                    {"BookingId", bookingId},
                    {"LoginId", Settings.LoginId.ToString()},
                };

                Crashes.TrackError(ex, properties);

                return null;
            }
        }

        /**
         * Get Booking Details:
         * Gets booking details from the WebService and returns Booking Details
         **/
        public async Task<BookingDetails> GetBookingDetailsAsync(string bookingId, string lastUpdatedDate, bool maskErrors, System.Threading.CancellationTokenSource cts)
        {
            HttpResponseMessage response;
            // Same pattern as the overload above, but calls the detail/update endpoint and adds a
            // conditional header, so the server can reply 304 when nothing changed since
            // lastUpdatedDate.
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, m_mobileApiBookingUrl + "detail/update/" + bookingId);

            try
            {
                HttpClient client = await GetHttpClientAsync(Settings.AccessToken, false, "2.0");
                // lastUpdatedDate is parsed with the invariant culture, so an RFC 1123 string such
                // as the one built in UpdateBookingWithDetails parses on any device locale. A null
                // or unparsable value throws here, inside the try. It is then handled by the
                // general catch and the method returns null.
                client.DefaultRequestHeaders.IfModifiedSince = DateTimeOffset.Parse(lastUpdatedDate, System.Globalization.CultureInfo.InvariantCulture);

                // The cancellation token is used only when a source is supplied. Cancelling
                // throws, which the general catch turns into a tracked error and a null result.
                response = cts == null ? await client.SendAsync(request) : await client.SendAsync(request, cts.Token);

                string content;

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    m_isRetryRequest = false;

                    content = await response.Content.ReadAsStringAsync();

                    BookingDetails returnValue = BookingDetails.FromJson(content);

                    if (returnValue?.ItineraryJson?.ItineraryDocument != null)
                    {
                        returnValue.ItineraryJson.ItineraryDocument.LastUpdatedDate = DateTime.Now;
                    }

                    return returnValue;
                }
                else if (response.StatusCode == HttpStatusCode.NotModified)
                {
                    m_isRetryRequest = false;

                    return null;
                }
                else if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert, AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);

                    return null;
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    if (!m_isRetryRequest)
                    {
                        m_isRetryRequest = true;

                        throw new ServiceAuthenticationException();
                    }

                    m_isRetryRequest = false;
                }
                else
                {
                    m_isRetryRequest = false;
                }

                // maskErrors lets background refreshes fail quietly. With true, no alert is shown
                // for bad statuses here or for exceptions below, but exceptions are still sent to
                // App Center.
                if (!maskErrors)
                {
                    content = await FormatServiceErrorMessageAsync(response);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert, content, AppResources.CancelBtnAlert);
                }

                return null;
            }
            catch (ServiceAuthenticationException saEx)
            {
                throw saEx;
            }
            catch (Exception ex)
            {
                if (!maskErrors)
                {
                    await HandleHttpRequestExceptionAsync(ex);
                }

                var properties = new Dictionary<string, string>
                {
                    {"BookingId", bookingId},
                    {"LoginId", Settings.LoginId.ToString()},
                };

                Crashes.TrackError(ex, properties);

                return null;
            }
        }

        /**
         * Get updated Booking details
         **/
        public async Task<bool> GetUpdatedBookingDetailsAsync(Booking booking)
        {
            // Interactive refresh. It fetches full details without the conditional header, alerts
            // the user if that yields nothing, and on success merges private notes and writes the
            // booking back to cache. The booking is written back only if it is already cached.
            if (!await UpdateBookingWithDetails(booking))
            {
                await DisplayUpdateBookingWithDetailsError(booking);

                return false;
            }

            await InitiateBookingUpdateInCacheAsync(booking);

            return true;
        }

        /**
         * Get updated Booking details
         **/
        public async Task<bool> GetUpdatedBookingDetailsAsync(Booking booking, System.Threading.CancellationTokenSource cts)
        {
            // Background variant. It uses the conditional, masked fetch, so a 304, an error or a
            // cancellation returns false with no alert, and the cache is left untouched.
            if (!await UpdateBookingWithDetails(booking, cts))
            {
                return false;
            }

            await InitiateBookingUpdateInCacheAsync(booking);

            return true;
        }

        /**
         * Get Bookings:
         * Gets list of bookings from our WebService and returns Latest Bookings. Saves bookings and booking details to cache.
         * IsSuspended tells us whether the booking details should be blurred or not.
         * IsOutOfSync tells us whether the booking details status is marked as out of sync.
         **/
        public async Task<IList<Booking>> GetBookingsAsync(bool checkForBookingDetails, bool maskErrors, System.Threading.CancellationTokenSource cts)
        {
            HttpResponseMessage response;
            // Fetches the whole booking list for the current token, for example /app/booking/list/
            // with the production prefix.
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, m_mobileApiBookingUrl + "list/");

            try
            {
                HttpClient client = await GetHttpClientAsync(Settings.AccessToken, false, "2.0");
                response = cts == null ? await client.SendAsync(request) : await client.SendAsync(request, cts.Token);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    m_isRetryRequest = false;

                    var content = await response.Content.ReadAsStringAsync();
                    IList<Booking> bookings = JsonConvert.DeserializeObject<IList<Booking>>(content);

                    if (bookings != null)
                    {
                        // Both setting flags are recomputed from the fresh list before any details
                        // work. Consumers of HasManuallyAddedBookingsEvent are therefore notified
                        // even if the detail fetches that follow are slow or fail.
                        CheckForNonAccountBasedBookings(bookings);
                        CheckForAccountBasedBookings(bookings);

                        // true makes a network details call for each new or changed booking,
                        // through CheckForBookingDetailsAsync. false only copies details and flags
                        // from cache, so bookings never cached come back without details.
                        if (checkForBookingDetails)
                        {
                            await CheckForBookingDetailsAsync(bookings);
                        }
                        else
                        {
                            await GetBookingDetailsFromCacheAsync(bookings);
                        }

                        // Saving after the details step stores the fetched details too. It also
                        // drops cached bookings missing from this list, so the cache mirrors the
                        // server list.
                        await SaveBookingsToCacheAsync(bookings);
                    }

                    return bookings;
                }
                else if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    m_isRetryRequest = false;

                    ServiceStatus errorStatus = JsonConvert.DeserializeObject<ServiceStatus>(await response.Content.ReadAsStringAsync());

                    // Service code 3006 with 404 is treated as "no bookings". An empty list is run
                    // through the flag checks, which clears both flags, and saved, which removes
                    // every cached booking. The empty list, not null, is returned. A 404 with any
                    // other code falls through to the generic error path below.
                    if(errorStatus?.Code == 3006)
                    {
                        var noCurrentBookings = new List<Booking>();

                        CheckForNonAccountBasedBookings(noCurrentBookings);
                        CheckForAccountBasedBookings(noCurrentBookings);

                        await SaveBookingsToCacheAsync(noCurrentBookings);

                        if (!maskErrors)
                        {
                            var content = await FormatServiceErrorMessageAsync(response);
                            await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert, content, AppResources.CancelBtnAlert);
                        }

                        return noCurrentBookings;
                    }
                }
                else if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert, AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);

                    return null;
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    if (!m_isRetryRequest)
                    {
                        m_isRetryRequest = true;

                        throw new ServiceAuthenticationException();
                    }

                    m_isRetryRequest = false;
                }
                else
                {
                    m_isRetryRequest = false;
                }

                // Reached by a second 401, by a 404 whose code is not 3006, and by any unhandled
                // status.
                if (!maskErrors)
                {
                    var content = await FormatServiceErrorMessageAsync(response);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert, content, AppResources.CancelBtnAlert);
                }

                return null;
            }
            catch (ServiceAuthenticationException saEx)
            {
                throw saEx;
            }
            catch (Exception ex)
            {
                // Reported with the contact's short booking reference rather than a booking id,
                // since this call covers every booking.
                if (!maskErrors)
                {
                    await HandleHttpRequestExceptionAsync(ex);
                }

                var properties = new Dictionary<string, string>
                {
                    {"BookingRef", Settings.CurrentContactShortBookingRef},
                    {"LoginId", Settings.LoginId.ToString()},
                };

                Crashes.TrackError(ex, properties);

                return null;
            }
        }

        /**
         * Add Booking:
         * Gets booking from our WebService using our shortBookingRef, first name and surname and returns the Booking details.
         **/
        public async Task<Booking> AddBookingAsync(string shortBookingRef, string firstName, string surname)
        {
            HttpResponseMessage response;
            // The path is the prefix followed by the reference, first name and surname, each
            // separated by a slash, for example /app/booking/ then ref/first/last. Anonymous
            // lookup by reference and names is what lets bookings be added without an account.
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, $"{m_mobileApiBookingUrl}{shortBookingRef}/{firstName}/{surname}");

            try
            {
                HttpClient client = await GetHttpClientAsync(Settings.AccessToken, false, "2.0");
                response = await client.SendAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    m_isRetryRequest = false;

                    var content = await response.Content.ReadAsStringAsync();
                    var booking = JsonConvert.DeserializeObject<Booking>(content);

                    // A newly added booking gets its details, from network or cache, and is merged
                    // into the cached list. Callers then see it with details already attached.
                    await CheckForBookingDetailsAsync(booking);
                    await SaveBookingToCacheAsync(booking);

                    return booking;
                }
                else if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    // Any 404 returns null. A user-facing alert appears only for code 3001 with a
                    // non-blank message, so other 404 codes fail without an alert.
                    ServiceStatus errorStatus = JsonConvert.DeserializeObject<ServiceStatus>(await response.Content.ReadAsStringAsync());

                    //Errors
                    //3001 - Booking record not found.
                    if (errorStatus?.Code == 3001)
                    {
                        if (!string.IsNullOrWhiteSpace(errorStatus?.Message))
                        {
                            var content = await FormatServiceErrorMessageAsync(response);
                            await m_dialogService.DisplayAlertAsync(AppResources.ServiceStatusTitleAlert, content, AppResources.CancelBtnAlert);
                        }
                    }

                    return null;
                }
                else if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert, AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);

                    return null;
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    if (!m_isRetryRequest)
                    {
                        m_isRetryRequest = true;

                        throw new ServiceAuthenticationException();
                    }

                    m_isRetryRequest = false;
                }
                else
                {
                    m_isRetryRequest = false;
                }

                var error = await FormatServiceErrorMessageAsync(response);
                await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert, error, AppResources.CancelBtnAlert);

                return null;
            }
            catch (ServiceAuthenticationException saEx)
            {
                throw saEx;
            }            
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                var properties = new Dictionary<string, string>
                {
                    {"BookingRef", Settings.CurrentContactShortBookingRef},
                    {"LoginId", Settings.LoginId.ToString()},
                };

                Crashes.TrackError(ex, properties);

                return null;
            }
        }

        /**
         * Get Booking:
         * Gets booking details from our WebService and returns a DataServiceResponseMessage which contains the HTTPStatus code and some Content.
         * - If a success, it returns the booking details.
         * - If error, it returns the service status information, inlcuding error code and error message from the WebService.
         **/
        public async Task<DataServiceResponseMessage> GetBookingAsync(string bookingId, bool checkForBookingDetails, bool maskErrors, System.Threading.CancellationTokenSource cts)
        {
            HttpResponseMessage response;
            // The path is just the prefix plus the id. This method never throws
            // ServiceAuthenticationException and has no 401 branch, so any 401 goes to the generic
            // error path.
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, m_mobileApiBookingUrl + bookingId);

            try
            {
                HttpClient client = await GetHttpClientAsync("", false, "2.0");
                response = cts == null ? await client.SendAsync(request) : await client.SendAsync(request, cts.Token);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    Booking booking = JsonConvert.DeserializeObject<Booking>(content);

                    // A null body still produces an OK response message with null Content; only a
                    // non-null booking is checked and cached.
                    if (booking != null)
                    {
                        if (checkForBookingDetails)
                        {
                            await CheckForBookingDetailsAsync(booking);
                        }
                        else
                        {
                            await GetBookingDetailsFromCacheAsync(booking);
                        }

                        await SaveBookingToCacheAsync(booking);
                    }
                    // The caller gets the status code as well as the booking, so it can tell
                    // success from a 404 response, which also returns a message object.
                    return new DataServiceResponseMessage(response.StatusCode)
                    {
                        Content = booking
                    };
                }
                else if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    ServiceStatus errorStatus = JsonConvert.DeserializeObject<ServiceStatus>(content);

                    //Errors
                    //3001 - Booking record not found.
                    if (errorStatus?.Code == 3001)
                    {
                        //Remove the booking from cache
                        await RemoveBookingFromCacheAsync(bookingId);
                    }

                    // 404 responses return a message carrying the parsed ServiceStatus, so the
                    // caller can inspect the error code and message. Other failures return null.
                    return new DataServiceResponseMessage(response.StatusCode)
                    {
                        ServiceStatus = errorStatus
                    };
                }
                else if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert, AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);

                    return null;
                }

                // Reached by every status except OK, 404 and 503.
                if (!maskErrors)
                {
                    var error = await FormatServiceErrorMessageAsync(response);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert, error, AppResources.CancelBtnAlert);
                }

                return null;
            }
            catch (Exception ex)
            {
                if (!maskErrors)
                {
                    await HandleHttpRequestExceptionAsync(ex);
                }

                var properties = new Dictionary<string, string>
                {
                    {"BookingId", bookingId}
                };

                Crashes.TrackError(ex, properties);

                return null;
            }
        }

        /**
         * Sync Bookings:
         **/
        public async Task<bool> SyncBookingsAsync(string[] bookingIds)
        {
            HttpResponseMessage response;

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, m_mobileApiBookingUrl + "sync");

            // Ids are sent as one pipe-separated form field, for example ids 101 and 205 become
            // bookings=101|205.
            string concatenatedString = string.Join("|", bookingIds);

            var content = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string> ( "bookings", concatenatedString )                
            };

            FormUrlEncodedContent requestContent = new FormUrlEncodedContent(content);
            requestContent.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            request.Content = requestContent;

            try
            {
                HttpClient client = await GetHttpClientAsync(Settings.AccessToken, false, "2.0");
                response = await client.SendAsync(request);

                // Only OK counts as success; all other outcomes return false, except the first
                // 401, which throws.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    m_isRetryRequest = false;

                    return true;
                }
                else if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert, AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);

                    return false;
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    if (!m_isRetryRequest)
                    {
                        m_isRetryRequest = true;

                        throw new ServiceAuthenticationException();
                    }

                    m_isRetryRequest = false;
                }
                else
                {
                    m_isRetryRequest = false;
                }

                var error = await FormatServiceErrorMessageAsync(response);
                await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert, error, AppResources.CancelBtnAlert);

                return false;
            }
            catch (ServiceAuthenticationException saEx)
            {
                throw saEx;
            }            
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                var properties = new Dictionary<string, string>
                {
                    {"BookingId", concatenatedString},
                    {"LoginId", Settings.LoginId.ToString()},
                };

                Crashes.TrackError(ex, properties);

                return false;
            }
        }

        /**
         * Delete Booking:
         * Removes a booking from a users account or from device if not logged in.
         **/
        public async Task<bool> DeleteBookingAsync(long bookingId)
        {
            // Deletion removes the id from the set of non-account bookings found in cache and
            // resends the remaining set to the server. The cached list itself is not changed here.
            // Returns false when there are no cached non-account bookings or the id is not among
            // them.
            List<string> nonAccountBasedBookingIds = await GetAllNonAccountBasedBookingIdsAsync();

            if (nonAccountBasedBookingIds != null && nonAccountBasedBookingIds.Count() > 0)
            {
                if (nonAccountBasedBookingIds.Contains(bookingId.ToString()))
                {
                    nonAccountBasedBookingIds.Remove(bookingId.ToString());

                    try
                    {
                        return await SyncBookingsAsync(nonAccountBasedBookingIds.ToArray());
                    }
                    catch (ServiceAuthenticationException)
                    {
                        if (await m_identityDataService.RefreshTokenAsync())
                        {
                            return await SyncBookingsAsync(nonAccountBasedBookingIds.ToArray());
                        }
                    }
                }
            }

            return false;
        }

        /**
         * Sync All Bookings:
         * Sends the ids of all bookings that are not account based to the WebService.
         **/
        public async Task<bool> SyncAllBookingsAsync()
        {
            // Sends all cached bookings that are neither account nor linkee bookings, so the
            // server learns which manually added bookings this device holds.
            List<string> nonAccountBasedBookingIds = await GetAllNonAccountBasedBookingIdsAsync();

            if (nonAccountBasedBookingIds != null && nonAccountBasedBookingIds.Count() > 0)
            {
                try
                {
                    return await SyncBookingsAsync(nonAccountBasedBookingIds.ToArray());
                }
                catch (ServiceAuthenticationException)
                {
                    if (await m_identityDataService.RefreshTokenAsync())
                    {
                        return await SyncBookingsAsync(nonAccountBasedBookingIds.ToArray());
                    }
                }

                return false;
            }

            // Nothing to sync counts as success. Only a failed sync, or a failed token refresh,
            // yields false.
            return true;
        }

        /**
         * Find Booking in List:
         * Find a booking in a List.
         **/
        public async Task<Booking> FindBookingInListAsync(IList<Booking> bookingList, Booking booking)
        {
            // Matches by Id only, never by reference equality. The LINQ query runs on a
            // thread-pool thread and the result is captured in match.
            Booking match = null;

            await Task.Run(() => {
                var query = from b in bookingList
                            where b.Id == booking.Id
                            select b;

                //Sanity check - if 0 or more than 1 match, then move on
                if (query != null && query.Count() == 1)
                {
                    match = query.First();
                }
            });

            return match;
        }

        /**
         * GetFlightStatusAsync
         **/
        public async Task<FlightStatus> GetFlightStatusAsync(string airlineCode, string flightNumber, DateTime depatureDate)
        {
            HttpResponseMessage response;
            // Year, month and day are written without zero padding; month 7 becomes "7", not "07".
            // No access token is passed for this lookup.
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, m_mobileApiBookingUrl + $"flightstatus/{airlineCode}/{flightNumber}/{depatureDate.Year.ToString()}/{depatureDate.Month.ToString()}/{depatureDate.Day.ToString()}");

            try
            {
                HttpClient client = await GetHttpClientAsync("", false, "2.0");
                response = await client.SendAsync(request);

                string content;

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    content = await response.Content.ReadAsStringAsync();

                    return JsonConvert.DeserializeObject<FlightStatus>(content);
                }
                else if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert, AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);

                    return null;
                }

                content = await FormatServiceErrorMessageAsync(response);
                await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert, content, AppResources.CancelBtnAlert);

                return null;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                var properties = new Dictionary<string, string>
                {
                    {"BookingRef", Settings.CurrentContactShortBookingRef}
                };

                Crashes.TrackError(ex, properties);

                return null;
            }
        }

        /**
         * Update Flight status async:
         **/
        public async Task UpdateFlightStatusAsync(Booking booking)
        {
            // Walks the itinerary down to its ItineraryDay union. A missing link anywhere in the
            // chain ends the method without work.
            var itineraryDay = booking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay;
            if (itineraryDay != null)
            {
                // ItineraryDay holds either one day or an array of days; the flights of each day
                // are handled by ExtractFlightStatusAsync.
                if (itineraryDay?.ItineraryDayClass != null)
                {
                    TypeUnion<FlightInfo>? flightInfo = itineraryDay?.ItineraryDayClass.Flight;
                    await ExtractFlightStatusAsync(flightInfo);
                }
                else if (itineraryDay?.ItineraryDayArray != null)
                {
                    foreach (var day in itineraryDay?.ItineraryDayArray)
                    {
                        await ExtractFlightStatusAsync(day.Flight);
                    }
                }
            }
        }
        #endregion

        #region Private Methods
        /**
         * Event that is triggered when someone toggles the Use Dev Environment setting
         **/
        void OnUserToggledUseDevEnvironmentSettingEvent()
        {
            // Reapplies the constructor's rule whenever the setting changes. Switching the
            // alternate server on forces the production prefix even while dev mode is on.
            if (Settings.UseDevEnvironment && !Settings.UseAltServer)
            {
                m_mobileApiBookingUrl = DevMobileApiBookingUrl;
            }
            else
            {
                m_mobileApiBookingUrl = ProdMobileApiBookingUrl;
            }
        }

        /**
         * CheckForNonAccountBasedBookings:
         **/
        void CheckForNonAccountBasedBookings(IList<Booking> bookings)
        {
            // A booking counts as manually added when it is neither an account nor a linkee
            // booking. The setting is written and the event published only when the value actually
            // flips. A list of zero bookings, or null, takes the else branch and clears the flag.
            if (bookings?.Where(b=> !b.IsAccountBooking && !b.IsLinkeeBooking)?.Count() > 0)
            {
                if (!Settings.HasManuallyAddedBookings)
                {
                    Settings.HasManuallyAddedBookings = true;
                    m_eventAggregator.GetEvent<HasManuallyAddedBookingsEvent>().Publish(true);
                }
            }
            else
            {
                if (Settings.HasManuallyAddedBookings)
                {
                    Settings.HasManuallyAddedBookings = false;
                    m_eventAggregator.GetEvent<HasManuallyAddedBookingsEvent>().Publish(false);
                }
            }
        }

        /**
         * CheckForAccountBasedBookings:
         **/
        void CheckForAccountBasedBookings(IList<Booking> bookings)
        {
            // Mirror of the check above for account or linkee bookings. It updates the setting
            // only on change and publishes no event.
            if (bookings?.Where(b => b.IsAccountBooking || b.IsLinkeeBooking)?.Count() > 0)
            {
                if (!Settings.HasAccountBookings)
                {
                    Settings.HasAccountBookings = true;
                }
            }
            else
            {
                if (Settings.HasAccountBookings)
                {
                    Settings.HasAccountBookings = false;
                }
            }
        }

        /**
         * Check for booking details in the cache and update cache if stale
         **/
        async Task CheckForBookingDetailsAsync(IList<Booking> bookings)
        {
            try
            {
                // Reads the whole cached list once, then decides per incoming booking whether
                // details must come from the network or can be reused.
                var cacheBookings = await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings");

                if (cacheBookings != null)
                {
                    foreach (var booking in bookings)
                    {
                        Booking cacheBooking = await FindBookingInListAsync(cacheBookings, booking);

                        if (cacheBooking != null)
                        {
                            // Cached but never given details: fetch them. A failed fetch alerts
                            // the user and the booking continues without details.
                            if (cacheBooking.BookingDetails == null)
                            {
                                if (! await UpdateBookingWithDetails(booking))
                                {
                                    await DisplayUpdateBookingWithDetailsError(booking);
                                }
                            }
                            else if (cacheBooking.LastSavedChangedDateObj < booking.LastSavedChangedDateObj)
                            {
                                //Call up the details and update the cache item
                                if (!await UpdateBookingWithDetails(booking))
                                {
                                    await DisplayUpdateBookingWithDetailsError(booking);
                                }
                            }
                            else
                            {
                                // Cache is current, meaning its LastSavedChangedDateObj is not
                                // older. Details and both flags are copied, so the UI does not
                                // lose suspended or out-of-sync state the server list does not
                                // carry.
                                booking.IsBookingSuspended = cacheBooking.IsBookingSuspended;
                                booking.IsOutOfSync = cacheBooking.IsOutOfSync;
                                booking.BookingDetails = cacheBooking.BookingDetails;
                            }
                            // Private notes are merged for each cached booking, whichever branch
                            // ran. The cached copy is passed so offline-only notes can be
                            // compared.
                            await CheckForPrivateNotes(cacheBooking, booking);
                        }
                        else
                        {
                            // Not in the cache, or its Id is duplicated there: always fetch
                            // details.
                            if (!await UpdateBookingWithDetails(booking))
                            {
                                await DisplayUpdateBookingWithDetailsError(booking);
                            }
                            await CheckForPrivateNotes(null, booking);
                        }
                    }
                }
                else
                {
                    // No cached list at all, and the KeyNotFoundException case below, fetch
                    // details for every booking. Any other exception ends the pass silently, so
                    // bookings after the failing one are left as they are.
                    await GetDetailsForAllBookings(bookings);
                }
            }
            catch (KeyNotFoundException) //Booking not in cache
            {
                await GetDetailsForAllBookings(bookings);
            }
            catch (Exception) { }
        }

        /**
         * Update all bookings with the details
         **/
        async Task GetDetailsForAllBookings(IList<Booking> bookings)
        {
            // Fetches details and private notes one booking at a time. Each failed fetch raises
            // its own alert, so N failures show N alerts in sequence.
            foreach (var booking in bookings)
            {
                if (!await UpdateBookingWithDetails(booking))
                {
                    await DisplayUpdateBookingWithDetailsError(booking);
                }
                await CheckForPrivateNotes(null, booking);
            }
        }

        /**
         * Check for booking details in the cache and update cache if stale
         **/
        async Task CheckForBookingDetailsAsync(Booking booking)
        {
            // Single-booking form of the list method above, with the same rules: fetch when
            // missing from cache, when cache lacks details or when cache is older; otherwise copy
            // from cache. In every branch private notes are checked afterwards.
            try
            {
                var cacheBookings = await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings");

                if (cacheBookings != null)
                {
                    Booking cacheBooking = await FindBookingInListAsync(cacheBookings, booking);

                    if (cacheBooking != null)
                    {
                        if (cacheBooking.BookingDetails == null)
                        {
                            if (!await UpdateBookingWithDetails(booking))
                            {
                                await DisplayUpdateBookingWithDetailsError(booking);
                            }
                        }
                        else if (cacheBooking.LastSavedChangedDateObj < booking.LastSavedChangedDateObj)
                        {
                            //Call up the details and update the cache item
                            if (!await UpdateBookingWithDetails(booking))
                            {
                                await DisplayUpdateBookingWithDetailsError(booking);
                            }
                        }
                        else
                        {
                            booking.IsBookingSuspended = cacheBooking.IsBookingSuspended;
                            booking.IsOutOfSync = cacheBooking.IsOutOfSync;
                            booking.BookingDetails = cacheBooking.BookingDetails;
                        }

                        await CheckForPrivateNotes(cacheBooking, booking);
                    }
                    else
                    {
                        if (!await UpdateBookingWithDetails(booking))
                        {
                            await DisplayUpdateBookingWithDetailsError(booking);
                        }

                        await CheckForPrivateNotes(null, booking);
                    }
                }
                else
                {
                    if (!await UpdateBookingWithDetails(booking))
                    {
                        await DisplayUpdateBookingWithDetailsError(booking);
                    }

                    await CheckForPrivateNotes(null, booking);
                }
            }
            catch (KeyNotFoundException) //Booking not in cache
            {
                if (!await UpdateBookingWithDetails(booking))
                {
                    await DisplayUpdateBookingWithDetailsError(booking);
                }

                await CheckForPrivateNotes(null, booking);
            }
            catch (Exception) { }
        }

        /**
         * GetBookingDetailsFromCacheAsync:
         **/
        async Task GetBookingDetailsFromCacheAsync(IList<Booking> bookings)
        {
            try
            {
                // Offline path: copies flags and, where present, details from cache onto the fresh
                // bookings without any network call. Bookings not found in cache are left
                // unchanged, and every error is swallowed.
                var cacheBookings = await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings");

                if (cacheBookings != null)
                {
                    foreach (var booking in bookings)
                    {
                        Booking cacheBooking = await FindBookingInListAsync(cacheBookings, booking);

                        if (cacheBooking != null)
                        {
                            booking.IsBookingSuspended = cacheBooking.IsBookingSuspended;
                            booking.IsOutOfSync = cacheBooking.IsOutOfSync;
                            if (cacheBooking?.BookingDetails != null)
                            {
                                booking.BookingDetails = cacheBooking.BookingDetails;
                            }
                        }
                    }
                }
            }
            catch (KeyNotFoundException) //Booking not in cache
            {

            }
            catch (Exception) { }
        }

        /**
         * GetBookingDetailsFromCacheAsync:
         **/
        async Task GetBookingDetailsFromCacheAsync(Booking booking)
        {
            try
            {
                // Unlike the list version, this copies only BookingDetails, not the suspended or
                // out-of-sync flags.
                var cacheBookings = await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings");

                if (cacheBookings != null)
                {
                    Booking cacheBooking = await FindBookingInListAsync(cacheBookings, booking);

                    if (cacheBooking?.BookingDetails != null)
                    {
                        booking.BookingDetails = cacheBooking.BookingDetails;
                    }
                }
            }
            catch (KeyNotFoundException) //Booking not in cache
            {

            }
            catch (Exception) { }
        }

        /**
         * Save bookings to cache
         **/
        async Task SaveBookingsToCacheAsync(IList<Booking> bookings)
        {
            try
            {
                // Merges the fresh list into the cached one and writes it back only if something
                // changed. Contains and Remove use Booking's Equals, while the lookup below
                // matches by Id.
                var cacheBookings = await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings");

                if (cacheBookings != null)
                {
                    bool hasChanges = false;

                    foreach (Booking booking in bookings)
                    {
                        // Normal bookings may replace their cached copy. Suspended or out-of-sync
                        // ones are only added when absent, so the last good cached details are
                        // kept instead of being overwritten.
                        if (!booking.IsBookingSuspended && !booking.IsOutOfSync)
                        {
                            if (!cacheBookings.Contains(booking))
                            {
                                cacheBookings.Add(booking);
                                hasChanges = true;
                            }
                            else
                            {
                                Booking cacheBooking = await FindBookingInListAsync(cacheBookings, booking);

                                // Replace when the cache lacks details the new copy has, or when
                                // the new copy's LastSavedChangedDateObj is later. Remove then Add
                                // moves the booking to the end of the list.
                                if ((cacheBooking?.BookingDetails == null && booking.BookingDetails != null) || (cacheBooking?.LastSavedChangedDateObj < booking.LastSavedChangedDateObj))
                                {
                                    cacheBookings.Remove(booking);
                                    cacheBookings.Add(booking);
                                    hasChanges = true;
                                }
                                else if ((cacheBooking?.PrivateNotes == null && booking.PrivateNotes != null)
                                        || (cacheBooking?.PrivateNotes?.LastSaved == null && booking.PrivateNotes?.LastSaved != null)
                                        || (cacheBooking?.PrivateNotes?.LastSaved < booking.PrivateNotes?.LastSaved)
                                        || (cacheBooking?.PrivateNotes?.LastSavedOffline < booking.PrivateNotes?.LastSaved))
                                {
                                    // Private notes changed. Either the cache had none or no
                                    // LastSaved, the server's LastSaved is later, or it is later
                                    // than the cache's LastSavedOffline. A comparison with a
                                    // missing side through ?. is false, so only a present, newer
                                    // value triggers the replacement.
                                    cacheBookings.Remove(booking);
                                    cacheBookings.Add(booking);
                                    hasChanges = true;
                                }
                                else if (booking.IsTravelled)
                                {
                                    // Travelled bookings are always rewritten, so the cache never
                                    // keeps a stale copy of them.
                                    cacheBookings.Remove(booking);
                                    cacheBookings.Add(booking);
                                    hasChanges = true;
                                }
                                else if (cacheBooking?.IsLinkeeBooking != booking.IsLinkeeBooking)
                                {
                                    // A change in linkee status also forces a rewrite; nothing
                                    // else in this chain compares that flag.
                                    cacheBookings.Remove(booking);
                                    cacheBookings.Add(booking);
                                    hasChanges = true;
                                }
                            }
                        }
                        else if (!cacheBookings.Contains(booking))
                        {
                            // Suspended or out-of-sync bookings not yet cached are added so they
                            // still appear offline.
                            cacheBookings.Add(booking);
                            hasChanges = true;
                        }
                    }

                    //Remove the bookings from cache that are not in the bookings passed in
                    foreach (Booking fBooking in cacheBookings.ToArray<Booking>())
                    {
                        // Iterates over a snapshot made by ToArray, because removing from
                        // cacheBookings while enumerating it directly would throw. A cached
                        // booking missing from the incoming list is dropped.
                        if (!bookings.Contains(fBooking))
                        {
                            cacheBookings.Remove(fBooking);
                            hasChanges = true;
                        }
                    }

                    // Skipping the write when nothing changed avoids rewriting the blob on every
                    // list refresh.
                    if (hasChanges)
                    {
                        await BlobCache.UserAccount.InsertObject<IList<Booking>>("bookings", cacheBookings);
                    }
                }
                else
                {
                    await AddBookingsToCacheAsync(bookings);
                }
            }
            catch (KeyNotFoundException) //Booking not in cache
            {
                await AddBookingsToCacheAsync(bookings);
            }
            catch (Exception)
            {
                // Any failure, including a missing key, replaces the cached list with exactly the
                // incoming bookings. Any cached booking not in this list is lost, together with
                // cached details not already copied onto the incoming ones.
                await AddBookingsToCacheAsync(bookings);
            }
        }

        /**
         * Add Bookings to cache (don't worry if it exists, just replace or add to list
         **/
        async Task AddBookingsToCacheAsync(IList<Booking> bookings)
        {
            // Overwrites the "bookings" key with a copy of the given list; whatever was cached
            // before is discarded.
            var cacheBookings = new List<Booking>();
            cacheBookings.AddRange(bookings);
            await BlobCache.UserAccount.InsertObject<List<Booking>>("bookings", cacheBookings);
        }

        /**
         * Save booking to cache (don't worry if it exists, just replace or add to list
         **/
        async Task SaveBookingToCacheAsync(Booking booking)
        {
            try
            {
                var cacheBookings = await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings");

                if (cacheBookings != null)
                {
                    // Starts true, so every branch except the two "no change" ones below leads to
                    // a write.
                    var hasChanges = true;

                    // Same protection as in SaveBookingsToCacheAsync: a suspended or out-of-sync
                    // booking is added only if absent and never replaces a cached copy.
                    if (booking.IsBookingSuspended || booking.IsOutOfSync)
                    {
                        if (!cacheBookings.Contains(booking))
                        {
                            cacheBookings.Add(booking);
                        }
                        else
                        {
                            hasChanges = false;
                        }
                    }
                    else if (cacheBookings.Contains(booking))
                    {
                        Booking cacheBooking = await FindBookingInListAsync(cacheBookings, booking);

                        // Same replacement rules as the list version except the linkee check. With
                        // no cached details the newer copy wins, and newer notes or a travelled
                        // booking also win.
                        if ((cacheBooking?.BookingDetails == null && booking.BookingDetails != null) || (cacheBooking?.LastSavedChangedDateObj < booking.LastSavedChangedDateObj))
                        {
                            cacheBookings.Remove(booking);
                            cacheBookings.Add(booking);
                        }
                        else if ((cacheBooking?.PrivateNotes == null && booking.PrivateNotes != null)
                                || (cacheBooking?.PrivateNotes?.LastSaved == null && booking.PrivateNotes?.LastSaved != null)
                                || (cacheBooking?.PrivateNotes?.LastSaved < booking.PrivateNotes?.LastSaved)
                                || (cacheBooking?.PrivateNotes?.LastSavedOffline < booking.PrivateNotes?.LastSaved))
                        {
                            cacheBookings.Remove(booking);
                            cacheBookings.Add(booking);
                        }
                        else if (booking.IsTravelled)
                        {
                            cacheBookings.Remove(booking);
                            cacheBookings.Add(booking);
                        }
                        else
                        {
                            hasChanges = false;
                        }
                    }
                    else
                    {
                        // A booking absent from the cache is appended; unlike the list save,
                        // nothing is pruned.
                        cacheBookings.Add(booking);
                    }

                    if (hasChanges)
                    {
                        await BlobCache.UserAccount.InsertObject<IList<Booking>>("bookings", cacheBookings);
                    }
                }
                else
                {
                    // With no cached list, or after any error, the cache is rewritten to hold only
                    // this booking, discarding any other cached bookings.
                    await AddBookingToCacheAsync(booking);
                }
            }
            catch (KeyNotFoundException) //Booking not in cache
            {
                await AddBookingToCacheAsync(booking);
            }
            catch (Exception)
            {
                await AddBookingToCacheAsync(booking);
            }
        }

        /**
         * Save the booking to cache
         **/
        async Task AddBookingToCacheAsync(Booking booking)
        {
            // Writes a one-item list under "bookings", replacing the whole cached list.
            var cacheBookings = new List<Booking>();
            cacheBookings.Add(booking);
            await BlobCache.UserAccount.InsertObject<List<Booking>>("bookings", cacheBookings);
        }

        /**
         * Initiate booking update in Cache Async
         **/
        async Task InitiateBookingUpdateInCacheAsync(Booking booking)
        {
            try
            {
                // Only updates an existing cached entry. If the list is missing, or does not
                // contain the booking, nothing is written and the fetched details stay in memory
                // only.
                var cacheBookings = await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings");

                if (cacheBookings != null)
                {
                    Booking cacheBooking = await FindBookingInListAsync(cacheBookings, booking);

                    if (cacheBooking != null)
                    {
                        await CheckForPrivateNotes(cacheBooking, booking);
                    }

                    // Notes are merged first, so the booking written back already carries any
                    // newer server notes.
                    await UpdateBookingInCacheAsync(cacheBookings, booking);
                }
            }
            catch (KeyNotFoundException) //Booking not in cache
            {

            }
            catch (Exception) { }
        }
        
        /**
         * Update booking in the cache
         **/
        async Task UpdateBookingInCacheAsync(IList<Booking> cacheBookings, Booking booking)
        {
            // Remove then Add replaces the equal entry with the new object and moves it to the end
            // of the list.
            if (cacheBookings != null && cacheBookings.Contains(booking))
            {
                cacheBookings.Remove(booking);
                cacheBookings.Add(booking);
                await BlobCache.UserAccount.InsertObject<IList<Booking>>("bookings", cacheBookings);
            }            
        }

        /**
         * Remove booking from the cache
         **/
        async Task RemoveBookingFromCacheAsync(string bookingId)
        {
            try
            {
                var cacheBookings = await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings");

                if (cacheBookings != null)
                {
                    // The id is parsed inside the lambda, so parsing happens while Count
                    // enumerates. A non-numeric id throws there and is swallowed by the general
                    // catch, leaving the cache untouched.
                    var query = cacheBookings.Where(b => b.Id == long.Parse(bookingId));

                    //Sanity check - if 0 or more than 1 match, then move on
                    if (query != null && query.Count() == 1)
                    {
                        Booking match = query.First();

                        if (cacheBookings.Contains(match))
                        {
                            cacheBookings.Remove(match);

                            // Removing the last cached booking also clears
                            // HasManuallyAddedBookings, so the setting does not claim bookings
                            // that no longer exist.
                            if (cacheBookings.Count == 0 && Settings.HasManuallyAddedBookings)
                            {
                                Settings.HasManuallyAddedBookings = false;
                            }

                            await BlobCache.UserAccount.InsertObject<IList<Booking>>("bookings", cacheBookings);
                        }
                    }
                }
            }
            catch (KeyNotFoundException) //Booking not in cache
            {

            }
            catch (Exception) { }
        }
        
        /**
         * Display Update Booking With Details Error
         **/
        async Task DisplayUpdateBookingWithDetailsError(Booking booking)
        {
            // The alert names the booking's Destination through the format string, so the user
            // knows which booking failed.
            var message = string.Format(AppResources.BookingDetailsUpdateErrorMessageAlert, booking.Destination);
            await m_dialogService.DisplayAlertAsync(AppResources.BookingDetailsUpdateErrorTitleAlert, message, AppResources.CancelBtnAlert);
        }
        
        /**
         * Update Booking With Details:
         **/
        async Task<bool> UpdateBookingWithDetails(Booking booking)
        {
            BookingDetails bookingDetails = null;

            try
            {
                // Full, unconditional fetch. A 401 throws; after a successful token refresh it is
                // retried once. If the refresh fails, bookingDetails stays null and the result is
                // false.
                bookingDetails = await GetBookingDetailsAsync(booking.Id.ToString());
            }
            catch (ServiceAuthenticationException)
            {
                if (await m_identityDataService.RefreshTokenAsync())
                {
                    bookingDetails = await GetBookingDetailsAsync(booking.Id.ToString());
                }
            }
            
            // The result is false only when no details came back; any non-null details return
            // true.
            return await CheckDetailsToUpdateAsync(booking, bookingDetails);
        }

        /**
         * CheckDetailsToUpdate:
         **/
        async Task<bool> CheckDetailsToUpdateAsync(Booking booking, BookingDetails bookingDetails)
        {
            // Decides how fetched details are merged. A booking without details adopts them
            // whatever their state. A booking that already has details only takes them when the
            // summary exists, is not suspended and the status is not OutOfSync. In the other cases
            // the old details are kept and only the flags change.
            if (bookingDetails != null)
            {
                bookingDetails.CurrentAppVersion = m_currentAppVersion;

                // First load: the details are stored even when suspended or out of sync, since
                // there is nothing better to show. Both flags are then set from them; a missing
                // Summary counts as not suspended.
                if (booking.BookingDetails == null)
                {
                    booking.BookingDetails = bookingDetails;

                    if (bookingDetails.ItineraryJson?.ItineraryDocument?.Status == OutOfSyncStatus)
                    {
                        booking.IsOutOfSync = true;
                    }
                    else
                    {
                        booking.IsOutOfSync = false;
                    }

                    if (bookingDetails.Summary != null && bookingDetails.Summary.IsSuspended)
                    {
                        booking.BookingDetails.AreNewDetailsSuspended = true;
                        booking.IsBookingSuspended = true;
                    }
                    else
                    {
                        booking.BookingDetails.AreNewDetailsSuspended = false;
                        booking.IsBookingSuspended = false;
                    }

                    return true;
                }

                //Check the suspended flag first
                if (bookingDetails.Summary != null && !bookingDetails.Summary.IsSuspended)
                {
                    // Normal case: replace the details and clear both flags. Example:
                    // Summary.IsSuspended false and Status other than OutOfSync takes this path
                    // and returns true.
                    if (bookingDetails.ItineraryJson?.ItineraryDocument?.Status != OutOfSyncStatus)
                    {
                        booking.BookingDetails = bookingDetails;
                        booking.IsOutOfSync = false;
                        booking.IsBookingSuspended = false;
                        return true;
                    }
                }
                // From here on the new details are not stored. Out of sync, or suspended, keeps
                // the previous itinerary and refreshes flight status on it. With a null Summary
                // both flags stay unchanged and the method still returns true.
                if (bookingDetails.Summary != null)
                {
                    if (bookingDetails.ItineraryJson?.ItineraryDocument?.Status == OutOfSyncStatus)
                    {
                        await UpdateFlightStatusAsync(booking);
                        booking.IsOutOfSync = true;
                    }
                    else if(bookingDetails.ItineraryJson?.ItineraryDocument?.Status != OutOfSyncStatus)
                    {
                        booking.IsOutOfSync = false;
                    }
                }

                // Example: the summary is suspended and the status is normal. The check above
                // clears IsOutOfSync, this one refreshes flight status on the old details and sets
                // IsBookingSuspended, and the method returns true with the previous details
                // intact.
                if (bookingDetails.Summary != null && bookingDetails.Summary.IsSuspended)
                {
                    await UpdateFlightStatusAsync(booking);
                    booking.IsBookingSuspended = true;
                }
                else if (bookingDetails.Summary != null && !bookingDetails.Summary.IsSuspended)
                {
                    booking.IsBookingSuspended = false;
                }

                return true;
            }

            return false;
        }

        /**
         * Update Booking With Details:
         **/
        async Task<bool> UpdateBookingWithDetails(Booking booking, System.Threading.CancellationTokenSource cts)
        {
            BookingDetails bookingDetails = null;

            try
            {
                // For flights about to depart, the conditional header carries DateTime.MinValue in
                // RFC 1123 form, so it is not limited by the cached generated date. Otherwise the
                // cached GeneratedDate is sent, and the server may answer 304.
                if (m_itineraryProductsExtractorService.IsAnyFlightProductsAboutToDepart(booking))
                {
                    DateTime utcDate = DateTime.MinValue;
                    bookingDetails = await GetBookingDetailsAsync(booking.Id.ToString(), utcDate.ToString("r", System.Globalization.CultureInfo.InvariantCulture), true, cts);
                }
                else
                {
                    // When the booking has no cached details, generatedDate is null. Parsing it
                    // inside GetBookingDetailsAsync fails, the failure is swallowed because errors
                    // are masked, and null is returned.
                    var generatedDate = booking.BookingDetails?.ItineraryJson?.ItineraryDocument?.GeneratedDate;
                    bookingDetails = await GetBookingDetailsAsync(booking.Id.ToString(), generatedDate, true, cts);
                }
            }
            catch (ServiceAuthenticationException)
            {
                // The same branch is repeated after a successful token refresh, keeping the
                // single-retry pattern; cancellation and masking still apply.
                if(await m_identityDataService.RefreshTokenAsync())
                {
                    if (m_itineraryProductsExtractorService.IsAnyFlightProductsAboutToDepart(booking))
                    {
                        DateTime utcDate = DateTime.MinValue;
                        bookingDetails = await GetBookingDetailsAsync(booking.Id.ToString(), utcDate.ToString("r", System.Globalization.CultureInfo.InvariantCulture), true, cts);
                    }
                    else
                    {
                        var generatedDate = booking.BookingDetails?.ItineraryJson?.ItineraryDocument?.GeneratedDate;
                        bookingDetails = await GetBookingDetailsAsync(booking.Id.ToString(), generatedDate, true, cts);
                    }
                }
            }

            return await CheckDetailsToUpdateAsync(booking, bookingDetails);
        }

        /**
         * CheckPrivateNotes
         **/
        async Task CheckForPrivateNotes(Booking cacheBooking, Booking booking)
        {
            // Only for account bookings while the user is logged in; other bookings keep whatever
            // PrivateNotes they already carry.
            if(Settings.IsLoggedIn && booking.IsAccountBooking)
            {
                PrivateNotes notes = null;

                try
                {
                    // A 401 is retried once after a token refresh. If the refresh fails, notes
                    // stays null and the booking's notes are left untouched.
                    notes = await m_notesAndRemindersDataService.GetNotes(booking.Id.ToString());
                }
                catch (ServiceAuthenticationException)
                {
                    if (await m_identityDataService.RefreshTokenAsync())
                    {
                        notes = await m_notesAndRemindersDataService.GetNotes(booking.Id.ToString());
                    }
                }

                if(notes != null)
                {
                    // Notes saved only offline are compared with the server copy before either one
                    // wins.
                    if(cacheBooking?.PrivateNotes != null && cacheBooking.PrivateNotes.IsSavedOfflineOnly)
                    {
                        // Example: offline save at 09:00 and server LastSaved at 10:00 means the
                        // server copy is newer and replaces the booking's notes. If the server
                        // copy were older, the offline content is pushed to the server instead,
                        // and booking.PrivateNotes is not set in that branch.
                        if(cacheBooking.PrivateNotes.LastSavedOffline < notes.LastSaved)
                        {
                            booking.PrivateNotes = notes;
                        }
                        else
                        {
                            await SavePrivateNotesAsync(booking, cacheBooking.PrivateNotes.Content);
                        }
                    }
                    else
                    {
                        booking.PrivateNotes = notes;
                    }
                }
            }
        }

        /**
         * SavePrivateNotesAsync
         **/
        async Task SavePrivateNotesAsync(Booking booking, string notes)
        {
            bool status = false;

            try
            {
                // The false argument is passed as given to SaveNotes. On a 401 the save is retried
                // once after a token refresh; the result is not used by callers.
                status = await m_notesAndRemindersDataService.SaveNotes(booking, notes, false);
            }
            catch (ServiceAuthenticationException)
            {
                if (await m_identityDataService.RefreshTokenAsync())
                {
                    status = await m_notesAndRemindersDataService.SaveNotes(booking, notes, false);
                }
            }
        }

        /**
         * ExtractFlightStatusAsync:
         **/
        async Task ExtractFlightStatusAsync(TypeUnion<FlightInfo>? flightInfo)
        {
            // FlightInfo and Segment are each either a single value or an array, so four nested
            // branches apply the same departure test to every segment.
            if(flightInfo != null)
            {
                if (flightInfo?.Type != null)
                {
                    var flightValue = flightInfo?.Type;

                    if (flightValue.Segment.Type != null)
                    {
                        var segmentValue = flightValue.Segment.Type;
                        var departureDate = segmentValue.DepartureDateObj;
                        var today = DateTime.Now;

                        // A segment qualifies when its departure day-of-year equals today's and
                        // departure minus now is at most five hours. Example: departure at 14:00
                        // checked at 10:30 gives 3.5 hours, so status is fetched. An
                        // already-departed segment gives a negative span and also qualifies.
                        if (departureDate.DayOfYear == today.DayOfYear)
                        {
                            //In 5 hours
                            if (segmentValue.DepartureDateObj - DateTime.Now <= TimeSpan.FromHours(5))
                            {
                                await GetFlightStatusAsync(segmentValue);
                            }
                        }
                    }
                    else if (flightValue.Segment.TypeArray != null)
                    {
                        foreach (Segment segmentValue in flightValue.Segment.TypeArray)
                        {
                            var departureDate = segmentValue.DepartureDateObj;
                            var today = DateTime.Now;

                            if (departureDate.DayOfYear == today.DayOfYear)
                            {
                                //In 5 hours
                                if (segmentValue.DepartureDateObj - DateTime.Now <= TimeSpan.FromHours(5))
                                {
                                    await GetFlightStatusAsync(segmentValue);
                                }
                            }
                        }
                    }
                }
                else if (flightInfo?.TypeArray != null)
                {
                    // Array form of FlightInfo: each flight's single segment or segment array gets
                    // the same day and five-hour test.
                    foreach (FlightInfo flight in flightInfo?.TypeArray)
                    {
                        if (flight.Segment.Type != null)
                        {
                            var segmentValue = flight.Segment.Type;
                            var departureDate = segmentValue.DepartureDateObj;
                            var today = DateTime.Now;

                            if (departureDate.DayOfYear == today.DayOfYear)
                            {
                                //In 5 hours
                                if (segmentValue.DepartureDateObj - DateTime.Now <= TimeSpan.FromHours(5))
                                {
                                    await GetFlightStatusAsync(segmentValue);
                                }
                            }
                        }
                        else if (flight.Segment.TypeArray != null)
                        {
                            foreach (Segment segmentValue in flight.Segment.TypeArray)
                            {
                                var departureDate = segmentValue.DepartureDateObj;
                                var today = DateTime.Now;

                                if (departureDate.DayOfYear == today.DayOfYear)
                                {
                                    //In 5 hours
                                    if (segmentValue.DepartureDateObj - DateTime.Now <= TimeSpan.FromHours(5))
                                    {
                                        await GetFlightStatusAsync(segmentValue);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /**
         * GetFlightStatusAsync:
         **/
        async Task GetFlightStatusAsync(Segment segmentValue)
        {
            // Calls the public overload, which alerts on failures and returns null. A null result
            // leaves the segment unchanged.
            FlightStatus flightStatus = await GetFlightStatusAsync(segmentValue.AirlineCode, segmentValue.FlightNumber, segmentValue.DepartureDateObj);

            if (flightStatus != null)
            {
                try
                {
                    // Replaces the segment's Statistics with one carrying the gate departure delay
                    // in minutes, cast to int. If building it throws, the old Statistics stay.
                    segmentValue.Statistics = new Statistics
                    {
                        DepartureDelay = (int)flightStatus.DepartureGateDelayMinutes
                    };
                }
                catch (Exception) { }
            }
        }

        /**
         * Get all non account based booking Ids
         **/
        async Task<List<string>> GetAllNonAccountBasedBookingIdsAsync()
        {
            // Never returns null: a missing cache key, an empty cache or any error yields an empty
            // list, which callers treat as nothing to sync.
            var nonAccountBasedBookingIds = new List<string>();

            try
            {
                var cacheBookings = await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings");

                if (cacheBookings != null && cacheBookings.Count() > 0)
                {
                    foreach (var booking in cacheBookings)
                    {
                        // Same test as CheckForNonAccountBasedBookings: neither account nor
                        // linkee. Ids are returned as strings in cache order.
                        if (!booking.IsAccountBooking && !booking.IsLinkeeBooking)
                        {
                            nonAccountBasedBookingIds.Add(booking.Id.ToString());
                        }
                    }

                    return nonAccountBasedBookingIds;
                }
            }
            catch (KeyNotFoundException) //Booking not in cache
            {
                //Do nothing
            }
            catch (Exception) { }

            return nonAccountBasedBookingIds;
        }
        #endregion
    }
}
