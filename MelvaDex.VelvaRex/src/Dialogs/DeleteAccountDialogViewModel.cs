/*
 * Backs a Prism dialog that asks for the current password and deletes the signed-in account. The
 * delete command first checks that the password is not blank and logs an analytics event with the
 * validation outcome. It then requires internet access and a reachable database before calling the
 * account service. If that call throws an authentication exception, the token is refreshed and the
 * delete is retried once. Only a successful delete closes the dialog, passing an
 * "isAccountDeleted" flag, while cancel closes it with empty parameters.
 */
using System;
using MelvaDex.CommonCode.Exceptions;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.VelvaRex.DataServices;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Services;
using Prism.Services.Dialogs;
using Xamarin.Essentials;

namespace MelvaDex.VelvaRex.Dialogs
{
	public class DeleteAccountDialogViewModel : DialogViewModelBase, IDialogAware
	{
        #region -- Public event --

        /// <summary>
        /// Raised to close the dialog. The parameters it carries are what the code that opened the
        /// dialog receives.
        /// </summary>
        public event Action<IDialogParameters> RequestClose;

        #endregion


        #region -- Private members --

        private const string Tag = "DeleteAccountDialogViewModel - ";
        private const string DeleteAccountDialogEventTag = "DeleteAccountDialog: ";

        //Event tag name
        private const string DeleteAccountButtonTapped = DeleteAccountDialogEventTag + "Delete account button tapped";

        private const string CancelButtonTapped = DeleteAccountDialogEventTag + "Cancel button tapped";

        private readonly IStatusDataService m_statusDataService;
        private readonly IPageDialogService m_pageDialogService;
        private readonly IIdentityDataService m_identityDataService;
        private readonly IAccountDataService m_accountDataService;

        /// <summary>
        /// Bound to the password field in the view, and read by both validation and the delete
        /// call.
        /// </summary>
        private string m_password;

        #endregion


        #region -- Public properties --

        public string Password
        {
            get => m_password;
            set => SetProperty(ref m_password, value);
        }

        #endregion


        #region -- Constructor --

        public DeleteAccountDialogViewModel(
            IStatusDataService statusDataService,
            IPageDialogService pageDialogService,
            IIdentityDataService identityDataService,
            IAccountDataService accountDataService)
        {
            m_statusDataService = statusDataService;
            m_pageDialogService = pageDialogService;
            m_identityDataService = identityDataService;
            m_accountDataService = accountDataService;

            DeleteAccountCommand = new DelegateCommand(OnDeleteAccountTapped);
            CancelCommand = new DelegateCommand(OnCancelTapped);
        }

        #endregion


        #region -- Overrides --

        /// <summary>
        /// Closing is never blocked, not even while a delete is in progress.
        /// </summary>
        public bool CanCloseDialog() => true;

        public void OnDialogClosed()
        {
            Console.WriteLine(Tag + "Dialog closed");
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            Console.WriteLine(Tag + "Dialog opended");
        }

        #endregion


        #region -- Public commands --

        public DelegateCommand DeleteAccountCommand { get; }
        public DelegateCommand CancelCommand { get; }

        #endregion


        #region -- Private helper methods

        private async void OnDeleteAccountTapped()
        {
            // Validation shows its own alert on failure, so this branch only logs the event and
            // returns.
            var isFormOk = await ValidateFieldsAsync();

            if (!isFormOk)
            {
                Analytics.TrackEvent(DeleteAccountButtonTapped, new System.Collections.Generic.Dictionary<string, string>
                {
                    {"Status", "Client side validation failed"},
                    {"LoginId", Settings.LoginId.ToString()}
                });

                return;
            }

            Analytics.TrackEvent(DeleteAccountButtonTapped, new System.Collections.Generic.Dictionary<string, string>
            {
                {"Status", "Client side validation passed"},
                {"LoginId", Settings.LoginId.ToString()}
            });

            // Set before the network checks and cleared at the end, whether the delete succeeded,
            // failed, or there was no network.
            IsBusy = true;
			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // If the database is unreachable, no alert is shown and the dialog simply stays
                // open.
                var isDatabaseReachable = await m_statusDataService.IsDatabaseReachableAsync(false);

                if (isDatabaseReachable)
                {
                    var isAccountDeleted = false;

                    try
                    {
                        // The inner try handles an expired session by refreshing the token and
                        // retrying once. The outer catch logs any other failure, including one
                        // from the refresh or the retry, so isAccountDeleted stays false.
                        try
                        {
                            isAccountDeleted = await m_accountDataService.DeleteAccountAsync(Password);
                        }
                        catch (ServiceAuthenticationException)
                        {
                            var refreshResult = await m_identityDataService.RefreshTokenAsync();

                            // If the refresh fails, no retry is made and the account is not
                            // deleted.
                            if (refreshResult)
                            {
                                isAccountDeleted = await m_accountDataService.DeleteAccountAsync(Password);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(Tag + ex.Message);
                    }

                    // When the delete fails, the dialog stays open with no message, so the user
                    // can try again.
                    if (isAccountDeleted)
                    {
						RequestClose(new DialogParameters { { "isAccountDeleted", true } });
                    }
                }
            }
            else
            {
				await m_pageDialogService.DisplayAlertAsync(Resources.AppResources.NoNetworkConnectionTitleAlert,
					Resources.AppResources.NoNetworkConnectionMessageAlert, Resources.AppResources.CancelBtnAlert);
            }
            IsBusy = false;
        }

        /// <summary>
        /// No "isAccountDeleted" key is sent, which lets the receiver tell a cancel apart from a
        /// completed deletion.
        /// </summary>
        private void OnCancelTapped()
        {
            Analytics.TrackEvent(CancelButtonTapped);

            RequestClose(new DialogParameters
            {

            });
        }

        /// <summary>
        /// Returns false for a null, empty or whitespace-only password, for example "   ", after
        /// showing the missing-password alert.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> ValidateFieldsAsync()
        {
            if (string.IsNullOrWhiteSpace(Password))
            {
                await m_pageDialogService.DisplayAlertAsync(
                    Resources.AppResources.MissingCurrentPasswordTitleAlert,
                    Resources.AppResources.MissingCurrentPasswordForDeleteAccountMessageAlert,
                    Resources.AppResources.CancelBtnAlert);

                return false;
            }

            return true;
        }

        #endregion
    }
}
