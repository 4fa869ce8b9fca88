/*
 * Sends a booking's itinerary or vouchers to one or more email addresses by POSTing form-encoded
 * fields to the correspondence API, through an HttpClient built by the base class. Each string[]
 * overload joins its arrays into delimited strings and delegates to the matching single-string
 * method, which does the request and all response handling. A 200 returns true; a 503 or any other
 * failure shows a dialog and returns false; a first 401 throws ServiceAuthenticationException to
 * the caller. The m_isRetryRequest flag is one field shared by both send methods. The relative
 * path prefix is set at construction and again whenever the dev-environment toggle event fires.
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
    public class CorrespondenceDataService : DataServiceBase, ICorrespondenceDataService
    {
        private const string Tag = nameof(CorrespondenceDataService) + " - ";

        private const string ProdMobileApiCorrespondenceUrl = "/app/correspondence/";

        private const string DevMobileApiCorrespondenceUrl = "/correspondence/";

        private readonly IEventAggregator m_eventAggregator;
        private readonly IIdentityDataService m_identityDataService;
        private readonly IPageDialogService m_dialogService;

        /// <summary>
        /// Set by the first 401 and cleared by every other outcome, so a 401 that follows a 401
        /// falls through to the error dialog instead of throwing again.
        /// </summary>
        private bool m_isRetryRequest;

        /// <summary>
        /// Relative path appended to the client's BaseAddress; starts as the production prefix and
        /// changes only in the constructor or the toggle handler.
        /// </summary>
        private string m_mobileApiCorrespondenceUrl = ProdMobileApiCorrespondenceUrl;

        public CorrespondenceDataService(IEventAggregator eventAggregator,
                                         IIdentityDataService identityDataService,
            							 IPageDialogService dialogService,
                                         IAppDataHelper appDataHelper)
            : base(dialogService, appDataHelper)
        {
            m_eventAggregator = eventAggregator;
            m_identityDataService = identityDataService;
            m_dialogService = dialogService;

            // Subscribing here keeps the path prefix in step with the environment setting for the
            // lifetime of this service.
            m_eventAggregator.GetEvent<UserToggledUseDevEnvironmentSettingEvent>().Subscribe(OnUserToggledUseDevEnvironmentSettingEvent);

            // The dev prefix is used only for the dev environment without the alternate server;
            // the alternate server keeps the production prefix, matching what the toggle handler
            // chooses.
            if (Settings.UseDevEnvironment && !Settings.UseAltServer)
            {
                this.m_mobileApiCorrespondenceUrl = DevMobileApiCorrespondenceUrl;
            }
        }

        public async Task<bool> SendItinerary(string bookingNodeId,
                                              string recipientEmailAddress,
                                              bool includeSensitiveData)
        {
            // Each call builds a new HttpRequestMessage, since a request message cannot be sent
            // more than once.
            var request = new HttpRequestMessage(HttpMethod.Post, this.m_mobileApiCorrespondenceUrl + "itinerary");

            // The boolean goes in as bool.ToString(), so the form value is "True" or "False".
            var requestContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>() {
                new KeyValuePair<string, string>("bookingNodeId", bookingNodeId),
                new KeyValuePair<string, string>("recipientEmailAddress", recipientEmailAddress),
                new KeyValuePair<string, string>("includeSensitiveData", includeSensitiveData.ToString())
            });
            requestContent.Headers.ContentType = new MediaTypeHeaderValue(@"application/x-www-form-urlencoded");
            request.Content = requestContent;

            try
            {
                // Authenticated with the stored access token, unlike SendVoucher; the base class
                // adds the Authorization header only when the token is not blank.
                var client = await GetHttpClientAsync(Settings.AccessToken, false, "2.0");
                var response = await client.SendAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    this.m_isRetryRequest = false;

                    return true;
                }
                else
                {
                    if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        this.m_isRetryRequest = false;

                        await this.m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert, AppResources.ServiceUnavailableMessageAlert,
                                                                     AppResources.CancelBtnAlert);

                        return false;
                    }
                    else
                    {
                        // The first 401 sets the flag and throws, leaving the reaction to the
                        // caller; if the flag was already set, it is cleared and the code drops to
                        // the generic error alert below.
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
                            this.m_isRetryRequest = false;
                        }
                    }
                }

                // Reached only for a repeated 401 or a status other than 200, 503 and 401; the
                // message text comes from the response body when it holds a usable service status.
                var displayMessage = await FormatServiceErrorMessageAsync(response);

                await this.m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert, displayMessage,
                                                             AppResources.CancelBtnAlert);

                return false;
            }
            catch (ServiceAuthenticationException)
            {
                // Rethrown here so the general catch below does not turn the authentication signal
                // into an error dialog and a false result.
                throw;
            }
            catch (System.Exception ex)
            {
                // Covers network failures, timeouts and errors while reading or parsing the error
                // body: the user sees a generic request-failure alert, the error is reported to
                // App Center with the booking and login ids, and false is returned.
                await this.HandleHttpRequestExceptionAsync(ex);

                var properties = new Dictionary<string, string> { { "BookingId", bookingNodeId }, { "LoginId", Settings.LoginId.ToString() } };
                Crashes.TrackError(ex, properties);

                return false;
            }
        }

        public async Task<bool> SendItinerary(string bookingNodeId,
                                              string[] recipientEmailAddresses,
                                              bool includeSensitiveData)
        {
            // For example ["a", "b"] becomes "a;b"; a null array throws before any request is
            // made, because the join sits outside the try block.
            var recipientEmailAddressesAsString = string.Join(";", recipientEmailAddresses);

            return await this.SendItinerary(bookingNodeId, recipientEmailAddressesAsString, includeSensitiveData);
        }

        public async Task<bool> SendVoucher(string bookingNodeId,
                                            string productNodeIds,
                                            string recipientEmailAddress)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, this.m_mobileApiCorrespondenceUrl + "vouchers");

            var requestContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>() {
                new KeyValuePair<string, string>("bookingNodeId", bookingNodeId),
                new KeyValuePair<string, string>("productNodeIds", productNodeIds),
                new KeyValuePair<string, string>("recipientEmailAddress", recipientEmailAddress)
            });
            requestContent.Headers.ContentType = new MediaTypeHeaderValue(@"application/x-www-form-urlencoded");
            request.Content = requestContent;

            try
            {
                // Sent with an empty token, so this request carries no Authorization header; the
                // 401 branch below still applies if the server refuses it.
                var client = await GetHttpClientAsync(string.Empty, false, "2.0");
                var response = await client.SendAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    this.m_isRetryRequest = false;

                    return true;
                }
                else
                {
                    if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        this.m_isRetryRequest = false;

                        await this.m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert, AppResources.ServiceUnavailableMessageAlert,
                                                                     AppResources.CancelBtnAlert);

                        return false;
                    }
                    else
                    {
                        // Same 401 handling as SendItinerary, using the same shared flag.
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
                            this.m_isRetryRequest = false;
                        }
                    }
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

                // Unlike the itinerary path, only the booking id is attached to the crash report.
                var properties = new Dictionary<string, string> { { "BookingId", bookingNodeId } };
                Crashes.TrackError(ex, properties);

                return false;
            }
        }

        public async Task<bool> SendVoucher(string bookingNodeId,
                                            string[] productNodeIds,
                                            string[] recipientEmailAddresses)
        {
            // Product ids are joined with "|" and addresses with ";", for example ["p1", "p2"]
            // gives "p1|p2"; an empty array gives an empty string, which is still sent.
            var productNodeIdsAsString = string.Join("|", productNodeIds);
            var recipientEmailAddressesAsString = string.Join(";", recipientEmailAddresses);

            return await this.SendVoucher(bookingNodeId, productNodeIdsAsString, recipientEmailAddressesAsString);
        }

        /// <summary>
        /// Re-evaluates both settings on every toggle, so switching dev off, or turning on the
        /// alternate server, restores the production prefix.
        /// </summary>
        private void OnUserToggledUseDevEnvironmentSettingEvent()
        {
            if (Settings.UseDevEnvironment && !Settings.UseAltServer)
            {
                this.m_mobileApiCorrespondenceUrl = DevMobileApiCorrespondenceUrl;
            }
            else
            {
                this.m_mobileApiCorrespondenceUrl = ProdMobileApiCorrespondenceUrl;
            }
        }
    }
}
