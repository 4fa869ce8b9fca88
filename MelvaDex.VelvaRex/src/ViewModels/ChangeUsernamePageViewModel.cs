/*
 * Backs a change-username page. The user first runs CheckProposedUsernameAvailabilityCommand,
 * which asks IAccountDataService whether ProposedUsername is free and stores the answer in
 * IsUsernameValid. The save command then validates the fields and that flag. With IsBusy set, it
 * checks connectivity and database reachability and calls ChangeUsernameAsync with the current
 * username, password and proposed name. An authentication failure triggers one token refresh and a
 * single retry. On success the new name is written to Settings.Username, a confirmation is shown
 * and the page navigates back; each outcome is logged to App Center with LoginId.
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
using Xamarin.Essentials;
using Settings = MelvaDex.CommonCode.Helpers.Settings;
using AppResources = MelvaDex.VelvaRex.Resources.AppResources;

namespace MelvaDex.VelvaRex.ViewModels
{
    /// <summary>
    /// View model for the change-username page; IsBusy, Title and SetProperty come from
    /// ViewModelBase.
    /// </summary>
    public class ChangeUsernamePageViewModel : ViewModelBase
    {
        private const string Tag                               = "ChangeUsernamePageViewModel - ";
        private const string ChangeUsernamePageEventTag        = "ChangeUsernamePage: ";
        /// <summary>
        /// One event name for all save analytics; the Status property carries the outcome.
        /// </summary>
        private const string SaveChangesButtonTapped           = ChangeUsernamePageEventTag + "Save changes button tapped";
        private const string CancelButtonTapped                = ChangeUsernamePageEventTag + "Cancel button tapped";
        
        private readonly IStatusDataService   m_statusDataService;
        private readonly INavigationService   m_navigationService;
        private readonly IPageDialogService   m_dialogService;
        private readonly IIdentityDataService m_identityDataService;
        private readonly IAccountDataService  m_accountDataService;

        private string               m_currentUsername;
        private string               m_proposedUsername;
        /// <summary>
        /// Holds the result of the most recent availability check; the ProposedUsername setter does
        /// not reset it.
        /// </summary>
        private bool                 m_isUsernameValid;
        private string               m_currentPassword;
        private DelegateCommand      m_checkProposedUsernameAvailabilityCommand;
        private DelegateCommand      m_saveChangesCommand;
        private DelegateCommand      m_cancelCommand;

        public ChangeUsernamePageViewModel(IStatusDataService statusDataService, 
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

        public string CurrentUsername
        {
            get => m_currentUsername;
            set => SetProperty(ref m_currentUsername, value);
        }

        public string ProposedUsername
        {
            get => m_proposedUsername;
            set => SetProperty(ref m_proposedUsername, value);
        }

        /// <summary>
        /// ValidateFieldsAsync refuses to save while this is false, so an availability check must
        /// have succeeded first.
        /// </summary>
        public bool IsUsernameValid
        {
            get => m_isUsernameValid;
            set => SetProperty(ref m_isUsernameValid, value);
        }

        public string CurrentPassword
        {
            get => m_currentPassword;
            set => SetProperty(ref m_currentPassword, value);
        }

        /// <summary>
        /// Sets the localized page title, then defers to the base class.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.ChangeUsernameTitlePage;            
            base.Initialize(parameters);
        }




        /// <summary>
        /// Built lazily and cached. It does not observe IsBusy and CanExecute always returns true,
        /// so it stays enabled during a save.
        /// </summary>
        public DelegateCommand CheckProposedUsernameAvailabilityCommand =>
            m_checkProposedUsernameAvailabilityCommand ?? (m_checkProposedUsernameAvailabilityCommand = new DelegateCommand(ExecuteCheckProposedUsernameAvailabilityCommand, CanExecuteCheckProposedUsernameAvailabilityCommand));

        private bool CanExecuteCheckProposedUsernameAvailabilityCommand()
        {
            return true;
        }

        /// <summary>
        /// A blank name is marked invalid without a service call. Otherwise the service answer
        /// decides, so "" yields false and a free "newname" yields true.
        /// </summary>
        private async void ExecuteCheckProposedUsernameAvailabilityCommand()
        {
            if (string.IsNullOrWhiteSpace(ProposedUsername))
            {
                IsUsernameValid = false;
            }
            else
            {
                // No connectivity check or exception handling sits around this call.
                IsUsernameValid = await m_accountDataService.IsUsernameAvailableAsync(ProposedUsername);
            }
        }




        /// <summary>
        /// Cached on first access; ObservesProperty re-evaluates CanExecuteSaveChangesCommand each
        /// time IsBusy changes, disabling the button during a save.
        /// </summary>
        public DelegateCommand SaveChangesCommand =>
            m_saveChangesCommand ?? (m_saveChangesCommand = new DelegateCommand(ExecuteSaveChangesCommand, CanExecuteSaveChangesCommand).ObservesProperty(() => IsBusy));

        private bool CanExecuteSaveChangesCommand()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Async void command handler: validate, log, try the change with one refresh-and-retry,
        /// then report.
        /// </summary>
        private async void ExecuteSaveChangesCommand()
        {
            // Validation happens before IsBusy is set, so its alerts appear while the command is
            // still enabled.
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

            // Cleared at the end of the method on the offline, unreachable and attempted paths
            // alike.
            IsBusy = true;
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // If this returns false, nothing is shown or logged and control falls through to
                // clearing IsBusy.
                if (await m_statusDataService.IsDatabaseReachableAsync(false))
                {
                    // Stays false when the refresh returns false, so a skipped retry is reported
                    // as a failure.
                    var isUsernameChanged = false;
                    try
                    {
                        // Retried once after a successful token refresh; any other exception is
                        // treated as a failed change.
                        isUsernameChanged = await m_accountDataService.ChangeUsernameAsync(CurrentUsername, CurrentPassword, ProposedUsername);
                    }
                    catch (ServiceAuthenticationException)
                    {
                        // It's possible the token has expired, so we should use the refresh token (if any) to get a new token and try again

                        try
                        {
                            // Unlike the password page, the refresh call sits inside this inner
                            // try, so an exception from the refresh is also turned into a failed
                            // change.
                            if (await m_identityDataService.RefreshTokenAsync())
                            {
                                // Api service request/response must repeat for tokens to be refreshed correctly,
                                // so we invoke the Api service here for the second time since it previously failed with 
                                // an authentication error.

                                isUsernameChanged = await m_accountDataService.ChangeUsernameAsync(CurrentUsername, CurrentPassword, ProposedUsername);
                            }
                        }
                        catch (Exception)
                        {
                            isUsernameChanged = false;
                        }
                    }
                    catch (Exception)
                    {
                        isUsernameChanged = false;
                    }

                    // Both a false service result and any caught exception lead to the failure
                    // branch.
                    if (isUsernameChanged)
                    {
                        // Logging happens before the local setting is updated and the alert is
                        // shown.
                        Analytics.TrackEvent(SaveChangesButtonTapped, new Dictionary<string, string>
                        {
                            { "Status", "Success - Username changed" },
                            { "LoginId", Settings.LoginId.ToString() }
                        });

                        //Update local storage with new username...
                        Settings.Username = ProposedUsername;
                        // Settings.Username is already updated when this alert appears; awaiting
                        // it delays navigating back until it is dismissed.
                        await m_dialogService.DisplayAlertAsync(AppResources.ChangeUsernameStatusTitleAlert, AppResources.ChangeUsernameStatusMessageAlert, AppResources.CancelBtnAlert);

                        await m_navigationService.GoBackAsync();
                    }
                    else
                    {
                        Analytics.TrackEvent(SaveChangesButtonTapped, new Dictionary<string, string>
                        {
                            { "Status", "Failed - Username not changed" },
                            { "LoginId", Settings.LoginId.ToString() }
                        });

                        // Settings.Username is left unchanged here, and the page stays open for
                        // another try.
                        await m_dialogService.DisplayAlertAsync(AppResources.ChangeUsernameStatusTitleAlert, AppResources.ChangeUsernameErrorStatusMessageAlert, AppResources.CancelBtnAlert);
                    }
                }
            }
            else
            {
                // Shown before any service call; no analytics event is sent for the offline case.
                await m_dialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert, AppResources.NoNetworkConnectionMessageAlert, AppResources.CancelBtnAlert);
            }
            // Re-enables the save and cancel commands through their IsBusy observation.
            IsBusy = false;
        }




        /// <summary>
        /// Disabled while a save is in progress, so the page cannot be left mid-request.
        /// </summary>
        public DelegateCommand CancelCommand =>
            m_cancelCommand ?? (m_cancelCommand = new DelegateCommand(ExecuteCancelCommand, CanExecuteCancelCommand).ObservesProperty(() => IsBusy));

        private bool CanExecuteCancelCommand()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Logs the tap with LoginId and navigates back without changing anything.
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
        /// Stops at the first failing check. Any of the three text fields being null, empty or
        /// whitespace comes first; otherwise IsUsernameValid decides. For example, filled fields
        /// with no availability check run yet fail with the unavailable alert, because the flag
        /// defaults to false.
        /// </summary>
        private async Task<bool> ValidateFieldsAsync()
        {
            if (string.IsNullOrWhiteSpace(CurrentUsername) || string.IsNullOrWhiteSpace(ProposedUsername) || string.IsNullOrWhiteSpace(CurrentPassword))
            {
                await m_dialogService.DisplayAlertAsync(AppResources.MissingRequiredFieldsTitleAlert, AppResources.MissingChangeUsernameFieldsMessageAlert, AppResources.CancelBtnAlert);
                return false;
            }

            if (!IsUsernameValid)
            {
                await m_dialogService.DisplayAlertAsync(AppResources.UsernameUnavailableTitleAlert, AppResources.UsernameUnavailableMessageAlert, AppResources.CancelBtnAlert);
                return false;
            }

            return true;
        }
    }
}
