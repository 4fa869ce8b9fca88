using System.Collections.Generic;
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
using MelvaDex.VelvaRex.Services;
using MelvaDex.VelvaRex.Resources;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Services;

namespace MelvaDex.VelvaRex.DataServices
{
    /// <summary>
    /// Reads and saves the signed-in user's private notes for a booking through the notes
    /// endpoints, with the relative path chosen by the dev and alt server settings.
    /// </summary>
    public class NotesAndRemindersDataService : DataServiceBase, INotesAndRemindersDataService
    {
        private const string Tag = nameof(NotesAndRemindersDataService) + " - ";

        private const string ProdMobileApiNotesUrl = "/app/notes/";

        /// <summary>
        /// The dev server takes the path without the "/app" prefix.
        /// </summary>
        private const string DevMobileApiNotesUrl = "/notes/";

        private readonly IEventAggregator m_eventAggregator;
        private readonly IPageDialogService m_dialogService;

        /// <summary>
        /// Shared by both methods. It is set when a 401 first raises ServiceAuthenticationException,
        /// so the next 401 shows an alert instead of throwing again.
        /// </summary>
        private bool m_isRetryRequest;

        private string m_mobileApiNotesUrl = ProdMobileApiNotesUrl;

        public NotesAndRemindersDataService(IEventAggregator eventAggregator,
                                            IPageDialogService dialogService,
                                            IAppDataHelper appDataHelper)
            : base(dialogService, appDataHelper)
        {
            m_eventAggregator = eventAggregator;
            m_dialogService = dialogService;

            m_eventAggregator.GetEvent<UserToggledUseDevEnvironmentSettingEvent>().Subscribe(OnUserToggledUseDevEnvironmentSettingEvent);

            // The alt server takes the production path even in the dev environment.
            if (Settings.UseDevEnvironment && !Settings.UseAltServer)
            {
                this.m_mobileApiNotesUrl = DevMobileApiNotesUrl;
            }
        }

        #region API Methods

        /// <summary>
        /// GET /app/notes/{bookingNodeId}. The reply holds "content" and, once saved, "lastSaved".
        /// Null means the request failed and the reason was shown.
        /// </summary>
        public async Task<PrivateNotes> GetNotes(string bookingNodeId)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, this.m_mobileApiNotesUrl + bookingNodeId);

            try
            {
                var client = await GetHttpClientAsync(Settings.AccessToken, false, "2.0");
                var response = await client.SendAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    this.m_isRetryRequest = false;

                    return JsonConvert.DeserializeObject<PrivateNotes>(await response.Content.ReadAsStringAsync());
                }

                if (!await this.HandleErrorResponseAsync(response))
                {
                    return null;
                }

                var displayMessage = await FormatServiceErrorMessageAsync(response);

                await this.m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert, displayMessage,
                                                             AppResources.CancelBtnAlert);

                return null;
            }
            catch (ServiceAuthenticationException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                await this.HandleHttpRequestExceptionAsync(ex);

                var properties = new Dictionary<string, string> { { "BookingId", bookingNodeId }, { "LoginId", Settings.LoginId.ToString() } };
                Crashes.TrackError(ex, properties);

                return null;
            }
        }

        /// <summary>
        /// POST /app/notes/{booking.Id} with the form field "notes". On success the saved notes,
        /// with the server's lastSaved, are set on the booking, which is also written to the cache
        /// when saveBookingToCache is set.
        /// </summary>
        public async Task<bool> SaveNotes(Booking booking,
                                          string notes,
                                          bool saveBookingToCache = true)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, this.m_mobileApiNotesUrl + booking.Id.ToString());

            var requestContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>() {
                new KeyValuePair<string, string>("notes", notes)
            });
            requestContent.Headers.ContentType = new MediaTypeHeaderValue(@"application/x-www-form-urlencoded");
            request.Content = requestContent;

            try
            {
                var client = await GetHttpClientAsync(Settings.AccessToken, false, "2.0");
                var response = await client.SendAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    this.m_isRetryRequest = false;

                    booking.PrivateNotes = JsonConvert.DeserializeObject<PrivateNotes>(await response.Content.ReadAsStringAsync());

                    if (saveBookingToCache)
                    {
                        await this.SaveUpdatedBookingToCacheAsync(booking);
                    }

                    return true;
                }

                if (!await this.HandleErrorResponseAsync(response))
                {
                    return false;
                }

                var displayMessage = await FormatServiceErrorMessageAsync(response);

                await this.m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert, displayMessage,
                                                             AppResources.CancelBtnAlert);

                return false;
            }
            catch (ServiceAuthenticationException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                await this.HandleHttpRequestExceptionAsync(ex);

                var properties = new Dictionary<string, string> { { "BookingId", booking.Id.ToString() }, { "LoginId", Settings.LoginId.ToString() } };
                Crashes.TrackError(ex, properties);

                return false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Handles a response other than 200: a 503 shows its fixed alert, and the first 401 in a
        /// row throws ServiceAuthenticationException. Returns true when the caller should go on to
        /// show the server's error message.
        /// </summary>
        private async Task<bool> HandleErrorResponseAsync(HttpResponseMessage response)
        {
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                this.m_isRetryRequest = false;

                await this.m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert, AppResources.ServiceUnavailableMessageAlert,
                                                             AppResources.CancelBtnAlert);

                return false;
            }

            if (response.StatusCode == HttpStatusCode.Unauthorized && !this.m_isRetryRequest)
            {
                this.m_isRetryRequest = true;
                throw new ServiceAuthenticationException();
            }

            this.m_isRetryRequest = false;

            return true;
        }

        /// <summary>
        /// Replaces the cached copy of the booking, if it is cached, with the one carrying the new
        /// notes.
        /// </summary>
        private async Task SaveUpdatedBookingToCacheAsync(Booking booking)
        {
            try
            {
                var cachedBookings = await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings");

                if (cachedBookings != null && cachedBookings.Contains(booking))
                {
                    cachedBookings[cachedBookings.IndexOf(booking)] = booking;

                    await BlobCache.UserAccount.InsertObject("bookings", cachedBookings);
                }
            }
            catch (KeyNotFoundException)
            {
                //Do nothing since no bookings were cached
            }
            catch (System.Exception)
            {
            }
        }

        private void OnUserToggledUseDevEnvironmentSettingEvent()
        {
            if (Settings.UseDevEnvironment && !Settings.UseAltServer)
            {
                this.m_mobileApiNotesUrl = DevMobileApiNotesUrl;
            }
            else
            {
                this.m_mobileApiNotesUrl = ProdMobileApiNotesUrl;
            }
        }

        #endregion
    }
}
