/*
 * Drives a password reset screen. The user supplies a reset code, a new password and, unless
 * navigation already provided one, a username. Submit validates these locally, checks connectivity
 * and database reachability, then asks the account service to reset the password. On success it
 * stores the username, loads the account (refreshing the token once on an authentication failure)
 * and syncs bookings. It then either marks the user logged in, publishes LoggedInEvent, registers
 * the device for push notifications and navigates onward, or sends the user to account
 * verification, with IsBusy disabling the submit command throughout the server exchange.
 */
using Microsoft.AppCenter.Analytics;
using Prism.AppModel;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using MelvaDex.CommonCode.Events;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Services;

namespace MelvaDex.VelvaRex.ViewModels
{
    /// <summary>
    /// View model bound to the reset password page; Title, IsBusy and SetProperty change
    /// notification are not declared here and come from ViewModelBase.
    /// </summary>
    public class ResetPasswordPageViewModel : ViewModelBase
    {
        #region Logging Constants
        private const string Tag = "ResetPasswordPageViewModel - ";
        private const string ResetPasswordPageEventTag = "ResetPasswordPage: ";
        /// <summary>
        /// One analytics event name is shared by every TrackEvent call in this class, so outcomes
        /// are told apart only by the "Status" property.
        /// </summary>
        private const string ResetPasswordButtonTapped = ResetPasswordPageEventTag + "Reset password button tapped";
        #endregion

        #region Class Members
        private readonly IStatusDataService m_statusDataService;
        private readonly IEventAggregator m_eventAggregator;
        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_dialogService;
        private readonly IIdentityDataService m_identityDataService;
        private readonly IAccountDataService m_accountDataService;
        private readonly IBookingDataService m_bookingDataService;
        private readonly INotificationDataService m_notificationDataService;
        private readonly IAppDataHelper m_appDataHelper;
        private string m_newPassword;
        private string m_authorizationCode;
        /// <summary>
        /// Nothing in this class sets this flag; ValidateFieldsAsync only reads it and rejects
        /// submission while it is false.
        /// </summary>
        private bool m_isNewPasswordConfirmationValid;
        /// <summary>
        /// True only when the username arrived as a navigation parameter, in which case Username is
        /// exempt from the required-field check.
        /// </summary>
        private bool m_haveUsername;
        private string m_username;
        /// <summary>
        /// Created lazily by SubmitCommand and cached, so every binding gets the same command
        /// instance.
        /// </summary>
        private DelegateCommand m_submitCommand;
        #endregion

        #region Constructor
        /// <summary>
        /// All dependencies are injected; navigationService and dialogService go to the base class
        /// and are also kept here for direct use.
        /// </summary>
        public ResetPasswordPageViewModel(IStatusDataService statusDataService, IEventAggregator eventAggregator,
            INavigationService navigationService, IPageDialogService dialogService, IIdentityDataService identityDataService,
            IAccountDataService accountDataService, IBookingDataService bookingDataService,
            INotificationDataService notificationDataService, IAppDataHelper appDataHelper)
            : base(navigationService, dialogService)
        {
            m_statusDataService = statusDataService;
            m_eventAggregator = eventAggregator;
            m_navigationService = navigationService;
            m_dialogService = dialogService;
            m_identityDataService = identityDataService;
            m_accountDataService = accountDataService;
            m_bookingDataService = bookingDataService;
            m_notificationDataService = notificationDataService;
            m_appDataHelper = appDataHelper;
        }
        #endregion

        #region Properties
        public string NewPassword
        {
            get { return m_newPassword; }
            set { SetProperty(ref m_newPassword, value); }
        }

        public string AuthorizationCode
        {
            get { return m_authorizationCode; }
            set { SetProperty(ref m_authorizationCode, value); }
        }

        public bool IsNewPasswordConfirmationValid
        {
            get { return m_isNewPasswordConfirmationValid; }
            set { SetProperty(ref m_isNewPasswordConfirmationValid, value); }
        }

        public bool HaveUsername
        {
            get { return m_haveUsername; }
            set { SetProperty(ref m_haveUsername, value); }
        }

        public string Username
        {
            get { return m_username; }
            set { SetProperty(ref m_username, value); }
        }
        #endregion

