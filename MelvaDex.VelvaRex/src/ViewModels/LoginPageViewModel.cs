/*
 * Drives the login screen by binding the username, password and a landscape flag, and by exposing
 * four commands that are disabled while IsBusy is true. Login first checks both fields on the
 * client. With internet access it then checks the database, signs in, loads the account (retrying
 * once after a token refresh on an authentication error) and syncs bookings. A verified account is
 * registered for notifications and routed by flags kept in Settings, while an unverified one goes
 * to account verification. Login outcomes go to App Center Analytics under one event name with a
 * Status property, and the other three commands log a tap and navigate.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using MelvaDex.CommonCode.Events;
using MelvaDex.CommonCode.Exceptions;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using MelvaDex.VelvaRex.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelvaDex.VelvaRex.ViewModels
{
    public class LoginPageViewModel : ViewModelBase
    {
        private const string Tag = "LoginPageViewModel - ";
        /// <summary>
        /// Prefix shared by the analytics event names below, so LoginButtonTapped is sent as
        /// "LoginPage: Log in button tapped".
        /// </summary>
        private const string LoginPageEventTag = "LoginPage: ";
        private const string RegisterLinkTapped = LoginPageEventTag + "Register link tapped";
        private const string ForgotUsernameLinkTapped = LoginPageEventTag + "Forgot username link tapped";
        private const string ForgotPasswordLinkTapped = LoginPageEventTag + "Forgot password link tapped";
        private const string LoginButtonTapped = LoginPageEventTag + "Log in button tapped";

        private readonly IStatusDataService m_statusDataService;
        private readonly IEventAggregator m_eventAggregator;
        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_dialogService;
        private readonly IIdentityDataService m_identityDataService;
        private readonly IAccountDataService m_accountDataService;
        private readonly IBookingDataService m_bookingDataService;
        private readonly INotificationDataService m_notificationDataService;
        private readonly IAppDataHelper m_appDataHelper;

        private string m_username;
        private string m_password;
        private bool m_isAppleTabletInLandscapeMode = false;

        #region Constructor

        /// <summary>
        /// Stores the injected services; the navigation and dialog services are also handed to the
        /// base class.
        /// </summary>
        public LoginPageViewModel(IStatusDataService statusDataService, IEventAggregator eventAggregator,
            INavigationService navigationService, IPageDialogService dialogService,
            IIdentityDataService identityDataService, IAccountDataService accountDataService,
            IBookingDataService bookingDataService, INotificationDataService notificationDataService,
            IAppDataHelper appDataHelper)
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

        /// <summary>
        /// Bound to the username entry; Initialize may prefill it from Settings, and Login saves it
        /// back after the server accepts the credentials.
        /// </summary>
        public string Username
        {
            get => m_username;
            set => SetProperty(ref m_username, value);
        }

        /// <summary>
        /// Bound to the password entry; it is passed to LoginAsync and is never written to Settings
        /// here.
        /// </summary>
        public string Password
        {
            get => m_password;
            set => SetProperty(ref m_password, value);
        }

        public bool IsAppleTabletInLandscapeMode
        {
            get => m_isAppleTabletInLandscapeMode;
            set => SetProperty(ref m_isAppleTabletInLandscapeMode, value);
        }

        #endregion

        #region Base Methods

        /// <summary>
        /// Prefills the username saved by a previous successful login, so returning users only type
        /// a password. A stored name that is null, empty or whitespace is ignored, and the field
        /// keeps its current value.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {           
            Title = AppResources.LoginTitlePage;

            if (!string.IsNullOrWhiteSpace(Settings.Username))
            {
                Username = Settings.Username;
            }
            
            base.Initialize(parameters);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            var navPath = m_navigationService.GetNavigationUriPath();

            base.OnNavigatedTo(parameters);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            var navPath = m_navigationService.GetNavigationUriPath();

            base.OnNavigatedFrom(parameters);
        }

        #endregion

        #region Login Flow

        private DelegateCommand m_loginCommand;
        /// <summary>
        /// Created once on first access. ObservesProperty makes Prism re-query CanLogin whenever
        /// IsBusy changes, which keeps the button disabled while a login is running.
        /// </summary>
        public DelegateCommand LoginCommand
        {
            get => m_loginCommand
                ?? (m_loginCommand = new DelegateCommand(Login, CanLogin).ObservesProperty(() => IsBusy));
        }

        private bool CanLogin()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Async void because it is a command handler. Steps run in order, and each later step
        /// depends on the earlier one succeeding: validation, then the network check, database
        /// reachability, sign-in, account load, booking sync and finally routing.
        /// </summary>
        private async void Login()
        {
            // ValidateFieldsAsync shows its own alert. A failure returns before IsBusy is set, so
            // the command stays enabled.
            var result = await ValidateFieldsAsync();
            if (!result)
            {
                Analytics.TrackEvent(LoginButtonTapped, new Dictionary<string, string>
                {
                    /* Status */ { "Status", "Client side validation failed" },
                });
                return;
            }
            Analytics.TrackEvent(LoginButtonTapped, new Dictionary<string, string>
            {
                /* Status */ { "Status", "Client side validation passed" },
            });
            
            // Set only after validation passes, so the commands are disabled during the network
            // calls. Every path that reaches the end of the method clears it again.
            IsBusy = true;

            // Only NetworkAccess.Internet counts as online. Any other value, such as
            // ConstrainedInternet or Local, shows the no-connection alert instead.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // When the database check returns false, no alert or analytics event is produced
                // here, and control falls through to clearing IsBusy.
                if (await m_statusDataService.IsDatabaseReachableAsync(false))
                {
                    // A false result from the server sign-in only records a "Failed - Log in
                    // server side" event. The username is not saved.
                    if (await m_identityDataService.LoginAsync(Username, Password))
                    {
                        // Saved only after the server accepts the credentials, so Initialize
                        // offers this name on the next visit.
                        Settings.Username = Username;

                        try
                        {
                            // On an authentication error the token is refreshed once and the
                            // account load is retried once. Other exception types are not caught
                            // here.
                            await m_accountDataService.GetAccountAsync();
                        }
                        catch (ServiceAuthenticationException ex)
                        {
                            var authEx = ex;

                            // Reused as the overall success flag. It stays true only if both the
                            // refresh and the retried load succeed, and becomes false if the retry
                            // throws another authentication error.
                            var isRefreshingToken = await m_identityDataService.RefreshTokenAsync();
                            if (isRefreshingToken)
                            {
                                try
                                {
                                    await m_accountDataService.GetAccountAsync();
                                }
                                catch (ServiceAuthenticationException)
                                {
                                    isRefreshingToken = false;
                                }
                            }
                            if (!isRefreshingToken)
                            {
                                // Refreshing the token or reloading the account failed, so the stored session is reset
                                // (login id 0, empty tokens, not verified) before leaving. The
                                // spinner is cleared here because this return skips the IsBusy
                                // reset at the end of the method.
                                Settings.LoginId = 0;
                                Settings.AccessToken = string.Empty;
                                Settings.TokenType = string.Empty;
                                Settings.RefreshToken = string.Empty;
                                Settings.IsVerified = false;
                                
                                IsBusy = false;
                                Analytics.TrackEvent(LoginButtonTapped, new Dictionary<string, string>
                                {
                                    /* Status */ { "Status", "Failed - Error in getting account info" },
                                });
                                return;
                            }
                        }

                        // A failed booking sync only shows an alert. Login still continues to the
                        // verification check.
                        var hasBookingSyncSuccessful = await m_bookingDataService.SyncAllBookingsAsync();
                        if (!hasBookingSyncSuccessful)
                        {
                            await m_dialogService.DisplayAlertAsync(AppResources.BookingsSyncErrorTitleAlert,
                                AppResources.BookingsSyncErrorMessageAlert, AppResources.CancelBtnAlert);
                        }

                        // Verification is read from Settings after the calls above. An unverified
                        // account is sent to VerifyAccountPage without IsLoggedIn being set or
                        // LoggedInEvent being published.
                        if (Settings.IsVerified)
                        {
                            Settings.IsLoggedIn = true;
                            // Published with no payload, so subscribers learn that a login
                            // happened, not who logged in.
                            m_eventAggregator.GetEvent<LoggedInEvent>().Publish();
                            Analytics.TrackEvent(LoginButtonTapped, new Dictionary<string, string>
                                {
                                    /* Status */ { "Status", "Success - Account verified" },
                                });

                            // Device registration and the OS and device-type settings below happen
                            // only when an install id is returned. Navigation runs either way.
                            var installIdGuid = await AppCenter.GetInstallIdAsync();
                            if (installIdGuid != null)
                            {
                                var installIdString = installIdGuid.ToString();

                                // Maps the runtime platform to a one-letter code: "A" for Android,
                                // "I" for iOS and "O" for anything else. The code is stored in
                                // Settings before registration is attempted.
                                var os = "O";
                                if (Device.RuntimePlatform == Device.Android)
                                {
                                    os = "A";
                                }
                                else if (Device.RuntimePlatform == Device.iOS)
                                {
                                    os = "I";
                                }
                                Settings.OperatingSystem = os;

                                var appVersion = m_appDataHelper.GetApplicationVersionName();

                                // Maps the idiom the same way: Phone gives "M", Tablet gives "T",
                                // and any other idiom (desktop, TV, watch) stays "O". For example,
                                // an iPad sends os "I" with deviceType "T".
                                var deviceType = "O"; //Other
                                if (Device.Idiom == TargetIdiom.Phone)
                                {
                                    deviceType = "M";
                                }
                                else if (Device.Idiom == TargetIdiom.Tablet)
                                {
                                    deviceType = "T";
                                }
                                Settings.DeviceType = deviceType;

                                // Registration follows the same single refresh-and-retry pattern
                                // as the account load. Its result does not affect the navigation
                                // that follows.
                                var isDeviceRegistered = false;
                                try
                                {
                                    isDeviceRegistered = await m_notificationDataService.RegisterDevice(installIdString, 
                                        os, appVersion, deviceType);
                                }
                                catch (ServiceAuthenticationException ex)
                                {
                                    var authEx = ex;

                                    var isRefreshingToken = await m_identityDataService.RefreshTokenAsync();
                                    if (isRefreshingToken)
                                    {
                                        try
                                        {
                                            isDeviceRegistered = await m_notificationDataService.RegisterDevice(installIdString,
                                                os, appVersion, deviceType);
                                        }
                                        catch (ServiceAuthenticationException)
                                        {
                                            isDeviceRegistered = false;
                                        }
                                    }
                                }
                            }

                            var navPath = m_navigationService.GetNavigationUriPath();

                            // The flags are checked in order and only the first true one is acted
                            // on. It is cleared before navigating so a later login does not reuse
                            // it. Both flags lead three levels back to MyBookingsHomePage;
                            // otherwise the path goes two levels back to NoBookingsPage.
                            if (Settings.HasLoginFromAddBookingPageViaMyBookingsHomePage)
                            {
                                Settings.HasLoginFromAddBookingPageViaMyBookingsHomePage = false;

                                await m_navigationService.NavigateAsync("../../../MyBookingsHomePage");
                            }
                            else if (Settings.HasLoginFromSettingsPageViaMyBookingsHomePage)
                            {
                                Settings.HasLoginFromSettingsPageViaMyBookingsHomePage = false;

                                await m_navigationService.NavigateAsync("../../../MyBookingsHomePage");
                            }
                            else
                            {
                                await m_navigationService.NavigateAsync("../../NoBookingsPage");
                            }
                        }
                        else
                        {
                            Analytics.TrackEvent(LoginButtonTapped, new Dictionary<string, string>
                            {
                                /* Status */ { "Status", "Failed - Account unverified" },
                            });
                            // Relative push, so the verification page opens on top of the login
                            // page.
                            await m_navigationService.NavigateAsync("VerifyAccountPage");
                        }
                    }
                    else
                    {
                        // Reached when LoginAsync returns false. Only the analytics event is
                        // recorded, and IsBusy is cleared at the end.
                        Analytics.TrackEvent(LoginButtonTapped, new Dictionary<string, string>
                        {
                            /* Status */ {
                                "Status",
                                "Failed - Log in server side"
                            },
                        });
                    }
                }
            }
            else
            {
                // Offline path. The alert is awaited before IsBusy is cleared, so the commands
                // stay disabled until it is dismissed.
                await m_dialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert,
                    AppResources.NoNetworkConnectionMessageAlert, AppResources.CancelBtnAlert);
            }


            // Shared reset for every path except the early returns from validation and the failed
            // account load, which handle IsBusy themselves.
            IsBusy = false;
        }

        #endregion

        #region Sign Up Flow

        private DelegateCommand m_signUpCommand;
        /// <summary>
        /// Same lazy pattern as LoginCommand, so sign-up is blocked while a login is in progress.
        /// </summary>
        public DelegateCommand SignUpCommand
        {
            get => m_signUpCommand
                ?? (m_signUpCommand = new DelegateCommand(SignUp, CanSignUp).ObservesProperty(() => IsBusy));
        }

        private bool CanSignUp()
        {
            return !IsBusy;
        }

        private async void SignUp()
        {
            Analytics.TrackEvent(RegisterLinkTapped);

            // Passes a fromPage query parameter with the value LoginPage to the register page.
            await m_navigationService.NavigateAsync($"RegisterPage?fromPage=LoginPage");
        }
        #endregion

        #region Forgot Password Flow

        private DelegateCommand m_forgotPasswordCommand;
        /// <summary>
        /// Same lazy pattern, disabled while IsBusy is true.
        /// </summary>
        public DelegateCommand ForgotPasswordCommand
        {
            get => m_forgotPasswordCommand
                ?? (m_forgotPasswordCommand = new DelegateCommand(ExecuteForgotPasswordCommand,
                    CanExecuteForgotPasswordCommand).ObservesProperty(() => IsBusy));
        }

        private bool CanExecuteForgotPasswordCommand()
        {
            return !IsBusy;
        }

        private async void ExecuteForgotPasswordCommand()
        {
            Analytics.TrackEvent(ForgotPasswordLinkTapped);

            await m_navigationService.NavigateAsync("ForgotPasswordPage");
        }

        #endregion

        #region Forgot Username Flow

        private DelegateCommand m_forgotUsernameCommand;
        /// <summary>
        /// Same lazy pattern, disabled while IsBusy is true.
        /// </summary>
        public DelegateCommand ForgotUsernameCommand
        {
            get => m_forgotUsernameCommand
                ?? (m_forgotUsernameCommand = new DelegateCommand(ExecuteForgotUsernameCommand,
                    CanExecuteForgotUsernameCommand).ObservesProperty(() => IsBusy));
        }

        private bool CanExecuteForgotUsernameCommand()
        {
            return !IsBusy;
        }

        private async void ExecuteForgotUsernameCommand()
        {
            Analytics.TrackEvent(ForgotUsernameLinkTapped);

            await m_navigationService.NavigateAsync("UsernameReminderPage");
        }

        #endregion

        #region Validation

        /// <summary>
        /// Checks the both-missing case first, so a single combined alert covers two empty fields.
        /// Whitespace-only input counts as missing. For example, Username "  " with Password "x"
        /// shows the missing-username alert and returns false.
        /// </summary>
        private async Task<bool> ValidateFieldsAsync()
        {
            if (string.IsNullOrWhiteSpace(Username) && string.IsNullOrWhiteSpace(Password))
            {
                await m_dialogService.DisplayAlertAsync(AppResources.MissingRequiredFieldsTitleAlert,
                    AppResources.MissingLoginFieldsMessageAlert, AppResources.CancelBtnAlert);
                return false;
            }
            else if (string.IsNullOrWhiteSpace(Username))
            {
                await m_dialogService.DisplayAlertAsync(AppResources.MissingRequiredFieldsTitleAlert,
                    AppResources.MissingUsernameFieldMessageAlert, AppResources.CancelBtnAlert);
                return false;
            }
            else if (string.IsNullOrWhiteSpace(Password))
            {
                await m_dialogService.DisplayAlertAsync(AppResources.MissingRequiredFieldsTitleAlert,
                    AppResources.MissingPasswordFieldMessageAlert, AppResources.CancelBtnAlert);
                return false;
            }

            return true;
        }

        #endregion
    }
}
