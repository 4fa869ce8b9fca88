/*
 * Backs the forgot-password page. Initialize pre-fills Username from the stored setting when one
 * exists. ResetPasswordCommand checks that the name is not blank, sets IsBusy, verifies internet
 * access and database reachability, and asks IAccountDataService to start a password reset. On
 * success it navigates to ResetPasswordPage, passing the username.
 * AlreadyGotPasswordResetCodeCommand goes to the same page without parameters for users who
 * already hold a code. Analytics events here carry only a status and no LoginId.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelvaDex.CommonCode.Exceptions;
using MelvaDex.VelvaRex.DataServices;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Settings = MelvaDex.CommonCode.Helpers.Settings;
using AppResources = MelvaDex.VelvaRex.Resources.AppResources;

namespace MelvaDex.VelvaRex.ViewModels
{
    /// <summary>
    /// View model for the forgot-password page; IsBusy, Title and SetProperty are inherited from
    /// ViewModelBase.
    /// </summary>
    public class ForgotPasswordPageViewModel : ViewModelBase
    {
        private const string Tag                               = "ForgotPasswordPageViewModel - ";
        private const string ForgotPasswordPageEventTag        = "ForgotPasswordPage: ";
        /// <summary>
        /// Shared event name for every reset analytics call; the Status property separates the
        /// outcomes.
        /// </summary>
        private const string ResetPasswordButtonTapped         = ForgotPasswordPageEventTag + "Reset password button tapped";
        private const string AlreadyGotPasswordResetCodeLinkTapped = ForgotPasswordPageEventTag + "Already got password reset code link tapped";
        private const string RequestResetPasswordValue         = " - Request to reset password";
        
        private readonly IStatusDataService   m_statusDataService;
        private readonly INavigationService   m_navigationService;
        private readonly IPageDialogService   m_dialogService;
        private readonly IAccountDataService  m_accountDataService;

        private string               m_username;
        private DelegateCommand      m_resetPasswordCommand;
        private DelegateCommand      m_alreadyGotPasswordResetCodeCommand;

        public ForgotPasswordPageViewModel(IStatusDataService statusDataService,
                                           INavigationService navigationService,
                                           IPageDialogService dialogService,
                                           IAccountDataService accountDataService)
            : base(navigationService, dialogService)
        {
            m_statusDataService  = statusDataService;
            m_navigationService  = navigationService;
            m_dialogService      = dialogService;
            m_accountDataService = accountDataService;
        }

        public string Username
        {
            get => m_username;
            set => SetProperty(ref m_username, value);
        }


        /// <summary>
        /// Pre-filling only when the stored value is not blank leaves Username null on a first
        /// visit, rather than set to an empty or whitespace string.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.ForgotPasswordTitlePage;

            if (!string.IsNullOrWhiteSpace(Settings.Username))
            {
                Username = Settings.Username;
            }
            
            base.Initialize(parameters);
        }




        /// <summary>
        /// Cached on first use; ObservesProperty re-queries CanResetPassword whenever IsBusy
        /// changes, so repeated taps are ignored during a request.
        /// </summary>
        public DelegateCommand ResetPasswordCommand =>
            m_resetPasswordCommand ?? (m_resetPasswordCommand = new DelegateCommand(ResetPassword, CanResetPassword).ObservesProperty(() => IsBusy));

        private bool CanResetPassword()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Async void command handler; the stages run in order: validation, analytics, busy flag,
        /// connectivity, database check, reset request.
        /// </summary>
        private async void ResetPassword()
        {
            // A blank username stops here with an alert, before IsBusy is set.
            if (!await ValidateUsernameAsync())
            {
                Analytics.TrackEvent(ResetPasswordButtonTapped, new Dictionary<string, string>
                {
                    { "Status", "Client side validation failed" }
                });
                return;
            }

            Analytics.TrackEvent(ResetPasswordButtonTapped, new Dictionary<string, string>
            {
                { "Status", "Client side validation passed" }
            });

            // Cleared at the end of the method on every branch shown below.
            IsBusy = true;

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // A false result here produces no alert and no analytics; the method only clears
                // IsBusy.
                if (await m_statusDataService.IsDatabaseReachableAsync(false))
                {
                    // No try/catch surrounds this call, and a false result shows no alert to the
                    // user.
                    if (await m_accountDataService.RequestResetPasswordAsync(Username))
                    {
                        Analytics.TrackEvent(ResetPasswordButtonTapped, new Dictionary<string, string>
                        {
                            { "Status", "Success - Request to reset password" }
                        });

                        // The key "username" is the parameter name the reset page receives.
                        var parameters = new NavigationParameters
                        {
                            {"username", Username}
                        };

                        // Awaited while IsBusy is still true, so the flag is cleared only after
                        // the navigation call completes.
                        await m_navigationService.NavigateAsync("ResetPasswordPage", parameters);
                    }
                    else
                    {
                        // Only analytics records the failure; the user stays on the page without
                        // an alert.
                        Analytics.TrackEvent(ResetPasswordButtonTapped, new Dictionary<string, string>
                        {
                            { "Status", "Failed - Request to reset password" }
                        });
                    }
                }
            }
            else
            {
                // Offline users get an alert and no request is made.
                await m_dialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert, AppResources.NoNetworkConnectionMessageAlert, AppResources.CancelBtnAlert);
            }

            IsBusy = false;
        }
        
        

        /// <summary>
        /// Always enabled; it does not observe IsBusy.
        /// </summary>
        public DelegateCommand AlreadyGotPasswordResetCodeCommand =>
            m_alreadyGotPasswordResetCodeCommand ?? (m_alreadyGotPasswordResetCodeCommand = new DelegateCommand(ExecuteAlreadyGotPasswordResetCodeCommand, CanExecuteAlreadyGotPasswordResetCodeCommand));

        private bool CanExecuteAlreadyGotPasswordResetCodeCommand()
        {
            return true;
        }

        /// <summary>
        /// Navigates without the username parameter, so the reset page gets no pre-filled name from
        /// this route.
        /// </summary>
        private async void ExecuteAlreadyGotPasswordResetCodeCommand()
        {
            Analytics.TrackEvent(AlreadyGotPasswordResetCodeLinkTapped);
            await m_navigationService.NavigateAsync("ResetPasswordPage");
        }

        /// <summary>
        /// Only blankness is checked; any non-blank text is passed to the server unchanged.
        /// </summary>
        private async Task<bool> ValidateUsernameAsync()
        {
            if (string.IsNullOrWhiteSpace(Username))
            {
                await m_dialogService.DisplayAlertAsync(AppResources.MissingRequiredUsernameTitleAlert, AppResources.MissingUsernameMessageAlert, AppResources.CancelBtnAlert);
                return false;
            }

            return true;
        }
    }
}
