/*
 * Drives the account verification step. The user enters a code, which is checked for presence and
 * then sent to the account service. On success the user is marked as logged in, account info is
 * loaded, the device is registered for notifications, and the page navigates onward. Each service
 * call uses the same pattern: a ServiceAuthenticationException triggers a token refresh through
 * the identity service, followed by a single retry. The next page depends on the
 * "fromWhichSignUpPage" parameter captured in Initialize and on two one-shot Settings flags. A
 * resend command requests a new code, and leaving the page while neither verified nor logged in
 * clears the stored credentials.
 */
using MelvaDex.CommonCode.Exceptions;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using MelvaDex.VelvaRex.Services;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using MelvaDex.CommonCode.Events;

namespace MelvaDex.VelvaRex.ViewModels
{
    public class VerifyAccountPageViewModel : ViewModelBase
    {
        private const string Tag = nameof(VerifyAccountPageViewModel) + " - ";

        private const string VerifyAccountPageEventTag = "VerifyAccountPage";
        /// <summary>
        /// Logged several times during one submit, with a "Status" property that distinguishes
        /// validation failure, validation success, verified, unverified and account-info failure.
        /// </summary>
        private const string LoginButtonTapped = VerifyAccountPageEventTag + "Log in button tapped";
        private const string ResendLinkTapped = VerifyAccountPageEventTag + "Resend link for verification code tapped";

        private readonly IStatusDataService m_statusDataService;
        private readonly IEventAggregator m_eventAggregator;
        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_dialogService;
        private readonly IIdentityDataService m_identityDataService;
        private readonly IAccountDataService m_accountDataService;
        private readonly IBookingDataService m_bookingDataService;
        private readonly INotificationDataService m_notificationDataService;
        private readonly IAppDataHelper m_appDataHelper;

        /// <summary>
        /// Stays empty unless Initialize finds the parameter. Submit treats the empty value as
        /// arrival from the login flow.
        /// </summary>
        private string m_fromWhichSignUpPage = String.Empty;

        public VerifyAccountPageViewModel(
            IStatusDataService statusDataService,
            IEventAggregator eventAggregator,
            INavigationService navigationService,
            IPageDialogService dialogService,
            IIdentityDataService identityDataService,
            IAccountDataService accountDataService,
            IBookingDataService bookingDataService,
            INotificationDataService notificationDataService,
            IAppDataHelper appDataHelper) : base(navigationService, dialogService)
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

        private string m_verificationCode;
        public string VerificationCode
        {
            get { return m_verificationCode; }
            set { SetProperty(ref m_verificationCode, value); }
        }

        private bool m_isAppleTabletInLandscapeMode;
        public bool IsAppleTabletInLandscapeMode
        {
            get { return m_isAppleTabletInLandscapeMode; }
            set { SetProperty(ref m_isAppleTabletInLandscapeMode, value); }
        }

        public override void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.VerifyAccountTitlePage;

            if (parameters.ContainsKey("fromWhichSignUpPage"))
            {
                // Direct cast: the parameter must hold a string, otherwise the cast throws.
                m_fromWhichSignUpPage = (string)parameters["fromWhichSignUpPage"];
            }

            base.Initialize(parameters);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // The User can cancel the VerifyAccountPage; so, just to be sure that no data exists
            // after navigating forward or back away from this Page if the lock is removed
            // (i.e. `IsVerified` setting is true), we need to clear all login/authentication data
            // from the settings
            if (!Settings.IsVerified && !Settings.IsLoggedIn)
            {
                // Resets the login id to 0 and empties all three token settings. After a
                // successful Submit, IsLoggedIn is already true, so the tokens survive the
                // navigation to the next page.
                Settings.LoginId = 0;
                Settings.AccessToken = String.Empty;
                Settings.TokenType = String.Empty;
                Settings.RefreshToken = String.Empty;
            }

            base.OnNavigatedFrom(parameters);
        }

        #region Submit Command

        private DelegateCommand m_submitCommand;