        #region Overrides
        public override void Initialize(INavigationParameters parameters)
        {
            Title = Resources.AppResources.ResetPasswordTitlePage;

            // A "username" navigation parameter takes priority over the stored setting; the cast
            // throws InvalidCastException if that value is not a string.
            if (parameters.ContainsKey("username"))
            {
                HaveUsername = true;
                Username = (string)parameters["username"];
            }
            else
            {
                // Without the parameter, a non-blank stored username pre-fills the field but
                // HaveUsername stays false, so clearing it still fails validation.
                if (!string.IsNullOrWhiteSpace(Settings.Username))
                {
                    Username = Settings.Username;
                }
            }

            // Base initialization runs only after Title and Username have been set.
            base.Initialize(parameters);
        }
        #endregion

        #region Commands
        public DelegateCommand SubmitCommand
        {
            get
            {
                // ObservesProperty re-queries CanSubmit whenever IsBusy changes, so the button
                // disables for the duration of the request and re-enables when IsBusy is reset.
                return m_submitCommand ?? (m_submitCommand = new DelegateCommand(Submit,
                           CanSubmit)
                                   .ObservesProperty(() => IsBusy));
            }
        }
        #endregion

        #region Command Methods
        private bool CanSubmit()
        {
            return !IsBusy;
        }
        /// <summary>
        /// Runs as async void from the command, so the caller does not await it; every exit after
        /// IsBusy is set must clear IsBusy again.
        /// </summary>
        private async void Submit()
        {
            // ValidateFieldsAsync shows its own alert on failure, so only an analytics event is
            // recorded here.
            if (!await ValidateFieldsAsync())
            {
                //Analytics
                Analytics.TrackEvent(ResetPasswordButtonTapped, new Dictionary<string, string>
                {
                    ["Status"] = "Client side validation failed"
                });

                return;
            }

            //Analytics
            Analytics.TrackEvent(ResetPasswordButtonTapped, new Dictionary<string, string>
            {
                ["Status"] = "Client side validation passed"
            });

            // Set only after validation passes; from here every path either reaches the reset at
            // the end of the method or clears IsBusy itself before returning.
            IsBusy = true;
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var isDatabaseReachable = await m_statusDataService.IsDatabaseReachableAsync(false);
                // If the database is unreachable nothing further happens and control falls through
                // to clearing IsBusy.
                if (isDatabaseReachable)
                {
                    // Username is either the navigation-supplied value or what the user typed; the
                    // returned bool is the only success signal used.
                    var isPasswordReset = await m_accountDataService.ResetPasswordAsync(Username, AuthorizationCode, NewPassword);

                    if (!isPasswordReset)
                    {
                        //Analytics
                        Analytics.TrackEvent(ResetPasswordButtonTapped, new Dictionary<string, string>
                        {
                            ["Status"] = "Failed - Reset password server side"
                        });

                        await m_dialogService.DisplayAlertAsync(Resources.AppResources.PasswordResetFailedTitleAlert, Resources.AppResources.PasswordResetFailedMessageAlert, Resources.AppResources.CancelBtnAlert);
                    }
                    else
                    {
                        // The username is saved only after the server confirms the reset, so a
                        // failed attempt leaves the stored username unchanged.
                        Settings.Username = Username;

                        // The account fetch is tried once; on ServiceAuthenticationException the
                        // token is refreshed and the fetch retried a single time, and only a
                        // failed refresh or a second authentication failure abandons the flow.
                        // Other exception types are not caught here.
                        try
                        {
                            //No need to pass the user id, the token should have it
                            await m_accountDataService.GetAccountAsync();
                        }
                        catch (MelvaDex.CommonCode.Exceptions.ServiceAuthenticationException)
                        {
                            //The request likely failed after the access token expired, try refreshing the token and request again
                            var isTokenRefreshed = await m_identityDataService.RefreshTokenAsync();

                            // A second authentication failure on the retry is treated like a failed
                            // token refresh.
                            if (isTokenRefreshed)
                            {
                                try
                                {
                                    await m_accountDataService.GetAccountAsync();
                                }
                                catch (MelvaDex.CommonCode.Exceptions.ServiceAuthenticationException)
                                {
                                    isTokenRefreshed = false;
                                }
                            }

                            if (!isTokenRefreshed)
                            {
                                //If we have an invalid autentication
                                Settings.LoginId = 0;
                                // Clears the stored credentials so the root page starts signed
                                // out; IsBusy is cleared here because the early return skips the
                                // reset at the end of the method.
                                Settings.AccessToken = string.Empty;
                                Settings.TokenType = string.Empty;
                                Settings.RefreshToken = string.Empty;
                                Settings.IsVerified = false;
                                IsBusy = false;

                                //Analytics
                                Analytics.TrackEvent(ResetPasswordButtonTapped, new Dictionary<string, string>
                                {
                                    ["Status"] = "Failed - Error in getting account info"
                                });

                                //GO back to root (login) page
                                await m_navigationService.GoBackToRootAsync();
                                return;
                            }
                        }

                        //Sync bookings list (currently the account sync job must run first)
                        var success = await m_bookingDataService.SyncAllBookingsAsync();

                        // A failed booking sync is reported to the user but does not stop the
                        // flow; login and navigation still continue.
                        if (!success)
                        {
                            //The booking sync has failed
                            await m_dialogService.DisplayAlertAsync(Resources.AppResources.BookingsSyncErrorTitleAlert, Resources.AppResources.BookingsSyncErrorMessageAlert, Resources.AppResources.CancelBtnAlert);
                        }

                        //Save the event for other listening pages and tell them they area verified/logged in (services are not listening to this event)
                        if (Settings.IsVerified)
                        {
                            // Reached only if Settings.IsVerified is true when read after the
                            // account fetch and booking sync. IsLoggedIn is set before publishing
                            // so subscribers that read it see the new state.
                            Settings.IsLoggedIn = true;
                            m_eventAggregator.GetEvent<LoggedInEvent>().Publish();

                            //Analytics
                            Analytics.TrackEvent(ResetPasswordButtonTapped, new Dictionary<string, string>
                            {
                                ["Status"] = "Success - Account verified"
                            });

                            #region Register Device

                            //Register user device, we will send push notifications to personal device
                            var installationId = await Microsoft.AppCenter.AppCenter.GetInstallIdAsync();
                            // Without an install id, device registration is skipped entirely but
                            // navigation still proceeds.
                            if (installationId != null)
                            {
                                var installIdString = installationId.Value.ToString();

                                //Check device platform
                                var os = "O";
                                // Platform code is "A" for Android, "I" for iOS and "O" for any
                                // other runtime platform; it is stored in settings and sent with
                                // the registration.
                                if (Device.RuntimePlatform == "Android")
                                {
                                    os = "A";
                                }
                                else if (Device.RuntimePlatform == "iOS")
                                {
                                    os = "I";
                                }
                                MelvaDex.CommonCode.Helpers.Settings.OperatingSystem = os;

                                //Get App version
                                var appVersion = m_appDataHelper.GetApplicationVersionName();

                                //Check device type (phone/tablet)
                                var deviceType = "O";
                                // Device type code is "M" for phone, "T" for tablet and "O" for
                                // any other idiom.
                                if (Device.Idiom == TargetIdiom.Phone)
                                {
                                    deviceType = "M";
                                }
                                else if (Device.Idiom == TargetIdiom.Tablet)
                                {
                                    deviceType = "T";
                                }
                                MelvaDex.CommonCode.Helpers.Settings.DeviceType = deviceType;

                                var isDeviceRegistered = false;

                                // Uses the same single refresh-and-retry pattern as the account
                                // fetch; a failed refresh or a second authentication failure
                                // leaves registration undone without blocking navigation.
                                try
                                {
                                    //No need to pass the user id, the token should have it
                                    isDeviceRegistered =
                                        await m_notificationDataService.RegisterDevice(installIdString, os, appVersion,
                                                                                        deviceType);
                                }
                                catch (MelvaDex.CommonCode.Exceptions.ServiceAuthenticationException)
                                {
                                    //The request likely failed after the access token expired, try refreshing the token and request again
                                    var isTokenRefreshed = await m_identityDataService.RefreshTokenAsync();

                                    if (isTokenRefreshed)
                                    {
                                        try
                                        {
                                            isDeviceRegistered =
                                            await m_notificationDataService.RegisterDevice(installIdString, os, appVersion,
                                                                                            deviceType);
                                        }
                                        catch (MelvaDex.CommonCode.Exceptions.ServiceAuthenticationException)
                                        {
                                            isDeviceRegistered = false;
                                        }
                                    }
                                }
                            }

                            #endregion

                            //Navigate to the home page
                            if (Settings.HasLoginFromAddBookingPageViaMyBookingsHomePage)
                            {
                                // Each flag is cleared before navigating so a later login does not
                                // reuse it. In Prism each "../" removes one page from the stack,
                                // so five pages are popped before MyBookingsHomePage is pushed.
                                Settings.HasLoginFromAddBookingPageViaMyBookingsHomePage = false;
                                await m_navigationService.NavigateAsync("../../../../../MyBookingsHomePage");
                            }
                            else if (Settings.HasLoginFromSettingsPageViaMyBookingsHomePage)
                            {
                                Settings.HasLoginFromSettingsPageViaMyBookingsHomePage = false;
                                await m_navigationService.NavigateAsync("../../../../../MyBookingsHomePage");
                            }
                            else
                            {
                                // Default destination when neither flag is set: four pages are
                                // popped before NoBookingsPage is pushed.
                                await m_navigationService.NavigateAsync("../../../../NoBookingsPage");
                            }
                        }
                        else
                        {
                            //Analytics
                            Analytics.TrackEvent(ResetPasswordButtonTapped, new Dictionary<string, string>
                            {
                                ["Status"] = "Failed - Account unverified"
                            });

                            //Note : if Account is not verified customer need to be redirect to the verify account page, where they can enter security information.
                            await m_navigationService.NavigateAsync("../../VerifyAccountPage");
                        }
                    }
                }
            }
            else
            {
                // Without internet access only this alert is shown and the server is never
                // contacted.
                await m_dialogService.DisplayAlertAsync(Resources.AppResources.NoNetworkConnectionTitleAlert, Resources.AppResources.NoNetworkConnectionMessageAlert, Resources.AppResources.CancelBtnAlert);
            }

