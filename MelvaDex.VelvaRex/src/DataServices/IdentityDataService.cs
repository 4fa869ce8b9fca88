/*
 * Signs the user in against an identity token endpoint and keeps the returned tokens in Settings.
 * Both LoginAsync overloads build a POST to the authentication "token" path and pass it to
 * ProcessLoginRequestAsync, which sends the credentials as a form and, on 200, stores the login
 * id, access token, token type, refresh token and verified flag. RefreshTokenAsync does the same
 * with the stored refresh token. The relative path prefix is picked from the dev and alt-server
 * settings at construction and picked again each time UserToggledUseDevEnvironmentSettingEvent is
 * published. A failed refresh logs the user out and unregisters the device, while login failures
 * become alerts or an InvalidCredentialsEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using Newtonsoft.Json;

using Prism;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using Prism.Services;
using Prism.Unity;

using Akavache;

using MelvaDex.CommonCode.Events;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models;
using MelvaDex.VelvaRex.Resources;
using MelvaDex.VelvaRex.Services;
using MelvaDex.VelvaRex.Views;

using Xamarin.Forms;

namespace MelvaDex.VelvaRex.DataServices
{
    /// <summary>
    /// GetHttpClientAsync and HandleHttpRequestExceptionAsync are called unqualified here and come
    /// from DataServiceBase, which also receives the dialog service and app data helper.
    /// </summary>
    public class IdentityDataService : DataServiceBase, IIdentityDataService
    {
        #region Debug Friendly Prefix Const

        private const string Tag = "IdentityDataService - ";

        #endregion

        #region Relative Url Const'S

        /// <summary>
        /// Prod prefixes apply unless dev environment is on and alt server is off; with "token"
        /// appended the login path is "/app/authentication/token" in prod and
        /// "/authentication/token" in dev.
        /// </summary>
        private const string ProdMobileApiIdenitityConnectUrl = "/identity/connect/";
        private const string ProdMobileApiAuthenticationUrl = "/app/authentication/";
        private const string DevMobileApiIdenitityConnectUrl = "/connect/";
        private const string DevMobileApiAuthenticationUrl = "/authentication/";

        #endregion

        #region Identity Service Const's

        /// <summary>
        /// Used as the form field name that carries the password in login posts.
        /// </summary>
        const string PASSWORD_GRANT_TYPE = "password";
        /// <summary>
        /// Used as the form field name that carries the stored refresh token in RefreshTokenAsync.
        /// </summary>
        const string REFRESH_TOKEN_GRANT_TYPE = "refresh_token";

        const string RESPONSE_TYPES = "code id_token token";

        const string CLIENT_ID = "YOUR_CLIENT_ID";
        const string SCOPE = "openid offline_access mobile_app_web_api";

        #endregion

        #region Private Read Only Fields

        /// <summary>
        /// Used to subscribe to the dev toggle and to publish InvalidCredentialsEvent and
        /// LoggedOutEvent.
        /// </summary>
        private readonly IEventAggregator m_eventAggregator;
        private readonly IPageDialogService m_dialogService;

        #endregion

        #region Private Readwrite Fields

        /// <summary>
        /// Mutable because the constructor and the toggle handler swap these between the prod and
        /// dev prefixes; requests read them at call time, so a toggle affects only later requests.
        /// </summary>
        private string m_mobileApiIdentityConnectUrl = ProdMobileApiIdenitityConnectUrl;

        private string m_mobileApiAuthenticationUrl = ProdMobileApiAuthenticationUrl;

        #endregion

        #region Constructor

        public IdentityDataService(IEventAggregator eventAggregator
                    , IPageDialogService dialogService
                    , IAppDataHelper appDataHelper) : base(dialogService, appDataHelper)
        {
            m_eventAggregator = eventAggregator;
            m_dialogService = dialogService;

            // Subscribing here keeps the path fields in step with later toggles; the check below
            // sets the starting values.
            m_eventAggregator.GetEvent<UserToggledUseDevEnvironmentSettingEvent>().Subscribe(OnUserToggledUseDevEnvironmentSettingEvent);

            // Alt server overrides dev: with UseAltServer on, the prod prefixes stay even when
            // UseDevEnvironment is on.
            if (Settings.UseDevEnvironment && !Settings.UseAltServer)
            {
                m_mobileApiIdentityConnectUrl = DevMobileApiIdenitityConnectUrl;
                m_mobileApiAuthenticationUrl = DevMobileApiAuthenticationUrl;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The request is created without a body; ProcessLoginRequestAsync adds the form content.
        /// </summary>
        public async Task<bool> LoginAsync(string username, string password)
        {
            // Set the request HttpRequestMessage data
            var request = new HttpRequestMessage(HttpMethod.Post, m_mobileApiAuthenticationUrl + "token");

            return await ProcessLoginRequestAsync(username, password, request);
        }

        /// <summary>
        /// Booking-based login packs three values into one username, e.g. "AB12", "Ann", "Lee"
        /// becomes "AB12|Ann|Lee", and then follows the same path as the plain login.
        /// </summary>
        public async Task<bool> LoginAsync(string shortBookingRef, string firstName, string surname, string password)
        {
            // Set the request HttpRequestMessage data
            var request = new HttpRequestMessage(HttpMethod.Post, m_mobileApiAuthenticationUrl + "token");

            // Format username
            var username = string.Format("{0}|{1}|{2}", shortBookingRef, firstName, surname);

            return await ProcessLoginRequestAsync(username, password, request);
        }

        /// <summary>
        /// Returns true only when the server answers 200 with a new token; every other outcome
        /// clears the session, unregisters the device and shows an alert before returning false.
        /// </summary>
        public async Task<bool> RefreshTokenAsync()
        {
            // Set the request HttpRequestMessage data
            var request = new HttpRequestMessage(HttpMethod.Post, m_mobileApiAuthenticationUrl + "token");

            var data = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>(REFRESH_TOKEN_GRANT_TYPE, Settings.RefreshToken)
                };

            request.Content = new FormUrlEncodedContent(data);
            request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");

            try
            {
                // Create a client using IdentityServer addresses and headers
                var client = await GetHttpClientAsync(null, false, "2.0");
                // Allows 1 minute 15 seconds, i.e. 75 seconds; a timeout throws and is handled by
                // the catch block as a network failure.
                client.Timeout = new TimeSpan(0, 1, 15);

                // Attempt the request
                var response = await client.SendAsync(request);

                // Only 200 counts as success; any other status, including 400, goes to the logout
                // path below.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Deserialize token
                    var userToken = JsonConvert.DeserializeObject<UserToken>(await response.Content.ReadAsStringAsync());

                    // Save user token
                    Settings.LoginId = userToken.LoginId;
                    Settings.AccessToken = userToken.AccessToken;
                    Settings.TokenType = userToken.TokenType;
                    Settings.RefreshToken = userToken.RefreshToken;
                    Settings.IsVerified = userToken.IsVerified;

                    return true;
                }

                // Use readable errors in Dev environment
                if (Settings.UseDevEnvironment)
                {
                    // Dev builds show the server's error text first, then still fall through to
                    // the same logout.
                    var identityErrorString = await FormatIdentityServiceErrorMessageAsync(response);

                    await m_dialogService.DisplayAlertAsync($"DEV ENVIRONMENT ONLY READABLE ALERT: {AppResources.DataServiceErrorTitleAlert}"
                                                            , identityErrorString
                                                            , AppResources.CancelBtnAlert);
                }

                // Tokens are cleared and LoggedOutEvent is published before the device is
                // unregistered and before the user sees the alert.
                await LogoutAsync();

                await UnregisterDevice();

                await m_dialogService.DisplayAlertAsync(AppResources.RefreshTokenRequestErrorTitleAlert
                                                        , AppResources.RefreshTokenRequestServiceErrorMessageAlert
                                                        , AppResources.CancelBtnAlert);

                return false;
            }
            catch (Exception ex)
            {
                // Use readable errors in Dev environment
                if (Settings.UseDevEnvironment)
                {
                    // Dev builds show the exception message; prod users only see the generic
                    // network message below.
                    await m_dialogService.DisplayAlertAsync($"DEV ENVIRONMENT ONLY READABLE ALERT: {AppResources.HttpRequestErrorTitleAlert}"
                                                            , ex?.Message
                                                            , AppResources.CancelBtnAlert);
                }

                // Same cleanup as a rejected refresh, but the final alert uses the network error
                // text instead of the service error text.
                await LogoutAsync();

                await UnregisterDevice();

                await m_dialogService.DisplayAlertAsync(AppResources.RefreshTokenRequestErrorTitleAlert
                                                        , AppResources.RefreshTokenRequestNetworkErrorMessageAlert
                                                        , AppResources.CancelBtnAlert);

                return false;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Re-evaluates both flags on each event, so the paths always match the current settings
        /// after a toggle, including a switch back to prod.
        /// </summary>
        private void OnUserToggledUseDevEnvironmentSettingEvent()
        {
            if (Settings.UseDevEnvironment && !Settings.UseAltServer)
            {
                m_mobileApiIdentityConnectUrl = DevMobileApiIdenitityConnectUrl;

                m_mobileApiAuthenticationUrl = DevMobileApiAuthenticationUrl;
            }
            else
            {
                m_mobileApiIdentityConnectUrl = ProdMobileApiIdenitityConnectUrl;

                m_mobileApiAuthenticationUrl = ProdMobileApiAuthenticationUrl;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Fills in the body of the request built by a LoginAsync overload and interprets the
        /// response in three branches: 200, 400 and any other status.
        /// </summary>
        private async Task<bool> ProcessLoginRequestAsync(string username
                    , string password
                    , HttpRequestMessage request)
        {
            var postData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("username", username),
                new KeyValuePair<string, string>(PASSWORD_GRANT_TYPE, password)
            };

            request.Content = new FormUrlEncodedContent(postData);
            request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");

            try
            {
                // Create a client using IdentityServer addresses and headers
                var client = await GetHttpClientAsync(null, false, "2.0");

                // Attempt the request
                var response = await client.SendAsync(request);

                // Only 200 stores tokens and returns true.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Deserialize token
                    var userToken = JsonConvert.DeserializeObject<UserToken>(await response.Content.ReadAsStringAsync());

                    // Check to see if the api knows a system message not to open the app twice
                    // as per IOS store requirements https://developer.apple.com/app-store/review/guidelines/
                    // 8.2 - make patch response available to inform user.
                    if (userToken?.Status?.Code == 1008)
                    {
                        // Status code 1008 with a blank message shows nothing; in both cases the
                        // tokens are still saved and login succeeds.
                        if (!string.IsNullOrWhiteSpace(userToken?.Status?.Message))
                        {
                            await m_dialogService.DisplayAlertAsync(AppResources.ServiceStatusTitleAlert
                                                                    , userToken.Status.Message
                                                                    , AppResources.CancelBtnAlert);
                        }
                    }

                    // Save user token
                    Settings.LoginId = userToken.LoginId;
                    Settings.AccessToken = userToken.AccessToken;
                    Settings.TokenType = userToken.TokenType;
                    Settings.RefreshToken = userToken.RefreshToken;
                    Settings.IsVerified = userToken.IsVerified;

                    return true;
                }
                
                // On 400 the body is read as an IdentityErrorStatus; error code 1004 is passed to
                // subscribers instead of being shown in a dialog.
                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    var errorStatus = JsonConvert.DeserializeObject<IdentityErrorStatus>(await response.Content.ReadAsStringAsync());

                    if (errorStatus?.ErrorCode == 1004)
                    {
                        // The server's description is the event payload, so the subscriber decides
                        // how to show invalid credentials.
                        m_eventAggregator.GetEvent<InvalidCredentialsEvent>().Publish(errorStatus.ErrorDescription);
                    }
                    else
                    {
                        // Other 400 errors read the body again through the formatter and show it
                        // in an alert.
                        var identityErrorString = await FormatIdentityServiceErrorMessageAsync(response);

                        await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert
                                                                , identityErrorString
                                                                , AppResources.CancelBtnAlert);
                    }

                    return false;
                }
                
                // Every other status, e.g. 401 or 500, gets an alert built from the body or,
                // failing that, the status name.
                var errorString = await FormatIdentityServiceErrorMessageAsync(response);

                await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert
                                                        , errorString
                                                        , AppResources.CancelBtnAlert);

                return false;
            }
            catch (Exception ex)
            {
                // Network or parsing exceptions are handled by the base class and then reported to
                // App Center Crashes; no tokens are changed.
                await HandleHttpRequestExceptionAsync(ex);

                Crashes.TrackError(ex);

                return false;
            }
        }

        /// <summary>
        /// Builds the alert text as the server's description or the status name, followed by a
        /// blank line and the numeric code.
        /// </summary>
        private async Task<string> FormatIdentityServiceErrorMessageAsync(HttpResponseMessage response)
        {
            var errorString = JsonConvert.DeserializeObject<IdentityErrorStatus>(await response.Content.ReadAsStringAsync());

            string resultingString;

            if (errorString is null || string.IsNullOrWhiteSpace(errorString.ErrorDescription))
            {
                // With no usable description, a 503 yields "ServiceUnavailable", a blank line,
                // then " [503]".
                resultingString = $"{response.StatusCode}{System.Environment.NewLine}{System.Environment.NewLine} [{ (int)response.StatusCode }]";
            }
            else
            {
                resultingString = $"{errorString.ErrorDescription}{System.Environment.NewLine}{System.Environment.NewLine} [{ (int)response.StatusCode }]";
            }

            return resultingString;
        }

        /// <summary>
        /// Clears every stored token field and the logged-in flag, removes account-linked bookings,
        /// disables fingerprint sign-in and drops the cached account, then publishes LoggedOutEvent
        /// last so subscribers see the cleared state.
        /// </summary>
        private async Task LogoutAsync()
        {
            Settings.IsLoggedIn = false;
            Settings.LoginId = 0;
            Settings.AccessToken = string.Empty;
            Settings.TokenType = string.Empty;
            Settings.RefreshToken = string.Empty;
            Settings.IsVerified = false;

            await DeleteAccountBookingsAsync();

            // Revoke fingerprint authentication
            Settings.IsFingerprintAuthEnabled = false;

            await BlobCache.UserAccount.InvalidateObject<Account>("account");

            m_eventAggregator.GetEvent<LoggedOutEvent>().Publish();
        }

        private async Task UnregisterDevice()
        {
            // AppCenter returns a nullable Guid; without one there is nothing to unregister and
            // the call returns quietly.
            var installationId = await AppCenter.GetInstallIdAsync();

            // Require an id to unregister
            if (installationId != null)
            {
                var installationID = installationId.Value.ToString();
                // Send installation id to api
                await ((App)Application.Current).Container.Resolve<INotificationDataService>().UnregisterDevice(installationID);
            }
        }

        private async Task DeleteAccountBookingsAsync()
        {
            // Any exception while reading or rewriting the cache is caught and ignored, so logout
            // continues even when no "bookings" entry exists.
            try
            {
                // If the cached object is not a List<Booking>, the cast gives null and nothing is
                // removed.
                var bookings = await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings") as List<Booking>;
                if (bookings?.Count > 0)
                {
                    bool deleted = false;
                    // Loop to remove account and linkee bookings
                    foreach (var booking in bookings.ToArray())
                    {
                        // Is associated to a linkee
                        if (booking.IsAccountBooking || booking.IsLinkeeBooking)
                        {
                            bookings.Remove(booking);
                            deleted = true;
                        }
                    }

                    // When no account or linkee booking was found, the cache and
                    // HasAccountBookings stay as they were.
                    if (!deleted) return;

                    Settings.HasAccountBookings = false;
                    // Writes back only the remaining bookings, e.g. of 3 cached bookings with 2
                    // account-linked, 1 is stored.
                    await BlobCache.UserAccount.InsertObject("bookings", bookings);
                }
            }
            catch (KeyNotFoundException) { }
            catch (Exception) { }
        }

        #endregion
    }
}
