/*
 * Wraps the account endpoints of the mobile API. Each public method builds one HttpRequestMessage
 * from a path prefix chosen by the dev/alt-server settings, sends it through a client obtained
 * from GetHttpClientAsync, and maps the status code to a return value and, on failure, an alert. A
 * 200 body is usually deserialized with Json.NET, and its token fields are written into Settings
 * or its objects are cached in Akavache's UserAccount store. A 503 or any other status shows an
 * alert and returns false or null, while thrown exceptions go to the base handler and to App
 * Center crash tracking. Calls made with the saved access token share one retry flag: the first
 * 401 throws ServiceAuthenticationException to the caller so it can re-authenticate and call
 * again, and a second consecutive 401 is reported as an ordinary error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Akavache;

using MelvaDex.CommonCode.Events;
using MelvaDex.CommonCode.Exceptions;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models;
using MelvaDex.VelvaRex.Resources;
using MelvaDex.VelvaRex.Services;

using Newtonsoft.Json;

using Prism.Events;
using Prism.Services;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;

using Xamarin.Essentials;

namespace MelvaDex.VelvaRex.DataServices
{
    /// <summary>
    /// Implements IAccountDataService on top of DataServiceBase, which receives the same dialog
    /// service and the app data helper. This class also keeps its own reference to the dialog
    /// service because nearly every failure branch below shows an alert directly before returning.
    /// </summary>
    public class AccountDataService : DataServiceBase, IAccountDataService
    {
        private const string Tag = "AccountDataService - ";

        private const string ProdMobileApiAccountUrl = "/app/account/";
        /// <summary>
        /// Paths are built by plain concatenation onto one of these two prefixes. For example,
        /// 'identify/' yields '/app/account/identify/' with the production prefix and
        /// '/account/identify/' with the dev prefix. Both prefixes end in '/', and every suffix
        /// appended below is written without a leading slash to match.
        /// </summary>
        private const string DevMobileApiAccountUrl = "/account/"; //app/ is not deployed on dev

        /// <summary>
        /// Used only in the constructor to subscribe to the dev-environment toggle. That
        /// subscription is what keeps m_mobileApiAccountUrl in step with later setting changes.
        /// </summary>
        private readonly IEventAggregator m_eventAggregator;

        private readonly IIdentityDataService m_identityDataService;
        /// <summary>
        /// Every failure branch awaits an alert on this service before returning, so the task a
        /// caller awaits completes only after the alert's own task has completed.
        /// </summary>
        private readonly IPageDialogService m_dialogService;

        /// <summary>
        /// One flag shared by all authenticated calls on this instance, not one per method. A first
        /// 401 sets it and throws ServiceAuthenticationException so the caller can re-authenticate
        /// and repeat the call; if the repeat also gets 401, the flag is cleared and the error is
        /// shown as a normal failure. Any 200, 503 or other status also clears it. Because it is
        /// shared, a 401 from one method followed by a 401 from a different method counts as the
        /// retry. Exceptions thrown while sending leave it unchanged.
        /// </summary>
        private bool m_isRetryRequest = false;

        //In RESTful APIs, you typically use URL to resolve the resource and then use action verb 
        //to know what actions you want to take place on that resource.
        //  URL - Identify / Resolve the Resource and specifically filter it by using query parameters.
        //  Action / Verb - Use to indicate specific operation we want to perform on this resource
        private string m_mobileApiAccountUrl = ProdMobileApiAccountUrl;

        /// <summary>
        /// Picks the path prefix from the settings already saved at construction time. After that
        /// only the toggle event changes it, so a service created before a settings change still
        /// follows it through OnUserToggledUseDevEnvironmentSettingEvent.
        /// </summary>
        public AccountDataService(IEventAggregator eventAggregator, IIdentityDataService identityDataService,
            IPageDialogService dialogService, IAppDataHelper appDataHelper) : base(dialogService, appDataHelper)
        {
            this.m_eventAggregator = eventAggregator;
            this.m_identityDataService = identityDataService;
            this.m_dialogService = dialogService;

            // The handler applies the same rule as the check below, so construction and later
            // toggles agree on which prefix is active.
            this.m_eventAggregator.GetEvent<UserToggledUseDevEnvironmentSettingEvent>()
                .Subscribe(OnUserToggledUseDevEnvironmentSettingEvent);

            //check what settings have been saved
            if (Settings.UseDevEnvironment && !Settings.UseAltServer)
            {
                // The dev prefix is used only when UseDevEnvironment is true and UseAltServer is
                // false. For example, dev on with alt server on keeps the production
                // '/app/account/' prefix, the same as dev off.
                m_mobileApiAccountUrl = DevMobileApiAccountUrl;
            }
        }

        /**
         * Identify the user using the booking reference & surname.
         * Can find multiple results for the booking reference, so include firstName
         * as a way of filtering the results.
         * 
         * @param shortBookingRef The booking reference associated with a booking
         * @param firstName The first name of the contact for the booking
         * @param surname The surname associated with the contact for the booking
         * @return Returns the application token and login id necessary for a valid login
         */

        /*
         * Following is some checks done to handle HTTP responses
         * These are done to ensure that right UI Dialog/Pages are displayed :
         * https://stackoverflow.com/questions/48218388/xamarin-android-http-get-request-with-json-responses
         * https://stackoverflow.com/questions/48218388/xamarin-android-http-get-request-with-json-responses?rq=1
         */
        public async Task<User> IdentifyUserAsync(string shortBookingRef, string firstName, string surname)
        {
            // The request is built before the try, so anything thrown while creating it is not
            // handled below and reaches the caller. No access token is involved: this call
            // identifies a user from booking details alone.
            var request = new HttpRequestMessage(HttpMethod.Post, m_mobileApiAccountUrl + "identify/");

            // Keys are sent exactly as written here. FormUrlEncodedContent escapes each value, so
            // a name with a space such as 'Anne Marie' is sent as 'Anne+Marie' rather than
            // splitting the body.
            var content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("shortBookingRef", shortBookingRef),
                new KeyValuePair<string, string>("firstName", firstName),
                new KeyValuePair<string, string>("surname", surname),
            });
            // FormUrlEncodedContent already carries this media type; the assignment replaces the
            // header with an equivalent value.
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            request.Content = content;
            try
            {
                // The inner await gets a client from the base class with no token argument, and
                // the outer await sends the request. The relative path built above is resolved
                // against that client's base address.
                var httpResponseMessage = await (await GetHttpClientAsync()).SendAsync(request);

                // Only exactly 200 counts as success. Any other code, including other 2xx codes
                // such as 201 or 204, falls through to the 503 check and then to the generic error
                // branch.
                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var responseAsString = await httpResponseMessage.Content.ReadAsStringAsync();
                    // A body of JSON null gives a null user, so the caller receives null without
                    // any alert, the same value the failure branches return after their alerts.
                    var user = JsonConvert.DeserializeObject<User>(responseAsString);

                    //save user details into cache
                    await BlobCache.UserAccount.InsertObject<User>("user", user);

                    // The cache write happens inside the try. If the Akavache insert throws, the
                    // catch below returns null even though the server accepted the identification.
                    return user;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    // A 503 gets fixed resource text instead of the server's message, and any body
                    // on the 503 response is not read.
                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return null;
                }
                else
                {
                    // The alert text comes from the response itself through the base-class
                    // formatter, so what the user sees depends on the server's error body.
                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return null;
                }
            }
            catch (Exception ex)
            {
                // The base-class handling runs first, then crash tracking, then the null result.
                // The booking reference passed in is attached so a tracked error can be matched to
                // its input.
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "BookingRef", shortBookingRef }
                };

                // Only BookingRef is attached as a property; the first name and surname are not
                // recorded.
                Crashes.TrackError(ex, properties: loggingProperties);
                return null;
            }
        }

        /**
         * Create a secure account for the user based upon
         * the following :
         * bookingRef, firstName, surname, username, password
         * 
         * @param shortBookingRef The booking reference associated with a booking
         * @param firstName The first name of the contact for the booking
         * @param surname The surname associated with the contact for the booking
         * @param username The username for the account
         * @param password The password associated with the account
         * @return Returns true / false depending on outcome
         */
        public async Task<bool> CreateAccountAsync(string shortBookingRef, string firstName, string surname, string username, string password)
        {
            // The 'create' suffix has no trailing slash, unlike 'identify/', so with the
            // production prefix the request goes to '/app/account/create'.
            var request = new HttpRequestMessage(HttpMethod.Post, m_mobileApiAccountUrl + "create");

            // Sends the booking identity used for identification plus the chosen credentials. The
            // password travels in the form body, not in the path.
            var content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("shortBookingRef", shortBookingRef),
                new KeyValuePair<string, string>("firstName", firstName),
                new KeyValuePair<string, string>("surname", surname),
                new KeyValuePair<string, string>("username", username),
                new KeyValuePair<string, string>("password", password),
            });
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            request.Content = content;
            try
            {
                // Sent without a token, since no account exists yet. The retry flag is not read or
                // written anywhere in this method.
                var httpResponseMessage = await(await GetHttpClientAsync()).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //only token, no user data
                    var responseAsString = await httpResponseMessage.Content.ReadAsStringAsync();
                    // The response holds only token fields, not a User, so nothing is cached here.
                    // A body of JSON null makes userToken null, the first Settings write below
                    // then throws, and the general catch turns that into false.
                    var userToken = JsonConvert.DeserializeObject<UserToken>(responseAsString);

                    //save userToken details
                    //Last read/write in - LoginId, AccessToken, TokenType, RefreshToken & IsVerified
                    Settings.LoginId = userToken.LoginId;
                    // The values written here are what every later authenticated call in this
                    // class sends as Settings.AccessToken.
                    Settings.AccessToken = userToken.AccessToken;
                    Settings.TokenType = userToken.TokenType;
                    Settings.RefreshToken = userToken.RefreshToken;
                    Settings.IsVerified = userToken.IsVerified;

                    // True only says the server answered 200 and the token set was stored; the
                    // stored IsVerified may still be false.
                    return true;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    // A 503 during creation shows the fixed unavailable alert and returns false,
                    // leaving Settings as it was.
                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    // Every other status shows the server's formatted message, and Settings is not
                    // touched on this path.
                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from sending, reading or deserializing all land here, including the
                // one from a null token body. They are tracked with the booking reference only.
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "BookingRef", shortBookingRef }
                };

                Crashes.TrackError(ex, properties: loggingProperties);
                return false;
            }
        }

        /**
         * Delete the user's secure account based upon the password
         * provided.
         * 
         * @param password The password associated with the account
         * @return Returns true / false depending on outcome
         */
        public async Task<bool> DeleteAccountAsync(string password)
        {
            // POSTs the password in the form body. Local session data is cleared only after the
            // server returns 200.
            var request = new HttpRequestMessage(HttpMethod.Post, m_mobileApiAccountUrl + "delete");

            var content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("password", password),
            });
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            request.Content = content;
            try
            {
                // Authenticated: the saved access token is passed to the client factory, and a 401
                // goes through the shared retry flag.
                var httpResponseMessage = await(await GetHttpClientAsync(Settings.AccessToken)).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    //clear saved user details
                    Settings.LoginId = 0;

                    // The local session is wiped only on success. LoginId becomes 0 and the three
                    // token strings become empty, so any authenticated call made afterwards sends
                    // an empty token.
                    Settings.AccessToken = string.Empty;
                    Settings.TokenType = string.Empty;
                    Settings.RefreshToken = string.Empty;

                    // The same five fields are cleared in the same way on Logout's success path.
                    Settings.IsVerified = false;

                    return true;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    // A 503 clears the retry flag before alerting, so a later 401 starts a fresh
                    // retry cycle.
                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    //Error handling & display any returned errorMessage

                    //Do not attempt to retry, if not success
                    if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //for retry request
                        if (!m_isRetryRequest)
                        {
                            // First 401 in a row: the flag is set and the exception leaves the try
                            // block. It is caught by the ServiceAuthenticationException clause
                            // below and rethrown, so no alert is shown and the caller sees an
                            // exception rather than false.
                            m_isRetryRequest = true;

                            //re-authenticate login - to obtain/refresh a new accessToken
                            throw new ServiceAuthenticationException();
                        }
                        else
                        {
                            // Second 401 in a row: the flag is cleared and execution falls through
                            // to the generic alert and false, so a re-authentication that still
                            // gets 401 doesn't loop. Trace: call 1 gets 401, so the flag becomes
                            // true and the method throws; the caller re-authenticates; call 2 gets
                            // 401, so the flag becomes false and the user sees an alert and false.
                            m_isRetryRequest = false;
                        }
                    }
                    else
                    {
                        //for retry request
                        m_isRetryRequest = false;
                    }

                    // Reached for every status other than 200 and 503, except a first 401, and the
                    // flag is already cleared by the time the alert shows.
                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (ServiceAuthenticationException sae)
            {
                // This clause must stay ahead of the general one; without it the re-authentication
                // signal would be swallowed by the catch below and turned into false.
                throw sae;
            }
            catch (Exception ex)
            {
                // Transport or parsing exceptions do not touch the retry flag, so a flag set by an
                // earlier 401 stays set.
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "LoginId", Settings.LoginId.ToString() },
                };

                // Only LoginId is attached, read from Settings at the moment of the failure.
                Crashes.TrackError(ex, properties: loggingProperties);
                return false;
            }
        }

        /**
         * Verify user's secure account based upon the verificationCode
         * provided.
         * 
         * @param verificationCode The account verification code
         * @return Returns true / false depending on outcome
         */
        public async Task<bool> VerifyAccountAsync(string verificationCode)
        {
            // The code goes straight into the path: '123456' yields
            // '/app/account/verificationcode/123456' with the production prefix. An empty code
            // yields 'verificationcode/', the same path RequestVerificationCodeAsync uses.
            var request = new HttpRequestMessage(HttpMethod.Get,
                m_mobileApiAccountUrl + "verificationcode/" + verificationCode);

            try
            {
                // An authenticated GET with no body; a 401 follows the shared retry protocol
                // described on m_isRetryRequest.
                var httpResponseMessage = await(await GetHttpClientAsync(Settings.AccessToken)).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    var responseAsString = await httpResponseMessage.Content.ReadAsStringAsync();
                    // The body is read as a UserToken even though the variable is named user.
                    // Every saved token field is replaced from it below.
                    var user = JsonConvert.DeserializeObject<UserToken>(responseAsString);

                    //save user details
                    //Last read/write in - LoginId, AccessToken, TokenType, RefreshToken & IsVerified
                    Settings.LoginId = user.LoginId;
                    // Whatever token the response carries becomes the one every authenticated call
                    // sends from the next call on.
                    Settings.AccessToken = user.AccessToken;
                    Settings.TokenType = user.TokenType;
                    Settings.RefreshToken = user.RefreshToken;
                    Settings.IsVerified = user.IsVerified;

                    // Returns the stored IsVerified flag, not just success. A 200 whose body says
                    // not verified returns false with no alert, while the failure branches return
                    // false after an alert.
                    return Settings.IsVerified;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    //Error handling & display any returned errorMessage

                    //Do not attempt to retry, if not success
                    if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //for retry request
                        if (!m_isRetryRequest)
                        {
                            // Same first-401 step as in DeleteAccountAsync; a repeat call with the
                            // same code is then the retry the flag is waiting for.
                            m_isRetryRequest = true;

                            //re-authenticate login - to obtain/refresh a new accessToken
                            throw new ServiceAuthenticationException();
                        }
                        else
                        {
                            // The repeat also got 401, so the flag is reset and the user sees the
                            // generic error instead of another throw.
                            m_isRetryRequest = false;
                        }
                    }
                    else
                    {
                        //for retry request
                        m_isRetryRequest = false;
                    }

                    // Shown for any status other than 200 and 503 that is not a first 401.
                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (ServiceAuthenticationException sae)
            {
                throw sae;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "LoginId", Settings.LoginId.ToString() },
                };

                // LoginId as stored at the time of the failure is attached.
                Crashes.TrackError(ex, properties: loggingProperties);
                return false;
            }
        }

        /**
         * Request the user's verification code
         * 
         * @return Returns true when the request succeeded
         */
        public async Task<bool> RequestVerificationCodeAsync()
        {
            // Uses the same 'verificationcode/' path as VerifyAccountAsync but with nothing after
            // the slash. This GET asks the server for a code rather than checking one.
            var request = new HttpRequestMessage(HttpMethod.Get,
                m_mobileApiAccountUrl + "verificationcode/");

            try
            {
                var httpResponseMessage = await(await GetHttpClientAsync(Settings.AccessToken)).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    var responseAsString = await httpResponseMessage.Content.ReadAsStringAsync();
                    var userToken = JsonConvert.DeserializeObject<UserToken>(responseAsString);

                    // The alert shows only when the status code is 2501 and the message is
                    // non-blank. Any other code, a null Status or a blank message skips the alert,
                    // and the method still returns true. Both checks use null-conditional access,
                    // so a null body or null Status does not throw here.
                    if (userToken?.Status?.Code == 2501 &&
                        !string.IsNullOrWhiteSpace(userToken?.Status?.Message))
                    {
                        //alert - sms verification code sent
                        await m_dialogService.DisplayAlertAsync(AppResources.ServiceStatusTitleAlert,
                            userToken.Status.Message, AppResources.CancelBtnAlert);
                    }

                    // Token fields are saved only after the alert has been awaited. A null body
                    // passes the check above but throws on this line, and the general catch then
                    // returns false.
                    Settings.LoginId = userToken.LoginId;
                    Settings.AccessToken = userToken.AccessToken;
                    Settings.TokenType = userToken.TokenType;
                    Settings.RefreshToken = userToken.RefreshToken;
                    Settings.IsVerified = userToken.IsVerified;

                    // True means the request succeeded and the tokens were stored, whether or not
                    // a status message was shown.
                    return true;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    //Error handling & display any returned errorMessage

                    //Do not attempt to retry, if not success
                    if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //for retry request
                        if (!m_isRetryRequest)
                        {
                            // A first 401 throws before any token field is written, so Settings
                            // still holds the rejected token until the caller re-authenticates.
                            m_isRetryRequest = true;

                            //re-authenticate login - to obtain/refresh a new accessToken
                            throw new ServiceAuthenticationException();
                        }
                        else
                        {
                            // A second consecutive 401 is reported like any other error.
                            m_isRetryRequest = false;
                        }
                    }
                    else
                    {
                        //for retry request
                        m_isRetryRequest = false;
                    }

                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (ServiceAuthenticationException sae)
            {
                throw sae;
            }
            catch (Exception ex)
            {
                // Exceptions here, including the one from a null body, are handled without
                // touching the retry flag.
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "LoginId", Settings.LoginId.ToString() },
                };

                Crashes.TrackError(ex, properties: loggingProperties);
                return false;
            }
        }

        /**
         * Check the user's verification status
         * 
         * @return Returns true / false only depending on user verification status
         */
        public async Task<bool> VerificationStatusAsync()
        {
            // A status query that sends no code. Like VerifyAccountAsync, it overwrites the saved
            // tokens from the response.
            var request = new HttpRequestMessage(HttpMethod.Get, m_mobileApiAccountUrl + "verificationstatus/");

            try
            {
                var httpResponseMessage = await(await GetHttpClientAsync(Settings.AccessToken)).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    var responseAsString = await httpResponseMessage.Content.ReadAsStringAsync();
                    // Same UserToken shape as the other verification calls, so a null body throws
                    // on the first Settings write and ends in the general catch.
                    var user = JsonConvert.DeserializeObject<UserToken>(responseAsString);

                    //save user details
                    //Last read/write in - LoginId, AccessToken, TokenType, RefreshToken & IsVerified
                    Settings.LoginId = user.LoginId;
                    Settings.AccessToken = user.AccessToken;
                    Settings.TokenType = user.TokenType;
                    Settings.RefreshToken = user.RefreshToken;
                    Settings.IsVerified = user.IsVerified;

                    // Returns the server's verification flag after storing it. False here means
                    // either 'not yet verified' on a 200 or a failure after an alert.
                    return Settings.IsVerified;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    //Error handling & display any returned errorMessage

                    //Do not attempt to retry, if not success
                    if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //for retry request
                        if (!m_isRetryRequest)
                        {
                            // A first 401 leaves the stored IsVerified as it was and signals
                            // re-authentication to the caller.
                            m_isRetryRequest = true;

                            //re-authenticate login - to obtain/refresh a new accessToken
                            throw new ServiceAuthenticationException();
                        }
                        else
                        {
                            // The repeat also got 401, so the flag resets and the generic alert
                            // follows.
                            m_isRetryRequest = false;
                        }
                    }
                    else
                    {
                        //for retry request
                        m_isRetryRequest = false;
                    }

                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (ServiceAuthenticationException sae)
            {
                throw sae;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "LoginId", Settings.LoginId.ToString() },
                };

                Crashes.TrackError(ex, properties: loggingProperties);
                return false;
            }
        }

        //Resend Verification Email
        public async Task<bool> ResendVerificationEmailAsync()
        {
            //LOOKS LIKE THIS WILL ALSO RESEND THE VERIFICATION TO THE EMAIL / SMS
            //NO SEPARATE API FOR RESENDING VERIFICATION SMS  HAS BEEN IMPLEMENTED STILL
            var request = new HttpRequestMessage(HttpMethod.Get,
                m_mobileApiAccountUrl + "verificationcode/resend");

            try
            {
                // An authenticated GET to 'verificationcode/resend'; the response replaces the
                // saved tokens like the other verification calls.
                var httpResponseMessage = await(await GetHttpClientAsync(Settings.AccessToken)).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    // The body is only read after a 200; error bodies are read by the base-class
                    // formatter instead.
                    var responseAsString = await httpResponseMessage.Content.ReadAsStringAsync();
                    var userToken = JsonConvert.DeserializeObject<UserToken>(responseAsString);

                    //save user details
                    //Last read/write in - LoginId, AccessToken, TokenType, RefreshToken & IsVerified
                    Settings.LoginId = userToken.LoginId;
                    // Stored as soon as a 200 arrives. A JSON null body throws on the first write
                    // and ends in the general catch with false.
                    Settings.AccessToken = userToken.AccessToken;
                    Settings.TokenType = userToken.TokenType;
                    Settings.RefreshToken = userToken.RefreshToken;
                    Settings.IsVerified = userToken.IsVerified;

                    // True regardless of which IsVerified value was stored.
                    return true;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    //Error handling & display any returned errorMessage

                    //Do not attempt to retry, if not success
                    if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //for retry request
                        if (!m_isRetryRequest)
                        {
                            // A first 401 follows the shared retry protocol; the BadRequest branch
                            // below is checked only when the status is not 401.
                            m_isRetryRequest = true;

                            //re-authenticate login - to obtain/refresh a new accessToken
                            throw new ServiceAuthenticationException();
                        }
                        else
                        {
                            // The repeat also got 401, so the flag clears and the user sees the
                            // generic server message.
                            m_isRetryRequest = false;
                        }
                    }
                    else if(httpResponseMessage.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        //for retry request
                        m_isRetryRequest = false;

                        // A 400 gets its own alert using the already-verified resource text and
                        // returns at once, so the server's own message is never shown for a 400
                        // from this endpoint. The flag is cleared first, like every other outcome
                        // that isn't a first 401.
                        await m_dialogService.DisplayAlertAsync(AppResources.VerificationErrorTitleAlert,
                            AppResources.AlreadyVerifiedMessageAlert, AppResources.CancelBtnAlert);
                        return false;
                    }
                    else
                    {
                        //for retry request
                        m_isRetryRequest = false;
                    }

                    // Only statuses other than 200, 503 and 400, plus a second consecutive 401,
                    // reach this generic alert.
                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (ServiceAuthenticationException sae)
            {
                throw sae;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "LoginId", Settings.LoginId.ToString() },
                };

                Crashes.TrackError(ex, properties: loggingProperties);
                return false;
            }
        }

        /**
         * Check if the username is available for use
         * 
         * @param username The username to check for availability
         * @return Returns true / false depending on whether username is available / taken
         */
        public async Task<bool> IsUsernameAvailableAsync(string username)
        {
            // The username becomes the last path segment: 'alex' gives
            // '/app/account/username/alex'. The call is unauthenticated, so it can run before an
            // account exists.
            var request = new HttpRequestMessage(HttpMethod.Get,
                m_mobileApiAccountUrl + "username/" + username);

            try
            {
                var httpResponseMessage = await(await GetHttpClientAsync()).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // Only 200 means available. Any other status shows the generic error alert and
                    // returns false, so false by itself covers whatever status marks a taken name,
                    // a 503 and a thrown exception alike.
                    return true;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);
                // Tracked with no extra properties, so the username is not recorded.
                Crashes.TrackError(ex);
                
                return false;
            }
        }

        /**
         * Use username/booking reference reminder
         * 
         * @param shortBookingRef The booking reference associated with a booking
         * @param firstname The first name of the contact for the booking
         * @param surname The surname associated with the contact for the booking
         * @return Returns true / false depending on outcome
         */
        public async Task<bool> UsernameReminderAsync(string shortBookingRef, string firstname, string surname)
        {
            // An unauthenticated POST to 'usernamereminder/'; the form identifies a booking
            // contact rather than an account.
            var request = new HttpRequestMessage(HttpMethod.Post,
                m_mobileApiAccountUrl + "usernamereminder/");

            // This form sends the key 'firstname' in lower case, while IdentifyUserAsync,
            // CreateAccountAsync and the other booking-reference forms send 'firstName'.
            var content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("shortBookingRef", shortBookingRef),
                new KeyValuePair<string, string>("firstname", firstname),
                new KeyValuePair<string, string>("surname", surname),
            });
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            request.Content = content;
            try
            {
                var httpResponseMessage = await (await GetHttpClientAsync()).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var responseAsString = await httpResponseMessage.Content.ReadAsStringAsync();
                    // The body is read as a bare ServiceStatus, not a token, so nothing is saved
                    // to Settings or the cache.
                    var status = JsonConvert.DeserializeObject<ServiceStatus>(responseAsString);

                    // A null body makes status?.Code null, which fails this comparison, so the
                    // method still returns true without an alert. Any code other than 2502 behaves
                    // the same way.
                    if (status?.Code == 2502) // ConstantsUtil.STATUS_MSG_SUFFICIENT_SMS_MESSAGES_SENT_SYNC
                    {
                        if (!string.IsNullOrWhiteSpace(status?.Message))
                        {
                            //alert - sms reminder sent
                            await m_dialogService.DisplayAlertAsync(AppResources.ServiceStatusTitleAlert,
                                status.Message, AppResources.CancelBtnAlert);
                        }
                    }

                    // True whenever the server answered 200, whether or not an alert was shown.
                    return true;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "BookingRef", shortBookingRef }
                };

                // The booking reference passed by the caller is attached; the names are not.
                Crashes.TrackError(ex, properties: loggingProperties);
                return false;
            }
        }

        /**
         * Change the user's username
         * 
         * @param username The current username for the account
         * @param password The password associated with the account
         * @param proposedUsername The new username to be changed to
         * @return Returns true / false depending on outcome
         */
        public async Task<bool> ChangeUsernameAsync(string username, string password, string proposedUsername)
        {
            // A PUT to 'username/' with the current credentials and the proposed name. It also
            // carries the access token, so both the token and the password are sent.
            var request = new HttpRequestMessage(HttpMethod.Put, m_mobileApiAccountUrl + "username/");

            var content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("username", username),
                new KeyValuePair<string, string>("password", password),
                new KeyValuePair<string, string>("proposedUsername", proposedUsername),
            });
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            request.Content = content;
            try
            {
            // A 401 here goes through the shared retry protocol like the other authenticated
            // calls.
            var httpResponseMessage = await(await GetHttpClientAsync(Settings.AccessToken)).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    // Success changes nothing locally: Settings and any 'user' or 'account'
                    // objects already cached keep their previous contents until they are fetched
                    // again.
                    return true;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    //Error handling & display any returned errorMessage

                    //Do not attempt to retry, if not success
                    if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //for retry request
                        if (!m_isRetryRequest)
                        {
                            // A first 401 signals re-authentication; the repeat call is expected
                            // with the same three values.
                            m_isRetryRequest = true;

                            //re-authenticate login - to obtain/refresh a new accessToken
                            throw new ServiceAuthenticationException();
                        }
                        else
                        {
                            m_isRetryRequest = false;
                        }
                    }
                    else
                    {
                        //for retry request
                        m_isRetryRequest = false;
                    }

                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (ServiceAuthenticationException sae)
            {
                throw sae;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "BookingRef", Settings.CurrentContactShortBookingRef },
                    { "LoginId", Settings.LoginId.ToString() },
                };

                // Both the booking reference and LoginId come from Settings here, since the
                // method's parameters carry no booking reference.
                Crashes.TrackError(ex, properties: loggingProperties);
                return false;
            }
        }

        //Supporting reset password - This one will send user email and SMS with authorization/verification code
        //which is going to be used to reset password with the service method call : ResetPasswordAsync(string username, string authorizationCode, string newPassword)
        public async Task<bool> RequestResetPasswordAsync(string username)
        {
            // An unauthenticated POST to 'password/' with only the username. ResetPasswordAsync
            // later posts to the same prefix with the code appended.
            var request = new HttpRequestMessage(HttpMethod.Post,
                m_mobileApiAccountUrl + "password/");

            var content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("username", username),
            });
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            request.Content = content;
            try
            {
                var httpResponseMessage = await (await GetHttpClientAsync()).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var responseAsString = await httpResponseMessage.Content.ReadAsStringAsync();
                    // The body is read as a ServiceStatus; no token is returned at this step.
                    var status = JsonConvert.DeserializeObject<ServiceStatus>(responseAsString);

                    // The alert shows only for code 2503 with a non-blank message; otherwise the
                    // method returns true without telling the user anything.
                    if (status?.Code == 2503) // ConstantsUtil.STATUS_MSG_SUFFICIENT_VERIFICATION_SMS_MESSAGES_SENT_SYNC
                    {
                        if (!string.IsNullOrWhiteSpace(status?.Message))
                        {
                            //alert - sms verification code sent
                            await m_dialogService.DisplayAlertAsync(AppResources.ServiceStatusTitleAlert,
                                status.Message, AppResources.CancelBtnAlert);
                        }
                    }

                    // True means only that the server accepted the request.
                    return true;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);
                // Tracked without properties, so the username is not attached.
                Crashes.TrackError(ex);

                return false;
            }
        }

        //Supporting reset password - This one will send user email and SMS with authorization/verification code
        //which is going to be used to reset password with the service method call : ResetPasswordAsync(string username, string authorizationCode, string newPassword)
        public async Task<bool> RequestResetPasswordAsync(string shortBookingRef, string firstName, string surname)
        {
            // An overload that starts the same reset from booking details instead of a username.
            // It posts to 'passwordreset/', a different path from the username overload's
            // 'password/'.
            var request = new HttpRequestMessage(HttpMethod.Post,
                m_mobileApiAccountUrl + "passwordreset/");

            var content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("shortBookingRef", shortBookingRef),
                new KeyValuePair<string, string>("firstName", firstName),
                new KeyValuePair<string, string>("surname", surname),
            });
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            request.Content = content;
            try
            {
                var httpResponseMessage = await (await GetHttpClientAsync()).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var responseAsString = await httpResponseMessage.Content.ReadAsStringAsync();
                    // Same ServiceStatus shape as the username overload; a null body skips the
                    // alert and still returns true.
                    var status = JsonConvert.DeserializeObject<ServiceStatus>(responseAsString);

                    // Same 2503 check and alert as the username overload.
                    if (status?.Code == 2503) // ConstantsUtil.STATUS_MSG_SUFFICIENT_VERIFICATION_SMS_MESSAGES_SENT_SYNC
                    {
                        if (!string.IsNullOrWhiteSpace(status?.Message))
                        {
                            //alert - sms verification code sent
                            await m_dialogService.DisplayAlertAsync(AppResources.ServiceStatusTitleAlert,
                                status.Message, AppResources.CancelBtnAlert);
                        }
                    }

                    return true;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);
                // Tracked without properties; none of the booking fields are attached.
                Crashes.TrackError(ex);

                return false;
            }
        }

        //Supporting reset password
        //This one required user email and verficationOrAuthorization code (obtained through new SMS API - RequestResetPasswordAsync(string username))
        //and newPassword to be passed as form parameters
        public async Task<bool> ResetPasswordAsync(string username, string authorizationCode, string newPassword)
        {
            // The code becomes a path segment after 'password/': code 'A1B2' with the production
            // prefix posts to '/app/account/password/A1B2'. An empty code would produce
            // '/app/account/password/', the path RequestResetPasswordAsync(username) posts to.
            var request = new HttpRequestMessage(HttpMethod.Post,
                m_mobileApiAccountUrl + "password/" + authorizationCode); //password/{verification_authorization_code}

            // The new password is sent under the key 'password', not 'newPassword' as in
            // ChangePasswordAsync.
            var content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("username", username),
                new KeyValuePair<string, string>("password", newPassword),
            });
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            request.Content = content;
            try
            {
                // No access token is sent and the retry flag is not used, so this call works
                // without an active session.
                var httpResponseMessage = await (await GetHttpClientAsync()).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var responseAsString = await httpResponseMessage.Content.ReadAsStringAsync();
                    // Same token shape that CreateAccountAsync receives.
                    var userToken = JsonConvert.DeserializeObject<UserToken>(responseAsString);

                    //save userToken details
                    //Last read/write in - LoginId, AccessToken, TokenType, RefreshToken & IsVerified
                    Settings.LoginId = userToken.LoginId;
                    // A 200 logs the user in, because the returned tokens replace whatever
                    // Settings held. A JSON null body throws on the first write, and the general
                    // catch returns false even though the server accepted the reset.
                    Settings.AccessToken = userToken.AccessToken;
                    Settings.TokenType = userToken.TokenType;
                    Settings.RefreshToken = userToken.RefreshToken;
                    Settings.IsVerified = userToken.IsVerified;

                    // True means the reset went through and a session was stored.
                    return true;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);
                Crashes.TrackError(ex);

                return false;
            }
        }

        //Supporting change password
        //This one requires password and newPassword to be passed as form parameters
        public async Task<bool> ChangePasswordAsync(string password, string newPassword)
        {
            // A PUT to 'changepassword/' with both the current and the new password, unlike the
            // code-based reset.
            var request = new HttpRequestMessage(HttpMethod.Put, m_mobileApiAccountUrl + "changepassword/");

            var content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("password", password),
                new KeyValuePair<string, string>("newPassword", newPassword),
            });
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            request.Content = content;
            try
            {
                // Authenticated; any 401 is handled by the shared retry protocol, whatever the
                // server meant by it.
                var httpResponseMessage = await(await GetHttpClientAsync(Settings.AccessToken)).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    // The tokens in Settings are left as they were after a successful change.
                    return true;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    //Error handling & display any returned errorMessage

                    //Do not attempt to retry, if not success
                    if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //for retry request
                        if (!m_isRetryRequest)
                        {
                            m_isRetryRequest = true;

                            //re-authenticate login - to obtain/refresh a new accessToken
                            throw new ServiceAuthenticationException();
                        }
                        else
                        {
                            m_isRetryRequest = false;
                        }
                    }
                    else
                    {
                        //for retry request
                        m_isRetryRequest = false;
                    }

                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (ServiceAuthenticationException sae)
            {
                throw sae;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "BookingRef", Settings.CurrentContactShortBookingRef },
                    { "LoginId", Settings.LoginId.ToString() },
                };

                // Booking reference and LoginId are both read from Settings at failure time.
                Crashes.TrackError(ex, properties: loggingProperties);
                return false;
            }
        }

        /**
         * Get details for user associated with the access token
         * 
         * @return Returns the account details
         */
        public async Task<Account> GetAccountAsync()
        {
            // A GET on the bare prefix, '/app/account/' or '/account/' on dev, returning the
            // account tied to the saved token.
            var request = new HttpRequestMessage(HttpMethod.Get, m_mobileApiAccountUrl);

            try
            {
                var httpResponseMessage = await (await GetHttpClientAsync(Settings.AccessToken)).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //for retry request
                    m_isRetryRequest = false;
                    
                    var responseAsString = await httpResponseMessage.Content.ReadAsStringAsync();
                    // A JSON null body makes account null, and the next line throws into the
                    // general catch, which returns null.
                    var account = JsonConvert.DeserializeObject<Account>(responseAsString);

                    //save the returned Alt server configuration
                    Settings.AltServerIpAddress = account.AltServerIpAddress;
                    // The alt server address and host header are copied into Settings before the
                    // cache write, so if that write throws, the settings keep the new values while
                    // the method returns null from the catch. Writing them does not change
                    // m_mobileApiAccountUrl, which reacts only to the constructor check and the
                    // toggle event.
                    Settings.AltServerHostHeader = account.AltServerHostHeader;

                    //save user details into cache
                    await BlobCache.UserAccount.InsertObject<Account>("account", account);
                    // Cached under the key 'account' in the UserAccount store, separate from the
                    // 'user' entry written by IdentifyUserAsync.
                    return account;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    // Null is also the result for other error statuses and for exceptions, so
                    // callers see the same value after each kind of failure.
                    return null;
                }
                else
                {
                    //Error handling & display any returned errorMessage

                    //Do not attempt to retry, if not success
                    if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //for retry request
                        if (!m_isRetryRequest)
                        {
                            // A first 401 returns no account; the caller receives the exception
                            // instead of null.
                            m_isRetryRequest = true;

                            //re-authenticate login - to obtain/refresh a new accessToken
                            throw new ServiceAuthenticationException();
                        }
                        else
                        {
                            m_isRetryRequest = false;
                        }
                    }
                    else
                    {
                        //for retry request
                        m_isRetryRequest = false;
                    }

                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    // Null after the generic alert, the same value the 503 and exception paths
                    // return.
                    return null;
                }
            }
            catch (ServiceAuthenticationException sae)
            {
                throw sae;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "LoginId", Settings.LoginId.ToString() },
                };

                Crashes.TrackError(ex, properties: loggingProperties);
                return null;
            }
        }

        /// <summary>
        /// Asks the server to hide cancelled bookings through a GET with no body. Success is
        /// reported as true and nothing is stored locally.
        /// </summary>
        public async Task<bool> HideCancelledBookings()
        {
            // A server-side preference addressed purely by path; no parameters are sent.
            var request = new HttpRequestMessage(HttpMethod.Get, m_mobileApiAccountUrl + "settings/hideCancelledBookings");

            try
            {
                var httpResponseMessage = await(await GetHttpClientAsync(Settings.AccessToken)).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //for retry request
                    m_isRetryRequest = false;
                    
                    // Only the retry flag changes on success.
                    return true;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    //Error handling & display any returned errorMessage

                    //Do not attempt to retry, if not success
                    if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //for retry request
                        if (!m_isRetryRequest)
                        {
                            m_isRetryRequest = true;

                            //re-authenticate login - to obtain/refresh a new accessToken
                            throw new ServiceAuthenticationException();
                        }
                        else
                        {
                            m_isRetryRequest = false;
                        }
                    }
                    else
                    {
                        //for retry request
                        m_isRetryRequest = false;
                    }

                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (ServiceAuthenticationException sae)
            {
                throw sae;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "BookingRef", Settings.CurrentContactShortBookingRef },
                    { "LoginId", Settings.LoginId.ToString() },
                };

                Crashes.TrackError(ex, properties: loggingProperties);
                return false;
            }
        }

        /// <summary>
        /// The reverse of HideCancelledBookings on the 'settings/unhideCancelledBookings' path,
        /// with identical status handling.
        /// </summary>
        public async Task<bool> UnhideCancelledBookings()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, m_mobileApiAccountUrl + "settings/unhideCancelledBookings");

            try
            {
                var httpResponseMessage = await(await GetHttpClientAsync(Settings.AccessToken)).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //for retry request
                    m_isRetryRequest = false;
                    
                    // As with hiding, success leaves local state apart from the retry flag
                    // untouched.
                    return true;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    //Error handling & display any returned errorMessage

                    //Do not attempt to retry, if not success
                    if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //for retry request
                        if (!m_isRetryRequest)
                        {
                            m_isRetryRequest = true;

                            //re-authenticate login - to obtain/refresh a new accessToken
                            throw new ServiceAuthenticationException();
                        }
                        else
                        {
                            m_isRetryRequest = false;
                        }
                    }
                    else
                    {
                        //for retry request
                        m_isRetryRequest = false;
                    }

                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (ServiceAuthenticationException sae)
            {
                throw sae;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "BookingRef", Settings.CurrentContactShortBookingRef },
                    { "LoginId", Settings.LoginId.ToString() },
                };

                Crashes.TrackError(ex, properties: loggingProperties);
                return false;
            }
        }

        /// <summary>
        /// A server-side switch through a GET on 'settings/suppressSharedData'. Like the other
        /// settings calls, it returns only success and stores nothing.
        /// </summary>
        public async Task<bool> SuppressSharedData()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, m_mobileApiAccountUrl + "settings/suppressSharedData");

            try
            {
                var httpResponseMessage = await(await GetHttpClientAsync(Settings.AccessToken)).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    return true;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    //Error handling & display any returned errorMessage

                    //Do not attempt to retry, if not success
                    if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //for retry request
                        if (!m_isRetryRequest)
                        {
                            m_isRetryRequest = true;

                            //re-authenticate login - to obtain/refresh a new accessToken
                            throw new ServiceAuthenticationException();
                        }
                        else
                        {
                            m_isRetryRequest = false;
                        }
                    }
                    else
                    {
                        //for retry request
                        m_isRetryRequest = false;
                    }

                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (ServiceAuthenticationException sae)
            {
                throw sae;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "BookingRef", Settings.CurrentContactShortBookingRef },
                    { "LoginId", Settings.LoginId.ToString() },
                };

                Crashes.TrackError(ex, properties: loggingProperties);
                return false;
            }
        }

        /// <summary>
        /// The reverse of SuppressSharedData, with the same handling on a different path.
        /// </summary>
        public async Task<bool> UnsuppressSharedData()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, m_mobileApiAccountUrl + "settings/unsuppressSharedData");

            try
            {
                var httpResponseMessage = await(await GetHttpClientAsync(Settings.AccessToken)).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    return true;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    //Error handling & display any returned errorMessage

                    //Do not attempt to retry, if not success
                    if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //for retry request
                        if (!m_isRetryRequest)
                        {
                            m_isRetryRequest = true;

                            //re-authenticate login - to obtain/refresh a new accessToken
                            throw new ServiceAuthenticationException();
                        }
                        else
                        {
                            m_isRetryRequest = false;
                        }
                    }
                    else
                    {
                        //for retry request
                        m_isRetryRequest = false;
                    }

                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (ServiceAuthenticationException sae)
            {
                throw sae;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "BookingRef", Settings.CurrentContactShortBookingRef },
                    { "LoginId", Settings.LoginId.ToString() },
                };

                Crashes.TrackError(ex, properties: loggingProperties);
                return false;
            }
        }

        //Logout (with Global Logout)
        public async Task<bool> Logout(bool globalLogout = false)
        {
            // A POST to 'logout/'. The form is built before the try, so the App Center call below
            // is outside the error handling and anything it throws reaches the caller.
            var request = new HttpRequestMessage(HttpMethod.Post, m_mobileApiAccountUrl + "logout/");

            //Uses Guid : https://learn.microsoft.com/en-us/dotnet/api/system.guid.tostring?view=net-8.0
            //for destination : https://learn.microsoft.com/en-us/dotnet/standard/base-types/composite-formatting?redirectedfrom=MSDN
            Guid? installGuid = await AppCenter.GetInstallIdAsync();
            // The form takes one of two shapes: with installId when App Center reports one,
            // without it otherwise.
            List<KeyValuePair<string, string>> requestParameters;
            // When GetInstallIdAsync yields null, the installId field is left out and only the
            // token and the flag are sent.
            if (installGuid != null)
            {
                // Guid.ToString() uses the default 'D' format: 32 lower-case hex digits in
                // 8-4-4-4-12 groups separated by hyphens.
                var installId = ((Guid)installGuid).ToString();
                // globalLogout.ToString() yields 'True' or 'False' with a capital first letter, so
                // the default false sends 'False'. The access token appears both here in the form
                // and in the client used to send the request.
                requestParameters = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("accessToken", Settings.AccessToken),
                    new KeyValuePair<string, string>("globalLogout", globalLogout.ToString()),
                    new KeyValuePair<string, string>("installId", installId)
                };
            }
            else
            {
                requestParameters = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("accessToken", Settings.AccessToken),
                    new KeyValuePair<string, string>("globalLogout", globalLogout.ToString()),
                };
            }

            var content = new FormUrlEncodedContent(requestParameters);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            request.Content = content;
            try
            {
                // Authenticated with the same token being logged out, so a 401 follows the shared
                // retry protocol.
                var httpResponseMessage = await(await GetHttpClientAsync(Settings.AccessToken)).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    //finish session / logout and clear userdetails
                    Settings.LoginId = 0;

                    // The local session is cleared only after the server confirms; if logout
                    // fails, the tokens stay in Settings.
                    Settings.AccessToken = string.Empty;
                    Settings.TokenType = string.Empty;
                    Settings.RefreshToken = string.Empty;

                    Settings.IsVerified = false;

                    // True after the server accepted the logout and the local fields were cleared.
                    return true;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    //Error handling & display any returned errorMessage

                    //Do not attempt to retry, if not success
                    if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //for retry request
                        if (!m_isRetryRequest)
                        {
                            // A first 401 during logout throws without clearing local tokens. If
                            // the caller re-authenticates and a second attempt also gets 401, the
                            // call ends in an alert with the tokens still saved.
                            m_isRetryRequest = true;

                            //re-authenticate login - to obtain/refresh a new accessToken
                            throw new ServiceAuthenticationException();
                        }
                        else
                        {
                            m_isRetryRequest = false;
                        }
                    }
                    else
                    {
                        //for retry request
                        m_isRetryRequest = false;
                    }

                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (ServiceAuthenticationException sae)
            {
                throw sae;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "LoginId", Settings.LoginId.ToString() },
                };

                // Only LoginId is attached, and it is still set because nothing was cleared on
                // this path.
                Crashes.TrackError(ex, properties: loggingProperties);
                return false;
            }
        }

        /// <summary>
        /// Unlocks with full credentials through 'biometrics/verify/usernameAndPassword'; the
        /// request also carries the saved token.
        /// </summary>
        public async Task<bool> UnlockAppAsync(string username, string password)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, m_mobileApiAccountUrl + "biometrics/verify/usernameAndPassword");

            var content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("username", username),
                new KeyValuePair<string, string>("password", password)
            });
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            request.Content = content;
            try
            {
                // A 401 here is treated like an expired token: the first one throws
                // ServiceAuthenticationException instead of showing an alert.
                var httpResponseMessage = await(await GetHttpClientAsync(Settings.AccessToken)).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    // Success only returns true; no tokens are read or stored.
                    return true;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    //Error handling & display any returned errorMessage

                    //Do not attempt to retry, if not success
                    if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //for retry request
                        if (!m_isRetryRequest)
                        {
                            m_isRetryRequest = true;

                            //re-authenticate login - to obtain/refresh a new accessToken
                            throw new ServiceAuthenticationException();
                        }
                        else
                        {
                            m_isRetryRequest = false;
                        }
                    }
                    else
                    {
                        //for retry request
                        m_isRetryRequest = false;
                    }

                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (ServiceAuthenticationException sae)
            {
                throw sae;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "LoginId", Settings.LoginId.ToString() },
                };

                Crashes.TrackError(ex, properties: loggingProperties);
                return false;
            }
        }

        /// <summary>
        /// A password-only overload posting to 'biometrics/verify/password', so the user is
        /// identified by the saved access token and the password.
        /// </summary>
        public async Task<bool> UnlockAppAsync(string password)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, m_mobileApiAccountUrl + "biometrics/verify/password");

            var content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("password", password)
            });
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            request.Content = content;
            try
            {
                // Same retry handling as the two-credential overload.
                var httpResponseMessage = await(await GetHttpClientAsync(Settings.AccessToken)).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    return true;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    //Error handling & display any returned errorMessage

                    //Do not attempt to retry, if not success
                    if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //for retry request
                        if (!m_isRetryRequest)
                        {
                            m_isRetryRequest = true;

                            //re-authenticate login - to obtain/refresh a new accessToken
                            throw new ServiceAuthenticationException();
                        }
                        else
                        {
                            m_isRetryRequest = false;
                        }
                    }
                    else
                    {
                        //for retry request
                        m_isRetryRequest = false;
                    }

                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (ServiceAuthenticationException sae)
            {
                throw sae;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "LoginId", Settings.LoginId.ToString() },
                };

                Crashes.TrackError(ex, properties: loggingProperties);
                return false;
            }
        }

        /// <summary>
        /// Links another booking to the signed-in account, using the same three booking fields as
        /// IdentifyUserAsync posted to 'linking/link' with the saved token.
        /// </summary>
        public async Task<bool> LinkAccountAsync(string shortBookingRef, string firstName, string surname)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, m_mobileApiAccountUrl + "linking/link");

            var content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("shortBookingRef", shortBookingRef),
                new KeyValuePair<string, string>("firstName", firstName),
                new KeyValuePair<string, string>("surname", surname),
            });
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            request.Content = content;
            try
            {
                var httpResponseMessage = await(await GetHttpClientAsync(Settings.AccessToken)).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    // The linked-account cache is not refreshed here; GetLinkedAccountsAsync is
                    // what rewrites the 'linkedAccounts' entry.
                    return true;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    //Error handling & display any returned errorMessage

                    //Do not attempt to retry, if not success
                    if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //for retry request
                        if (!m_isRetryRequest)
                        {
                            m_isRetryRequest = true;

                            //re-authenticate login - to obtain/refresh a new accessToken
                            throw new ServiceAuthenticationException();
                        }
                        else
                        {
                            m_isRetryRequest = false;
                        }
                    }
                    else
                    {
                        //for retry request
                        m_isRetryRequest = false;
                    }

                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (ServiceAuthenticationException sae)
            {
                throw sae;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "LoginId", Settings.LoginId.ToString() },
                };

                Crashes.TrackError(ex, properties: loggingProperties);
                return false;
            }
        }

        /// <summary>
        /// Removes a linked login by id, sending the long as decimal text, so 42 becomes '42'.
        /// </summary>
        public async Task<bool> UnlinkAccountAsync(long linkeeLoginId)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, m_mobileApiAccountUrl + "linking/unlink");

            var content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("linkeeLoginId", linkeeLoginId.ToString()),
            });
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            request.Content = content;
            try
            {
                var httpResponseMessage = await(await GetHttpClientAsync(Settings.AccessToken)).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    // As with linking, the cached list keeps the unlinked entry until
                    // GetLinkedAccountsAsync runs again.
                    return true;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    //Error handling & display any returned errorMessage

                    //Do not attempt to retry, if not success
                    if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //for retry request
                        if (!m_isRetryRequest)
                        {
                            m_isRetryRequest = true;

                            //re-authenticate login - to obtain/refresh a new accessToken
                            throw new ServiceAuthenticationException();
                        }
                        else
                        {
                            m_isRetryRequest = false;
                        }
                    }
                    else
                    {
                        //for retry request
                        m_isRetryRequest = false;
                    }

                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (ServiceAuthenticationException sae)
            {
                throw sae;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "LoginId", Settings.LoginId.ToString() },
                };

                Crashes.TrackError(ex, properties: loggingProperties);
                return false;
            }
        }

        /// <summary>
        /// Same as UnlinkAccountAsync but posts the other side's id as 'linkerLoginId' to
        /// 'linking/unlinkthirdparty'.
        /// </summary>
        public async Task<bool> UnlinkFromThirdPartyAccountAsync(long linkerLoginId)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, m_mobileApiAccountUrl + "linking/unlinkthirdparty");

            var content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("linkerLoginId", linkerLoginId.ToString()),
            });
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            request.Content = content;
            try
            {
                var httpResponseMessage = await(await GetHttpClientAsync(Settings.AccessToken)).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    // No local list or cache is changed on success.
                    return true;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return false;
                }
                else
                {
                    //Error handling & display any returned errorMessage

                    //Do not attempt to retry, if not success
                    if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //for retry request
                        if (!m_isRetryRequest)
                        {
                            m_isRetryRequest = true;

                            //re-authenticate login - to obtain/refresh a new accessToken
                            throw new ServiceAuthenticationException();
                        }
                        else
                        {
                            m_isRetryRequest = false;
                        }
                    }
                    else
                    {
                        //for retry request
                        m_isRetryRequest = false;
                    }

                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    return false;
                }
            }
            catch (ServiceAuthenticationException sae)
            {
                throw sae;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "LoginId", Settings.LoginId.ToString() },
                };

                Crashes.TrackError(ex, properties: loggingProperties);
                return false;
            }
        }

        /**
         * Get the accounts linked to the user's account
         * 
         * @return Returns the linked accounts
         */
        public async Task<IList<LinkedAccount>> GetLinkedAccountsAsync()
        {
            // A GET on 'linking/list' with the saved token; a 200 body is a JSON array of linked
            // accounts.
            var request = new HttpRequestMessage(HttpMethod.Get, m_mobileApiAccountUrl + "linking/list");

            try
            {
                var httpResponseMessage = await(await GetHttpClientAsync(Settings.AccessToken)).SendAsync(request);

                if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    var responseAsString = await httpResponseMessage.Content.ReadAsStringAsync();
                    // Json.NET creates a List<LinkedAccount> for the IList interface. A JSON null
                    // body gives null, which goes through the cache step and ends as a null result
                    // either way.
                    var accounts = JsonConvert.DeserializeObject<IList<LinkedAccount>>(responseAsString);

                    // Awaited before returning so the cache matches the server list. The helper
                    // swallows most cache errors, so a cache failure normally doesn't turn a
                    // successful fetch into null.
                    await SaveLinkedAccountsToCacheAsync(accounts);

                    // Returns the list just fetched, not the merged cache contents.
                    return accounts;
                }
                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    //for retry request
                    m_isRetryRequest = false;

                    await m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert,
                        AppResources.ServiceUnavailableMessageAlert, AppResources.CancelBtnAlert);
                    return null;
                }
                else
                {
                    //Error handling & display any returned errorMessage

                    //Do not attempt to retry, if not success
                    if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //for retry request
                        if (!m_isRetryRequest)
                        {
                            // A first 401 leaves the cache untouched and throws to the caller.
                            m_isRetryRequest = true;

                            //re-authenticate login - to obtain/refresh a new accessToken
                            throw new ServiceAuthenticationException();
                        }
                        else
                        {
                            m_isRetryRequest = false;
                        }
                    }
                    else
                    {
                        //for retry request
                        m_isRetryRequest = false;
                    }

                    var errorMessage = await FormatServiceErrorMessageAsync(httpResponseMessage);
                    await m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                        errorMessage, AppResources.CancelBtnAlert);
                    // Null after the alert, as for a 503 or an exception.
                    return null;
                }
            }
            catch (ServiceAuthenticationException sae)
            {
                throw sae;
            }
            catch (Exception ex)
            {
                await HandleHttpRequestExceptionAsync(ex);

                //Track Error in AppCenter
                var loggingProperties = new Dictionary<string, string>
                {
                    { "LoginId", Settings.LoginId.ToString() },
                };

                Crashes.TrackError(ex, properties: loggingProperties);
                return null;
            }
        }

        /// <summary>
        /// Recomputes the prefix with the same rule as the constructor, and unlike the constructor
        /// also switches back to the production prefix. Requests already built keep the prefix they
        /// were built with.
        /// </summary>
        private void OnUserToggledUseDevEnvironmentSettingEvent()
        {
            if (Settings.UseDevEnvironment && !Settings.UseAltServer)
            {
                m_mobileApiAccountUrl = DevMobileApiAccountUrl;
            }
            else
            {
                m_mobileApiAccountUrl = ProdMobileApiAccountUrl;
            }
        }

        /// <summary>
        /// Merges the fetched list into the cached 'linkedAccounts' entry so the cache ends up
        /// holding exactly the fetched accounts, matched by LinkedAccount equality. An absent key
        /// goes to the KeyNotFoundException clause and a null stored value goes to the early
        /// branch, and both write a fresh copy of the fetched list. Any other exception, including
        /// a failing write, is ignored by the last catch, leaving the old cache in place.
        /// </summary>
        private async Task SaveLinkedAccountsToCacheAsync(IList<LinkedAccount> accounts)
        {
            try
            {
                // Awaiting the Akavache observable yields its value; Akavache signals an absent
                // key with KeyNotFoundException, which is caught below.
                var linkedAccounts = await BlobCache.UserAccount.GetObject<IList<LinkedAccount>>("linkedAccounts");
                if (linkedAccounts == null)
                {
                    await AddLinkedAccountsToCacheAsync(accounts);
                    return;
                }

                // Set whenever anything is added, replaced or removed, so the write below is
                // skipped only when both the fetched and the cached lists were empty.
                var requiresCacheUpdate = false;
                foreach (var account in accounts)
                {
                    // Contains and Remove use LinkedAccount's Equals. A match is removed and the
                    // fresh object appended, so its data replaces the cached copy and it moves to
                    // the end. Trace: cached [A, B, C] with fetched [B, D] gives [A, C, B] after B
                    // and [A, C, B, D] after D.
                    if (linkedAccounts.Contains(account))
                    {
                        linkedAccounts.Remove(account);
                        linkedAccounts.Add(account);
                        requiresCacheUpdate = true;
                    }
                    else
                    {
                        // Duplicates in the fetched list collapse to one entry on this path,
                        // because the second copy matches the first, which is removed and appended
                        // again. AddLinkedAccountsToCacheAsync keeps duplicates as given.
                        linkedAccounts.Add(account);
                        requiresCacheUpdate = true;
                    }
                }

                // ToArray takes a snapshot because removing from linkedAccounts while enumerating
                // it directly would throw InvalidOperationException. Continuing the trace, A and C
                // are not in the fetched list and are removed, leaving [B, D].
                foreach (var linkedAccount in linkedAccounts.ToArray())
                {
                    if (!accounts.Contains(linkedAccount))
                    {
                        // Removal uses the same equality as Contains, so a cached entry survives
                        // only if some fetched account equals it.
                        linkedAccounts.Remove(linkedAccount);
                        requiresCacheUpdate = true;
                    }
                }

                //perform any updates to the cache
                if (requiresCacheUpdate)
                {
                    //save/update to cache
                    await BlobCache.UserAccount.InsertObject<IList<LinkedAccount>>("linkedAccounts", linkedAccounts);
                }
            }
            catch (KeyNotFoundException)
            {
                //should not find a match...so add to cache
                await AddLinkedAccountsToCacheAsync(accounts);
            }
            catch (Exception)
            {
                //ignore any other errors
            }
        }

        /// <summary>
        /// Writes the fetched accounts into a new List so the cache entry does not hold the
        /// caller's list instance. A null list throws from AddRange, and when this is called from
        /// the KeyNotFoundException clause that exception leaves SaveLinkedAccountsToCacheAsync.
        /// </summary>
        private async Task AddLinkedAccountsToCacheAsync(IList<LinkedAccount> accounts)
        {
            var linkedAccounts = new List<LinkedAccount>();
            linkedAccounts.AddRange(accounts);

            // Stored as List<LinkedAccount> under the same 'linkedAccounts' key that
            // SaveLinkedAccountsToCacheAsync reads back as IList<LinkedAccount>.
            await BlobCache.UserAccount.InsertObject<List<LinkedAccount>>("linkedAccounts", linkedAccounts);
        }
    }
}