            // Reached on every path except a validation failure and the failed-authentication
            // early return.
            IsBusy = false;
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Checks run in order and stop at the first failure, each showing its own alert: required
        /// fields first, then password strength, then confirmation.
        /// </summary>
        private async Task<bool> ValidateFieldsAsync()
        {
            // Username is required only when it did not come from navigation; null, empty or
            // whitespace-only values all count as missing.
            if (string.IsNullOrWhiteSpace(NewPassword) || string.IsNullOrWhiteSpace(AuthorizationCode) || (!HaveUsername && string.IsNullOrWhiteSpace(Username)))
            {
                await m_dialogService.DisplayAlertAsync(Resources.AppResources.MissingRequiredFieldsTitleAlert, Resources.AppResources.MissingResetPasswordFieldsMessageAlert, Resources.AppResources.CancelBtnAlert);
                return false;
            }

            //Note : Must be 8 or more characters that are of at least one number, one uppercase, one lowercase letter
            var regexPassword = Regex.IsMatch(NewPassword, "^(?=.*\\d)(?=.*[A-Z])(?=.*[a-z])([^\\s]){8,}$", RegexOptions.None, System.TimeSpan.FromMilliseconds(250));
            // The pattern also rejects any whitespace character. For example, "Passw0rd" passes,
            // "pass w0rD" fails on the space, and "password1" fails for lacking an uppercase
            // letter. Matching is capped at 250 ms, beyond which Regex throws
            // RegexMatchTimeoutException.
            if (!regexPassword)
            {
                await m_dialogService.DisplayAlertAsync(Resources.AppResources.PasswordRequirmentsTitleAlert, Resources.AppResources.PasswordRequirementMessageAlert, Resources.AppResources.CancelBtnAlert);
                return false;
            }

            // Checked last, so a weak password reports the strength alert even when the
            // confirmation also mismatches.
            if (!IsNewPasswordConfirmationValid)
            {
                await m_dialogService.DisplayAlertAsync(Resources.AppResources.PasswordMismatchTitleAlert, Resources.AppResources.PasswordMismatchMessageAlert, Resources.AppResources.CancelBtnAlert);
                return false;
            }

            return true;
        }
        #endregion
    }
}