        /// <summary>
        /// ObservesProperty re-evaluates CanSubmit whenever IsBusy changes. The button is therefore
        /// disabled while a submit or a resend is running, since both set IsBusy.
        /// </summary>
        public DelegateCommand SubmitCommand
        {
            get
            {
                return (m_submitCommand = m_submitCommand ?? new DelegateCommand(Submit, CanSubmit)
                                                                              .ObservesProperty(() => IsBusy));
            }
        }

        private bool CanSubmit()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Declared async void because DelegateCommand takes a plain Action. Every return path that
        /// completes without an exception leaves IsBusy false: the validation return happens before
        /// IsBusy is set, and the account-info failure path clears it itself.
        /// </summary>
        private async void Submit()
        {
            // If all fields are validated (i.e. field validation passed), then continue; otherwise,
            // display the validation error message
            if (!await ValidateVerificationCodeAsync())
            {
                Analytics.TrackEvent(LoginButtonTapped, new Dictionary<string, string> { { "Status", "Client side validation failed" } });

                return;
            }
            else
            {
                Analytics.TrackEvent(LoginButtonTapped, new Dictionary<string, string> { { "Status", "Client side validation passed" } });

                // Set only after validation passes, so a missing code never disables the button.
                IsBusy = true;

                // submit the `VerificationCode` to VerifyAccount using the API
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // When the server is unreachable, nothing is shown and execution falls through
                    // to the IsBusy reset at the end.
                    if (await m_statusDataService.IsDatabaseReachableAsync(false))
                    {
                        // apply the `VerificationCode` to VerifyAccount record
                        bool isVerified = false;

                        // Retry pattern: an authentication failure triggers one token refresh. If
                        // the refresh fails, isVerified stays false and the attempt is logged as
                        // unverified.
                        try
                        {
                            isVerified = await m_accountDataService.VerifyAccountAsync(VerificationCode);
                        }
                        catch (ServiceAuthenticationException ex)
                        {
                            if (await m_identityDataService.RefreshTokenAsync())
                            {
                                isVerified = await m_accountDataService.VerifyAccountAsync(VerificationCode);
                            }
                        }

                        if (isVerified)
                        {
                            // set this to 'true' i.e. successful login
                            Settings.IsLoggedIn = true;

                            // broadcast this login so we can refresh the dials on the Timeline View
                            m_eventAggregator.GetEvent<LoggedInEvent>().Publish();

                            Analytics.TrackEvent(LoginButtonTapped, new Dictionary<string, string> { { "Status", "Success - Account verified" } });

                            // get account info
                            try
                            {
                                // Account info is fetched after the login flag has been set; only
                                // a failed token refresh during this call undoes the login.
                                await m_accountDataService.GetAccountAsync();
                            }
                            catch (ServiceAuthenticationException ex)
                            {
                                if (await m_identityDataService.RefreshTokenAsync())
                                {
                                    await m_accountDataService.GetAccountAsync();
                                }
                                else
                                {
                                    // Rolls back the login. Because IsVerified and IsLoggedIn both
                                    // end up false, OnNavigatedFrom also resets LoginId when
                                    // GoBackToRootAsync leaves the page.
                                    Settings.IsLoggedIn = false;
                                    Settings.AccessToken = String.Empty;
                                    Settings.TokenType = String.Empty;
                                    Settings.RefreshToken = String.Empty;
                                    Settings.IsVerified = false;

                                    IsBusy = false;

                                    Analytics.TrackEvent(LoginButtonTapped, new Dictionary<string, string> { { "Status", "Failed - Error in getting account info" } });

                                    // redirect to Initial Login/Register page
                                    await m_navigationService.GoBackToRootAsync();

                                    return;
                                }
                            }

                            // register this device to the notification hub so the User can
                            // receive silent and visible notifications of update to his/her bookings
                            Guid? installationId = await AppCenter.GetInstallIdAsync();

                            // Device registration is skipped when App Center returns no install
                            // id. Navigation continues whether or not registration happens or
                            // succeeds.
                            if (installationId.HasValue)
                            {
                                string installIdString = installationId.Value.ToString();

                                // Single-letter platform code stored in Settings and sent with the
                                // registration: "A" for Android, "I" for iOS, and "O" for any
                                // other runtime platform.
                                string os = "O";

                                if (Device.RuntimePlatform == Device.Android)
                                {
                                    os = "A";
                                }
                                else if (Device.RuntimePlatform == Device.iOS)
                                {
                                    os = "I";
                                }

                                Settings.OperatingSystem = os;

                                string appVersion = m_appDataHelper.GetApplicationVersionName();

                                // Single-letter idiom code: "M" for a phone, "T" for a tablet, and
                                // "O" for any other idiom, such as desktop or TV.
                                string deviceType = "O";

                                // if the device is a phone
                                if (Device.Idiom == TargetIdiom.Phone)
                                {
                                    deviceType = "M";
                                }
                                // otherwise, if the device is a tablet
                                else if (Device.Idiom == TargetIdiom.Tablet)
                                {
                                    deviceType = "T";
                                }

                                Settings.DeviceType = deviceType;

                                bool isDeviceRegistered = false;

                                try
                                {
                                    // A failed refresh or a false result leaves isDeviceRegistered
                                    // false. No alert is shown and routing proceeds.
                                    isDeviceRegistered = await m_notificationDataService.RegisterDevice(installIdString, os, appVersion, deviceType);
                                }
                                catch (ServiceAuthenticationException ex)
                                {
                                    if (await m_identityDataService.RefreshTokenAsync())
                                    {
                                        isDeviceRegistered = await m_notificationDataService.RegisterDevice(installIdString, os, appVersion, deviceType);
                                    }
                                }
                            }

                            // if m_fromWhichSignUpPage is null or empty, then the user navigated
                            // here from the Login Page
                            if (String.IsNullOrWhiteSpace(m_fromWhichSignUpPage))
                            {
                                // Each "../" in a Prism URI removes one page before the target is
                                // pushed, so "../../../../MyBookingsHomePage" removes four pages.
                                // The two Settings flags are one-shot and are cleared before
                                // navigating; if both are set, only the add-booking flag is
                                // cleared.
                                if (Settings.HasLoginFromAddBookingPageViaMyBookingsHomePage)
                                {
                                    Settings.HasLoginFromAddBookingPageViaMyBookingsHomePage = false;

                                    // redirect to Home/Timeline Page
                                    await m_navigationService.NavigateAsync("../../../../MyBookingsHomePage");
                                }
                                else if (Settings.HasLoginFromSettingsPageViaMyBookingsHomePage)
                                {
                                    Settings.HasLoginFromSettingsPageViaMyBookingsHomePage = false;
                                    await m_navigationService.NavigateAsync("../../../../MyBookingsHomePage");

                                }
                                else
                                {
                                    // redirect to next Page
                                    await m_navigationService.NavigateAsync("../../../NoBookingsPage");
                                }
                            }
                            // otherwise, if m_fromWhichSignUpPage is not null, and the page value
                            // is equal to the value we specified in the InitialLoginRegisterPage View
                            // i.e. InitialLoginRegisterPage
                            else if (m_fromWhichSignUpPage == "InitialLoginRegisterPage")
                            {
                                // redirect to next Page
                                await m_navigationService.NavigateAsync("../../NoBookingsPage");
                            }
                            // otherwise, if m_fromWhichSignUpPage is not null, and the page value
                            // is equal to the value we specified in the LoginPage View i.e. LoginPage
                            else if (m_fromWhichSignUpPage == "LoginPage")
                            {
                                // Was the VerifyAccountPage navigated from the MyBookingsHomePage?
                                if (Settings.HasLoginFromAddBookingPageViaMyBookingsHomePage)
                                {
                                    // Routing matches the empty-origin case, while the
                                    // "InitialLoginRegisterPage" origin removes only two pages.
                                    // Any other non-empty origin matches no branch, so the user
                                    // stays on this page after a successful verification.
                                    Settings.HasLoginFromAddBookingPageViaMyBookingsHomePage = false;

                                    // redirect to Home/Timeline Page
                                    await m_navigationService.NavigateAsync("../../../../MyBookingsHomePage");
                                }
                                // Was the VerifyAccountPage navigated from the Settings Page?
                                else if (Settings.HasLoginFromSettingsPageViaMyBookingsHomePage)
                                {
                                    Settings.HasLoginFromSettingsPageViaMyBookingsHomePage = false;

                                    await m_navigationService.NavigateAsync("../../../../MyBookingsHomePage");

                                }
                                else
                                {
                                    // redirect to next Page
                                    await m_navigationService.NavigateAsync("../../../NoBookingsPage");
                                }
                            }
                        }
                        else
                        {
                            // A false verification result only logs the event. No alert is shown,
                            // and IsBusy is reset below so the user can try again.
                            Analytics.TrackEvent(LoginButtonTapped, new Dictionary<string, string> { { "Status", "Failed - Account unverified" } });
                        }
                    }
                }
                else
                {
                    // Without internet access the server is never contacted; the alert is the only
                    // outcome.
                    await m_dialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert, AppResources.NoNetworkConnectionMessageAlert, AppResources.CancelBtnAlert);
                }
            }

            IsBusy = false;
        }

        #endregion

        #region Resend Command

        private DelegateCommand m_resendCommand;

        public DelegateCommand ResendCommand
        {
            get
            {
                return (m_resendCommand = m_resendCommand ?? new DelegateCommand(Resend, CanResend));
            }
        }

        /// <summary>
        /// Always true, so Resend can be tapped even while a submit has set IsBusy.
        /// </summary>
        private bool CanResend()
        {
            return true;
        }

        /// <summary>
        /// Checks connectivity first, then server reachability. An unreachable server returns
        /// without an alert, unlike the no-network case.
        /// </summary>
        private async void Resend()
        {
            Analytics.TrackEvent(ResendLinkTapped);

            // Check if there is a network connection available
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // if the server is reachable, then resend Verification Code using the API
                if (await m_statusDataService.IsDatabaseReachableAsync(false))
                {
                    IsBusy = true;

                    bool status = false;

                    // resend verification code to the User
                    try
                    {
                        // Same single-retry pattern as Submit. status stays false when the refresh
                        // fails.
                        status = await m_accountDataService.RequestVerificationCodeAsync();
                    }
                    catch (ServiceAuthenticationException ex)
                    {
                        if (await m_identityDataService.RefreshTokenAsync())
                        {
                            status = await m_accountDataService.RequestVerificationCodeAsync();
                        }
                    }

                    // Only failure is reported; a successful resend shows no confirmation.
                    if (!status)
                    {
                        // Show an error message
                        await m_dialogService.DisplayAlertAsync(AppResources.ResendVerificationCodeStatusTitleAlert,
                                                                AppResources.ResendVerificationCodeErrorStatusMessageAlert,
                                                                AppResources.CancelBtnAlert);
                    }

                    IsBusy = false;
                }
            }
            // otherwise, if there is no network connection available
            else
            {
                await m_dialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert, AppResources.NoNetworkConnectionMessageAlert, AppResources.CancelBtnAlert);
            }
        }

        #endregion

        #region Validate Fields Functions

        /// <summary>
        /// Checks only that the code has non-whitespace text. No format check is made here, and the
        /// verdict comes from VerifyAccountAsync.
        /// </summary>
        private async Task<bool> ValidateVerificationCodeAsync()
        {
            if (String.IsNullOrWhiteSpace(VerificationCode))
            {
                await m_dialogService.DisplayAlertAsync(AppResources.MissingRequiredVerificationCodeTitleAlert,
                                                        AppResources.MissingVerificationCodeMessageAlert,
                                                        AppResources.CancelBtnAlert);

                return false;
            }

            return true;
        }

        #endregion
    }
}
