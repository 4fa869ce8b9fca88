using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using MelvaDex.CommonCode.Events;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.VelvaRex.Services;
using MelvaDex.VelvaRex.Resources;
using Microsoft.AppCenter.Crashes;
using Prism.Events;
using Prism.Services;

namespace MelvaDex.VelvaRex.DataServices
{
    /// <summary>
    /// Checks that the mobile API and its database answer. Callers skip their operation when a check
    /// returns false, so the reason is shown here unless the caller masks errors.
    /// </summary>
    public class StatusDataService : DataServiceBase, IStatusDataService
    {
        private const string Tag = nameof(StatusDataService) + " - ";

        private const string ProdMobileApiStatusUrl = "/app/status/";

        /// <summary>
        /// The dev server takes the path without the "/app" prefix.
        /// </summary>
        private const string DevMobileApiStatusUrl = "/status/";

        private const string DatabaseStatusPath = "database";

        private readonly IEventAggregator m_eventAggregator;
        private readonly IPageDialogService m_dialogService;

        private string m_mobileApiStatusUrl = ProdMobileApiStatusUrl;

        public StatusDataService(IEventAggregator eventAggregator,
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
                this.m_mobileApiStatusUrl = DevMobileApiStatusUrl;
            }
        }

        #region API Methods

        /// <summary>
        /// GET /app/status/ answers 200 while the service runs.
        /// </summary>
        public async Task<bool> IsSystemReachableAsync()
        {
            return await this.IsReachableAsync(this.m_mobileApiStatusUrl, false);
        }

        /// <summary>
        /// GET /app/status/database answers 200 while the service can reach its data. With
        /// maskErrors set, a failure returns false without an alert, as background checks need.
        /// </summary>
        public async Task<bool> IsDatabaseReachableAsync(bool maskErrors = false)
        {
            return await this.IsReachableAsync(this.m_mobileApiStatusUrl + DatabaseStatusPath, maskErrors);
        }

        #endregion

        #region Private Methods

        private async Task<bool> IsReachableAsync(string relativeUrl, bool maskErrors)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, relativeUrl);

            try
            {
                // The check is anonymous, so it also answers while the user is logged out.
                var client = await GetHttpClientAsync("", false, "2.0");
                var response = await client.SendAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }

                if (!maskErrors)
                {
                    if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        await this.m_dialogService.DisplayAlertAsync(AppResources.ServiceUnavailableTitleAlert, AppResources.ServiceUnavailableMessageAlert,
                                                                     AppResources.CancelBtnAlert);
                    }
                    else
                    {
                        var displayMessage = await FormatServiceErrorMessageAsync(response);

                        await this.m_dialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert, displayMessage,
                                                                     AppResources.CancelBtnAlert);
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                if (!maskErrors)
                {
                    await this.HandleHttpRequestExceptionAsync(ex);
                }

                Crashes.TrackError(ex);

                return false;
            }
        }

        private void OnUserToggledUseDevEnvironmentSettingEvent()
        {
            if (Settings.UseDevEnvironment && !Settings.UseAltServer)
            {
                this.m_mobileApiStatusUrl = DevMobileApiStatusUrl;
            }
            else
            {
                this.m_mobileApiStatusUrl = ProdMobileApiStatusUrl;
            }
        }

        #endregion
    }
}
