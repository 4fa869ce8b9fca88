/*
 * Builds a new HttpClient for each request, picking its base address from the environment
 * settings, and provides the shared alert helpers that data services use on failure. In the dev
 * environment it first looks for alternate-server details in the cached account, then in Settings,
 * and otherwise uses the dev app or identity address; outside dev it always uses the production
 * address. Every client gets a 60-second timeout, api-version, User-Agent and no-cache headers,
 * plus an Authorization header when a non-blank token is given. As a side effect, the
 * cached-account check records in Settings whether alternate-server details exist.
 */
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models;
using MelvaDex.VelvaRex.Services;
using MelvaDex.VelvaRex.Resources;
using Akavache;
using Newtonsoft.Json;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Reactive.Linq;

namespace MelvaDex.VelvaRex.DataServices
{
    public class DataServiceBase
    {
        private const string Tag = nameof(DataServiceBase) + " - ";

        private const string ProdMobileApiBaseAddress = "https://api.mobile-backend.example";

        private const string DevMobileApiBaseAppAddress = "http://app.dev-tunnel.example";
        private const string DevMobileApiBaseIdentityAddress = "http://identity.dev-tunnel.example";

        private const string ApiVersionHeader = "api-version";
        private const string UserAgentHeader = "User-Agent";
        private const string HostHeader = "Host";
        private const string UserAgentHeaderPrefixValue = "SYMERIOLeisureMobileApp/";

        private const string UnknownAppVersionValue = "0.0.0.0";

        private readonly IPageDialogService m_dialogService;
        private readonly IAppDataHelper m_appDataHelper;

        public DataServiceBase(IPageDialogService dialogService, IAppDataHelper appDataHelper)
        {
            this.m_dialogService = dialogService;
            this.m_appDataHelper = appDataHelper;
        }

        /// <summary>
        /// Each call returns a fresh client with its own default headers, so headers set for one
        /// request never leak into another; the caller owns the client.
        /// </summary>
        protected async Task<HttpClient> GetHttpClientAsync(string accessToken = "", bool isIdentityServerRequest = false, string apiVersion = "2.0")
        {

            var client = new HttpClient();
            if (Settings.UseDevEnvironment)
            {
                var account = await GetAccountDetailsFromCacheAsync();

                if (account != null)
                {
                    if (!string.IsNullOrWhiteSpace(account.AltServerIpAddress) && !string.IsNullOrWhiteSpace(account.AltServerHostHeader))
                    {
                        // Stored in Settings so other code can tell whether the cached account
                        // offers an alternate server.
                        Settings.IsAltServerDetailsAvailable = true;

                        if (Settings.UseAltServer)
                        {
                            // The alternate server is reached by IP over https, and the explicit
                            // Host header names the site that requests are meant for.
                            client.BaseAddress = new Uri($"https://{account.AltServerIpAddress}");
                            client.DefaultRequestHeaders.Add(HostHeader, account.AltServerHostHeader);
                        }
                        else
                        {
                            SetDevServerBaseAddress(isIdentityServerRequest, client);
                        }
                    }
                    else
                    {
                        Settings.IsAltServerDetailsAvailable = false;

                        SetDevServerBaseAddress(isIdentityServerRequest, client);
                    }
                }
                else if (!string.IsNullOrWhiteSpace(Settings.AltServerIpAddress) && !string.IsNullOrWhiteSpace(Settings.AltServerHostHeader))
                {
                    if (Settings.UseAltServer)
                    {
                        client.BaseAddress = new Uri($"https://{Settings.AltServerIpAddress}");
                        client.DefaultRequestHeaders.Add(HostHeader, Settings.AltServerHostHeader);
                    }
                    else
                    {
                        SetDevServerBaseAddress(isIdentityServerRequest, client);
                    }
                }
                else
                {
                    SetDevServerBaseAddress(isIdentityServerRequest, client);
                }

            }
            else
            {
                client.BaseAddress = new Uri(ProdMobileApiBaseAddress);
            }

            client.Timeout = new TimeSpan(0, 0, 60);

            if (!string.IsNullOrWhiteSpace(accessToken))
            {
                // The scheme comes from Settings.TokenType, so a blank token (as SendVoucher
                // passes) leaves the request unauthenticated.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Settings.TokenType, accessToken);
            }

            var appVersion = UnknownAppVersionValue;
            try
            {
                // Any failure to read the version keeps the fallback value, so the User-Agent
                // header is always present.
                appVersion = this.m_appDataHelper.GetApplicationVersionName();
            }
            catch (Exception)
            {

            }

            client.DefaultRequestHeaders.Add(ApiVersionHeader, apiVersion);
            client.DefaultRequestHeaders.Add(UserAgentHeader, $"{UserAgentHeaderPrefixValue}{appVersion}");

            var cacheControl = new CacheControlHeaderValue();
            cacheControl.NoCache = true;
            client.DefaultRequestHeaders.CacheControl = cacheControl;

            return client;
        }

        /// <summary>
        /// The exception itself is not used; every failure shows the same generic title and
        /// message.
        /// </summary>
        protected async Task HandleHttpRequestExceptionAsync(Exception ex)
        {
            await this.m_dialogService.DisplayAlertAsync(AppResources.HttpRequestErrorTitleAlert, AppResources.HttpRequestErrorMessageAlert,
                                                         AppResources.CancelBtnAlert);
        }

        /// <summary>
        /// A body that is not JSON makes DeserializeObject throw, which propagates to the caller;
        /// an empty body yields null and the fallback text.
        /// </summary>
        protected async Task<string> FormatServiceErrorMessageAsync(HttpResponseMessage response)
        {
            var responseContent = await response.Content.ReadAsStringAsync();
            var serviceStatus = JsonConvert.DeserializeObject<ServiceStatus>(responseContent);

            string displayMessage;
            // For example status 400 with message "Bad date" and code 1234 gives "Bad date", a
            // blank line, then "[400] [1234]"; without a message or with code 0 it gives
            // "BadRequest", a blank line, then "[400]".
            if (serviceStatus != null && !string.IsNullOrWhiteSpace(serviceStatus.Message) && serviceStatus.Code != 0L)
            {
                displayMessage = string.Format($"{serviceStatus.Message}{Environment.NewLine}{Environment.NewLine}[{(int)response.StatusCode}] [{serviceStatus.Code}]",
                                               Environment.NewLine);
            }
            else
            {
                displayMessage = string.Format($"{response.StatusCode}{Environment.NewLine}{Environment.NewLine}[{(int)response.StatusCode}]");
            }

            return displayMessage;
        }

        #region Private methods

        /// <summary>
        /// Reads the object stored under the "account" key in Akavache's user-account cache; a
        /// missing key or any other error returns null, which sends GetHttpClientAsync to the
        /// Settings fallback.
        /// </summary>
        private async Task<Account> GetAccountDetailsFromCacheAsync()
        {
            try
            {
                return await Akavache.BlobCache.UserAccount.GetObject<Account>("account");
            }
            catch (KeyNotFoundException)
            {

            }
            catch (Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// Identity-server requests go to the dev identity address and all others to the dev app
        /// address.
        /// </summary>
        private static void SetDevServerBaseAddress(bool isIdentityServerRequest, HttpClient client)
        {
            if (isIdentityServerRequest)
            {
                client.BaseAddress = new Uri(DevMobileApiBaseIdentityAddress);
            }
            else
            {
                client.BaseAddress = new Uri(DevMobileApiBaseAppAddress);
            }
        }

        #endregion
    }
}
