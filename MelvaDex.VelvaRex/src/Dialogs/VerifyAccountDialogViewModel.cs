/*
 * Backs a dialog where the user either confirms that their account has been verified or asks for
 * the verification email to be sent again. Both commands first require internet access and a
 * reachable database, and each service call that throws ServiceAuthenticationException gets one
 * token refresh followed by one retry. A confirmed verification marks the app logged in, publishes
 * LoggedInEvent, loads the account and registers the device for notifications. It then raises
 * RequestClose with an "isVerified" parameter for whoever opened the dialog. If the account cannot
 * be loaded, stored tokens are cleared and the dialog closes with "isVerified" false.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MelvaDex.CommonCode.Events;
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
using Prism.Services.Dialogs;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelvaDex.VelvaRex.Dialogs
{
    public class VerifyAccountDialogViewModel : DialogViewModelBase, IDialogAware
    {
        /// <summary>
        /// Tag prefixes console output. The two event names are sent to App Center Analytics, each
        /// on its own per tap; for the done button the name is sent again with a Status property
        /// describing the outcome.
        /// </summary>
        private const string Tag = "VerifyAccountDialogViewModel - ";
        private const string VerifyAccountDialogEventTag = "VerifyAccountDialog: ";
        private const string VerificationDoneButtonTapped = VerifyAccountDialogEventTag + "Verification done button tapped";
        private const string ResendLinkTapped = VerifyAccountDialogEventTag + "Resend link for verification code tapped";

        private readonly IStatusDataService m_statusDataService;
        private readonly IEventAggregator m_eventAggregator;
        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_pageDialogService;
        private readonly IIdentityDataService m_identityDataService;
        private readonly IAccountDataService m_accountDataService;
        private readonly INotificationDataService m_notificationDataService;
        private readonly IAppDataHelper m_appDataHelper;

        public VerifyAccountDialogViewModel(IStatusDataService statusDataService,
            IEventAggregator eventAggregator, INavigationService navigationService,
            IPageDialogService pageDialogService, IIdentityDataService identityDataService, IAccountDataService accountDataService,
            INotificationDataService notificationDataService, IAppDataHelper appDataHelper)
        {
            m_statusDataService = statusDataService;
            m_eventAggregator = eventAggregator;
            m_navigationService = navigationService;
            m_pageDialogService = pageDialogService;
            m_identityDataService = identityDataService;
            m_accountDataService = accountDataService;
            m_notificationDataService = notificationDataService;
            m_appDataHelper = appDataHelper;
            // Commands are created once here and exposed through get-only properties, so bindings
            // see the same instances for the dialog's lifetime.
            VerificationDoneCommand = new DelegateCommand(OnVerificationDoneTapped);
            ResendCommand = new DelegateCommand(OnResendTapped);
        }

        public DelegateCommand VerificationDoneCommand { get; }
        public DelegateCommand ResendCommand { get; }


        /// <summary>
        /// Raising this asks the hosting dialog service to close the dialog. The handlers pass
        /// "isVerified" so the caller can tell a verified close from a failed one.
        /// </summary>
        public event Action<IDialogParameters> RequestClose;

        /// <summary>
        /// Closing is never blocked, even while a verification call is still running.
        /// </summary>
        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
            Console.WriteLine($"{Tag}Dialog closed");
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
        }

        /// <summary>
        /// Async void because it is a command handler; apart from the retried account fetch,
        /// exceptions other than ServiceAuthenticationException are not caught here and escape the handler.
        /// </summary>
        private async void OnVerificationDoneTapped()
        {
            Analytics.TrackEvent(VerificationDoneButtonTapped);

            // Busy is shown before the connectivity checks, unlike in OnResendTapped. It is
            // cleared on every path that returns normally.
            IsBusy = true;

            // Without internet an alert is shown. If the database check fails, no alert is shown
            // and the method just clears busy and ends.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (await m_statusDataService.IsDatabaseReachableAsync(false))
                {
                    // Starts false so a failed refresh is treated the same as an unverified
                    // account and leads to the not-verified alert.
                    var isVerified = false;

                    try
                    {
                        isVerified = await m_accountDataService.VerificationStatusAsync();
                    }
                    catch (ServiceAuthenticationException)
                    {
                        var isAccessTokenRefreshed = await m_identityDataService.RefreshTokenAsync();
                        if (isAccessTokenRefreshed)
                        {
                            isVerified = await m_accountDataService.VerificationStatusAsync();
                        }
                    }


                    if (isVerified)
                    {
                        // Logged-in state is set and announced before the account fetch. If that
                        // fetch later fails for good, the block below sets IsLoggedIn back to
                        // false, but LoggedInEvent has already been published.
                        Settings.IsLoggedIn = true;
                        m_eventAggregator.GetEvent<LoggedInEvent>().Publish();
                        Analytics.TrackEvent(VerificationDoneButtonTapped,
                            new System.Collections.Generic.Dictionary<string, string>
                            {
                                { "Status", "Success - Account verified" }
                            });

                        try
                        {
                            // Only whether this call throws affects the flow here; its return
                            // value is not used.
                            await m_accountDataService.GetAccountAsync();
                        }
                        catch (ServiceAuthenticationException)
                        {
                            // Same single refresh-and-retry as above; an exception from the
                            // retried call is handled like a failed refresh.
                            var isAccessTokenRefreshed = await m_identityDataService.RefreshTokenAsync();
                            if (isAccessTokenRefreshed)
                            {
                                try
                                {
                                    await m_accountDataService.GetAccountAsync();
                                }
                                catch (Exception)
                                {
                                    isAccessTokenRefreshed = false;
                                }
                            }
                            // Reached both when the refresh fails and when the retried fetch
                            // throws, since the catch above turns that into isAccessTokenRefreshed
                            // = false.
                            if (!isAccessTokenRefreshed)
                            {
                                // Clearing the tokens and flags undoes the Settings.IsLoggedIn set
                                // above, so the app is left fully logged out.
                                Settings.IsLoggedIn = false;
                                Settings.AccessToken = string.Empty;
                                Settings.TokenType = string.Empty;
                                Settings.RefreshToken = string.Empty;
                                Settings.IsVerified = false;
                                // Busy must be cleared here because the return below skips the
                                // reset at the end of the method.
                                IsBusy = false;
                                Analytics.TrackEvent(VerificationDoneButtonTapped,
                                    new System.Collections.Generic.Dictionary<string, string>
                                    {
                                    { "Status", "Failed - Error in getting account info" }
                                    });
                                RequestClose(new DialogParameters
                                {
                                    { "isVerified", false }
                                });
                                return;
                            }
                        }

                        // Awaited before closing so the busy state stays up while the device
                        // registers. A device without an App Center install id is simply not
                        // registered.
                        await RegisterDevice();

                        // On success the dialog closes with true, and execution then continues to
                        // the busy reset after the if blocks.
                        RequestClose(new DialogParameters
                        {
                            { "isVerified", true }
                        });
                    }
                    else
                    {
                        Analytics.TrackEvent(VerificationDoneButtonTapped,
                            new System.Collections.Generic.Dictionary<string, string>
                            {
                                { "Status", "Failed - Account unverified" }
                            });
                        // An unverified account keeps the dialog open, so the user can finish
                        // verifying and tap the button again.
                        await m_pageDialogService.DisplayAlertAsync(AppResources.AccountNotVerifiedTitleAlert,
                            AppResources.AccountNotVerifiedMessageAlert,
                            AppResources.CancelBtnAlert);
                    }
                }
            }
            else
            {
                await m_pageDialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert,
                      AppResources.NoNetworkConnectionMessageAlert,
                      AppResources.CancelBtnAlert);
            }

            IsBusy = false;
        }

        private async Task RegisterDevice()
        {
            // The install id is nullable. When it is null, nothing is registered and no Settings
            // values change.
            var appCenterId = await AppCenter.GetInstallIdAsync();
            if (appCenterId != null)
            {
                var installIdString = appCenterId.Value.ToString();
                // The platform code is "A" for Android, "I" for iOS and "O" for any other runtime
                // platform. It is saved to Settings before the registration call, so it persists
                // even when registration fails.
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
                // The device type code follows the same pattern: "M" for a phone idiom, "T" for a
                // tablet and "O" otherwise.
                var deviceType = "O";
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    deviceType = "M";
                }
                else if (Device.Idiom == TargetIdiom.Tablet)
                {
                    deviceType = "T";
                }
                Settings.DeviceType = deviceType;

                var isDeviceRegistered = false;
                // A false result or a failed refresh does not stop the dialog closing with true.
                // Only an exception other than ServiceAuthenticationException, or one thrown by
                // the retried call, propagates to OnVerificationDoneTapped.
                try
                {
                    isDeviceRegistered = await m_notificationDataService.RegisterDevice(installIdString, os, appVersion, deviceType);
                }
                catch (ServiceAuthenticationException)
                {
                    //In this case failure is well accepted
                    var isAccessTokenRefreshed = await m_identityDataService.RefreshTokenAsync();
                    if (isAccessTokenRefreshed)
                    {
                        isDeviceRegistered = await m_notificationDataService.RegisterDevice(installIdString, os, appVersion, deviceType);
                    }
                }
            }
            
        }

        /// <summary>
        /// Uses the same connectivity and refresh-once pattern as verification, but busy is set
        /// only once the database is known to be reachable, and the dialog never closes from here.
        /// </summary>
        private async void OnResendTapped()
        {
            Analytics.TrackEvent(ResendLinkTapped);

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (await m_statusDataService.IsDatabaseReachableAsync(false))
                {
                    IsBusy = true;
                    // Stays false when the refresh fails, which shows the error alert rather than
                    // the success one.
                    var status = false;

                    try
                    {
                        status = await m_accountDataService.ResendVerificationEmailAsync();
                    }
                    catch (ServiceAuthenticationException)
                    {
                        var isAccessTokenRefreshed = await m_identityDataService.RefreshTokenAsync();
                        if (isAccessTokenRefreshed)
                        {
                            status = await m_accountDataService.ResendVerificationEmailAsync();
                        }
                    }

                    // Either outcome only shows an alert; the user stays in the dialog to verify
                    // or resend again.
                    if (status)
                    {
                        await m_pageDialogService.DisplayAlertAsync(AppResources.ResendVerificationEmailStatusTitleAlert,
                           AppResources.ResendVerificationCodeSuccessStatusMessageAlert,
                           AppResources.CancelBtnAlert);
                    }
                    else
                    {
                        await m_pageDialogService.DisplayAlertAsync(AppResources.ResendVerificationEmailStatusTitleAlert,
                            AppResources.ResendVerificationEmailErrorStatusMessageAlert,
                            AppResources.CancelBtnAlert);
                    }

                    IsBusy = false;
                }
            }
            else
            {
                await m_pageDialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert,
                       AppResources.NoNetworkConnectionMessageAlert,
                       AppResources.CancelBtnAlert);
            }

        }


    }
}
