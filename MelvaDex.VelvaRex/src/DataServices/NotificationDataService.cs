/*
 * Registers an install id for notifications and unregisters it again, posting form-encoded fields
 * and turning each HTTP outcome into a bool, an alert or an exception. The relative path is set in
 * the constructor and again whenever UserToggledUseDevEnvironmentSettingEvent fires, and each
 * request reads it at call time. RegisterDevice sends the stored access token and uses
 * m_isRetryRequest to throw ServiceAuthenticationException on the first 401 in a row.
 * UnregisterDevice sends no token and treats a 401 like any other error. Other exceptions are
 * passed to HandleHttpRequestExceptionAsync, reported to App Center Crashes, and give false.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using MelvaDex.CommonCode.Events;
using MelvaDex.CommonCode.Exceptions;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.VelvaRex.Services;
using MelvaDex.VelvaRex.Resources;
using Microsoft.AppCenter.Crashes;
using Prism.Events;
using Prism.Services;

namespace MelvaDex.VelvaRex.DataServices
{
    /// <summary>
    /// Registers this install for booking notifications and removes it again, through the
    /// notification endpoints, with the relative path chosen by the dev and alt server settings.
    /// </summary>
    public class NotificationDataService : DataServiceBase, INotificationDataService
    {
        private const string Tag = nameof(NotificationDataService) + " - ";

        private const string ProdMobileApiNotificationUrl = "/app/notification/";

        /// <summary>
        /// The dev server takes the path without the "/app" prefix.
        /// </summary>
        private const string DevMobileApiNotificationUrl = "/notification/";

        private readonly IEventAggregator m_eventAggregator;
        private readonly IPageDialogService m_dialogService;

        /// <summary>
        /// Set when a 401 first raises ServiceAuthenticationException, so the next 401 shows an
        /// alert instead of throwing again.
        /// </summary>
        private bool m_isRetryRequest;

        /// <summary>
        /// Starts at the prod path. Because requests read this field when they are built, a toggle
        /// changes the very next request.
        /// </summary>
        private string m_mobileApiNotificationUrl = ProdMobileApiNotificationUrl;

        public NotificationDataService(IEventAggregator eventAggregator,
                                       IPageDialogService dialogService,
                                       IAppDataHelper appDataHelper)
            : base(dialogService, appDataHelper)
        {
            m_eventAggregator = eventAggregator;
            m_dialogService = dialogService;

            // The constructor's check below runs only once, so this handler recomputes the path on
            // every later toggle.
            m_eventAggregator.GetEvent<UserToggledUseDevEnvironmentSettingEvent>().Subscribe(OnUserToggledUseDevEnvironmentSettingEvent);

            // Only dev without the alt server takes the shorter path. Dev with the alt server, and
            // prod, keep the /app path.
            if (Settings.UseDevEnvironment && !Settings.UseAltServer)
            {
                this.m_mobileApiNotificationUrl = DevMobileApiNotificationUrl;
            }
        }

        #region API Methods

        /// <summary>
        /// POST /app/notification/register with the stored access token. The first 401 throws
        /// ServiceAuthenticationException so the caller can refresh the token and call again.
        /// </summary>
        public async Task<bool> RegisterDevice(string installId,
                                               string os,
                                               string appVersion,
                                               string deviceType)
        {
            // The URI is relative, so the client from GetHttpClientAsync must supply the base
            // address. With the prod setting the path is /app/notification/register.
            var request = new HttpRequestMessage(HttpMethod.Post, this.m_mobileApiNotificationUrl + "register");

            var requestContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>() {
                new KeyValuePair<string, string>("installId", installId),
                new KeyValuePair<string, string>("os", os),
                new KeyValuePair<string, string>("appVersion", appVersion),
                new KeyValuePair<string, string>("deviceType", deviceType)
            });
            requestContent.Headers.ContentType = new MediaTypeHeaderValue(@"application/x-www-form-urlencoded");
            request.Content = requestContent;

            try
            {
                // Settings.AccessToken is read on each call, so a token refreshed after the
                // exception below is used when the caller calls again.
                var client = await GetHttpClientAsync(Settings.AccessToken, false, "2.0");
                var response = await client.SendAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Success clears the flag so that a later 401 counts as a first one again.
                    this.m_isRetryRequest = false;

                    return true;
                }
                else
                {
                    // A 503 shows the fixed service alert and returns false without asking the
                    // server for its message.
                    if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        this.m_isRetryRequest = false;

                        await this.m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert, AppResources.ServiceUnavailableMessageAlert,
                                                                     AppResources.CancelBtnAlert);

                        return false;
                    }
                    else
                    {
                        // Trace: on the first 401 the flag is false, so it is set and the
                        // exception is thrown. If the retried call also gets a 401, the flag is
                        // cleared and the server's message is shown. A third 401 would throw
                        // again.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            if (!this.m_isRetryRequest)
                            {
                                this.m_isRetryRequest = true;
                                throw new ServiceAuthenticationException();
                            }
                            else
                            {
                                this.m_isRetryRequest = false;
                            }
                        }
                        else
                        {
                            // Any other status clears the flag and falls through to show the
                            // server's error message.
                            this.m_isRetryRequest = false;
                        }
                    }
                }

                // Reached for a second 401 in a row or for any status other than 200 and 503.
                var displayMessage = await FormatServiceErrorMessageAsync(response);

                await this.m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert, displayMessage,
                                                             AppResources.CancelBtnAlert);

                return false;
            }
            catch (ServiceAuthenticationException)
            {
                // This is rethrown here so that the general catch below does not swallow it, log
                // it and return false.
                throw;
            }
            catch (System.Exception ex)
            {
                // Covers anything else thrown in the try, such as a failed send or a failed alert.
                await this.HandleHttpRequestExceptionAsync(ex);

                // These properties go with the crash report so that it can be matched to the
                // install and the user.
                var properties = new Dictionary<string, string> { { "InstallId", installId }, { "LoginId", Settings.LoginId.ToString() } };
                Crashes.TrackError(ex, properties);

                return false;
            }
        }

        /// <summary>
        /// POST /app/notification/unregister without an access token: it runs after logout, when
        /// the tokens are already cleared, so the install id alone names the device.
        /// </summary>
        public async Task<bool> UnregisterDevice(string installId)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, this.m_mobileApiNotificationUrl + "unregister");

            var requestContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>() {
                new KeyValuePair<string, string>("installId", installId)
            });
            requestContent.Headers.ContentType = new MediaTypeHeaderValue(@"application/x-www-form-urlencoded");
            request.Content = requestContent;

            try
            {
                var client = await GetHttpClientAsync(string.Empty, false, "2.0");
                var response = await client.SendAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }

                // Unlike RegisterDevice, there is no m_isRetryRequest handling here. A 401 falls
                // through to the server's message and never throws ServiceAuthenticationException.
                if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    await this.m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert, AppResources.ServiceUnavailableMessageAlert,
                                                                 AppResources.CancelBtnAlert);

                    return false;
                }

                var displayMessage = await FormatServiceErrorMessageAsync(response);

                await this.m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert, displayMessage,
                                                             AppResources.CancelBtnAlert);

                return false;
            }
            catch (System.Exception ex)
            {
                // Only the install id goes with the crash report, whereas RegisterDevice also
                // sends the login id.
                await this.HandleHttpRequestExceptionAsync(ex);

                var properties = new Dictionary<string, string> { { "InstallId", installId } };
                Crashes.TrackError(ex, properties);

                return false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Recomputes the path from both settings, so clearing either one restores the prod path.
        /// </summary>
        private void OnUserToggledUseDevEnvironmentSettingEvent()
        {
            if (Settings.UseDevEnvironment && !Settings.UseAltServer)
            {
                this.m_mobileApiNotificationUrl = DevMobileApiNotificationUrl;
            }
            else
            {
                this.m_mobileApiNotificationUrl = ProdMobileApiNotificationUrl;
            }
        }

        #endregion
    }
}
