/*
 * Backs a change-password page. ExecuteSaveChangesCommand first runs ValidateFieldsAsync. It then
 * sets IsBusy, checks internet access and database reachability, and calls
 * IAccountDataService.ChangePasswordAsync with CurrentPassword and NewPassword. An authentication
 * failure leads to one token refresh through IIdentityDataService and a single retry. Success
 * shows a confirmation alert and navigates back, while failure shows an error alert and keeps the
 * page open. Each outcome is sent to App Center analytics together with the stored LoginId, and
 * both commands observe IsBusy so neither can run during a save.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelvaDex.CommonCode.Exceptions;
using MelvaDex.VelvaRex.DataServices;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Settings = MelvaDex.CommonCode.Helpers.Settings;
using AppResources = MelvaDex.VelvaRex.Resources.AppResources;

namespace MelvaDex.VelvaRex.ViewModels
{
    /// <summary>
    /// View model for the change-password page; IsBusy, Title and SetProperty come from
    /// ViewModelBase.
    /// </summary>
    public class ChangePasswordPageViewModel : ViewModelBase
    {
        private const string Tag                               = "ChangePasswordPageViewModel - ";
        private const string ChangePasswordPageEventTag        = "ChangePasswordPage: ";
        /// <summary>
        /// Event name shared by every analytics call from the save command; the Status property
        /// tells apart validation failure, validation success, changed and not changed.
        /// </summary>
        private const string SaveChangesButtonTapped           = ChangePasswordPageEventTag + "Save changes button tapped";
        private const string CancelButtonTapped                = ChangePasswordPageEventTag + "Cancel button tapped";
        
        private readonly IStatusDataService   m_statusDataService;
        private readonly INavigationService   m_navigationService;
        private readonly IPageDialogService   m_dialogService;
        private readonly IIdentityDataService m_identityDataService;
        private readonly IAccountDataService  m_accountDataService;

        private string               m_newPassword;
        /// <summary>
        /// Read by ValidateFieldsAsync as the only confirmation check; nothing in this class sets
        /// it, so validation passes only when it is set to true from outside.
        /// </summary>
        private bool                 m_isNewPasswordConfirmationValid;
        private string               m_confirmNewPassword;
        private string               m_currentPassword;
        private DelegateCommand      m_saveChangesCommand;
        private DelegateCommand      m_cancelCommand;


        public ChangePasswordPageViewModel(IStatusDataService statusDataService, 
                                           INavigationService navigationService, 
                                           IPageDialogService dialogService,
                                           IIdentityDataService identityDataService, 
                                           IAccountDataService accountDataService)
            : base(navigationService, dialogService)
        {
            m_statusDataService   = statusDataService;
            m_navigationService   = navigationService;
            m_dialogService       = dialogService;
            m_identityDataService = identityDataService;
            m_accountDataService  = accountDataService;
        }

        public string NewPassword
        {
            get => m_newPassword;
            set => SetProperty(ref m_newPassword, value);
        }

        /// <summary>
        /// The class itself never compares NewPassword and ConfirmNewPassword; it trusts this flag
        /// instead.
        /// </summary>
        public bool IsNewPasswordConfirmationValid
        {
            get => m_isNewPasswordConfirmationValid;
            set => SetProperty(ref m_isNewPasswordConfirmationValid, value);
        }

        public string ConfirmNewPassword
        {
            get => m_confirmNewPassword;
            set => SetProperty(ref m_confirmNewPassword, value);
        }

        public string CurrentPassword
        {
            get => m_currentPassword;
            set => SetProperty(ref m_currentPassword, value);
        }

        /// <summary>
        /// Sets the localized page title before handing the navigation parameters to the base
        /// class.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.ChangePasswordTitlePage;            
            base.Initialize(parameters);
        }



        /// <summary>
        /// Created lazily on first access and then cached. ObservesProperty makes Prism re-query
        /// CanExecuteSaveChangesCommand whenever IsBusy raises a change notification, so the button
        /// is disabled while a save runs.
        /// </summary>
        public DelegateCommand SaveChangesCommand =>
            m_saveChangesCommand ?? (m_saveChangesCommand = new DelegateCommand(ExecuteSaveChangesCommand, CanExecuteSaveChangesCommand).ObservesProperty(() => IsBusy));

        private bool CanExecuteSaveChangesCommand()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Async void command handler: validate, record analytics, then try the change with at most
        /// one token refresh, and report the result in an alert.
        /// </summary>
        private async void ExecuteSaveChangesCommand()
        {
            // Validation runs before IsBusy is set, so any alert it shows appears while the
            // command is still enabled.
            if (!await ValidateFieldsAsync())
            {
                Analytics.TrackEvent(SaveChangesButtonTapped, new Dictionary<string, string>
                {
                    { "Status", "Client side validation failed" },
                    { "LoginId", Settings.LoginId.ToString() }
                });
                return;
            }

            Analytics.TrackEvent(SaveChangesButtonTapped, new Dictionary<string, string>
            {
                { "Status", "Client side validation passed" },
                { "LoginId", Settings.LoginId.ToString() }
            });

            // Set only after validation passes; the reset at the end of the method runs on the
            // offline branch, the unreachable-database branch and after an attempt.
            IsBusy = true;
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // When this returns false, no alert or analytics event follows; control falls
                // through to clearing IsBusy.
                if (await m_statusDataService.IsDatabaseReachableAsync(false))
                {
                    // Starts false so that a refresh returning false, which skips the retry, is
                    // reported as a failed change.
                    var isPasswordChanged = false;
                    try
                    {
                        // ServiceAuthenticationException triggers a token refresh and retry; any
                        // other exception is treated as a failed password change.
                        isPasswordChanged = await m_accountDataService.ChangePasswordAsync(CurrentPassword, NewPassword);
                    }
                    catch (ServiceAuthenticationException)
                    {
                        // It's possible the token has expired, so we should use the refresh token (if any) to get a new token and try again

                        if (await m_identityDataService.RefreshTokenAsync())
                        {
                            // Api service request/response must repeat for tokens to be refreshed correctly,
                            // so we invoke the Api service here for the second time since it previously failed with 
                            // an authentication error.

                            try
                            {
                                // Second and last attempt; if it fails, no further refresh is
                                // tried.
                                isPasswordChanged = await m_accountDataService.ChangePasswordAsync(CurrentPassword, NewPassword);
                            }
                            catch (Exception)
                            {
                                isPasswordChanged = false;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        isPasswordChanged = false;
                    }

                    // A false return from the service and a caught exception both arrive here as
                    // false and take the failure branch.
                    if (isPasswordChanged)
                    {
                        Analytics.TrackEvent(SaveChangesButtonTapped, new Dictionary<string, string>
                        {
                            { "Status", "Success - Password changed" },
                            { "LoginId", Settings.LoginId.ToString() }
                        });

                        // Awaited, so navigating back happens only after the user dismisses the
                        // alert.
                        await m_dialogService.DisplayAlertAsync(AppResources.ChangePasswordStatusTitleAlert, AppResources.ChangePasswordStatusMessageAlert, AppResources.CancelBtnAlert);

                        await m_navigationService.GoBackAsync();
                    }
                    else
                    {
                        Analytics.TrackEvent(SaveChangesButtonTapped, new Dictionary<string, string>
                        {
                            { "Status", "Failed - Password not changed" },
                            { "LoginId", Settings.LoginId.ToString() }
                        });

                        // The page stays open with the entered values, so the user can correct
                        // them and tap save again.
                        await m_dialogService.DisplayAlertAsync(AppResources.ChangePasswordStatusTitleAlert, AppResources.ChangePasswordErrorStatusMessageAlert, AppResources.CancelBtnAlert);
                    }
                }
            }
            else
            {
                // Raised before any service call is made; no analytics event is recorded for the
                // offline case.
                await m_dialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert, AppResources.NoNetworkConnectionMessageAlert, AppResources.CancelBtnAlert);
            }

            IsBusy = false;
        }

        
        
        /// <summary>
        /// Disabled while IsBusy is true through ObservesProperty, so the user cannot leave the
        /// page in the middle of a save.
        /// </summary>
        public DelegateCommand CancelCommand =>
            m_cancelCommand ?? (m_cancelCommand = new DelegateCommand(ExecuteCancelCommand, CanExecuteCancelCommand).ObservesProperty(() => IsBusy));

        private bool CanExecuteCancelCommand()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Records the cancel tap with LoginId and pops the page without saving anything.
        /// </summary>
        private async void ExecuteCancelCommand()
        {
            Analytics.TrackEvent(CancelButtonTapped, new Dictionary<string, string>
            {
                { "LoginId", Settings.LoginId.ToString() }
            });

            await m_navigationService.GoBackAsync();
        }


        /// <summary>
        /// Checks run in order and stop at the first failure, each with its own alert: blank
        /// fields, then password rules, then the confirmation flag. For example, CurrentPassword
        /// "old" with NewPassword "abc" fails the second check and never reaches the third.
        /// ConfirmNewPassword itself is not checked for blanks.
        /// </summary>
        private async Task<bool> ValidateFieldsAsync()
        {
            // IsNullOrWhiteSpace treats null, empty and all-space entries alike, so "   " counts
            // as missing.
            if (string.IsNullOrWhiteSpace(CurrentPassword) || string.IsNullOrWhiteSpace(NewPassword))
            {
                await m_dialogService.DisplayAlertAsync(AppResources.MissingRequiredFieldsTitleAlert, AppResources.MissingChangePasswordFieldsMessageAlert, AppResources.CancelBtnAlert);
                return false;
            }

            // Requires at least 8 non-whitespace characters including a digit, an upper-case and a
            // lower-case letter, e.g. "Abcdefg1" passes and "Abc 1234" fails. Matching is
            // case-sensitive, so "abcdefg1" fails. The 250 ms timeout
            // makes a slow match throw RegexMatchTimeoutException instead of hanging.
            if (!(Regex.IsMatch(NewPassword, @"^(?=.*\d)(?=.*[A-Z])(?=.*[a-z])([^\s]){8,}$", RegexOptions.None, TimeSpan.FromMilliseconds(250))))
            {
                await m_dialogService.DisplayAlertAsync(AppResources.PasswordRequirmentsTitleAlert, AppResources.PasswordRequirementMessageAlert, AppResources.CancelBtnAlert);
                return false;
            }

            // Reached only when the new password meets the pattern; a mismatch is judged solely by
            // the external flag.
            if (!IsNewPasswordConfirmationValid)
            {
                await m_dialogService.DisplayAlertAsync(AppResources.PasswordMismatchTitleAlert, AppResources.PasswordMismatchMessageAlert, AppResources.CancelBtnAlert);
                return false;
            }

            return true;
        }
    }
}
