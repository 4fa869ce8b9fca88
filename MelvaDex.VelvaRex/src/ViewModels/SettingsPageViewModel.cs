/*
 * Backs the settings page. It exposes switches and links as bindable properties and Prism
 * commands. Most getters and setters read or write the static Settings store. Server actions
 * follow one pattern: check connectivity, check that the database is reachable, call a data
 * service, and on ServiceAuthenticationException refresh the token and retry once, logging each
 * outcome as an analytics event. Initialize must run first, because it loads the account and sets
 * HasInitialized, which gates the toggle commands. Each logout path ends in DoLocalLogoutAsync,
 * which cleans the Akavache UserAccount cache and navigates away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using MelvaDex.CommonCode.Events;
using MelvaDex.CommonCode.Exceptions;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Services;
using Microsoft.AppCenter.Analytics;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using AppResources = MelvaDex.VelvaRex.Resources.AppResources;

namespace MelvaDex.VelvaRex.ViewModels
{
    /// <summary>
    /// Each command property builds its DelegateCommand on first access and keeps it in a field.
    /// Commands that call ObservesProperty(() =&gt; IsBusy) are disabled while an async action
    /// runs, because each handler sets IsBusy to true first and back to false at the end.
    /// </summary>
    public class SettingsPageViewModel : ViewModelBase
    {
        #region Tags

        private const string Tag = "SettingsPageViewModel - ";
        /// <summary>
        /// Prefix for every analytics event name below and for the console message written when the
        /// delete account dialog fails. Changing it renames all of those events at once.
        /// </summary>
        private const string SettingsPageEventTag = "SettingsPage: ";

        #endregion

        #region Events

        // Taps
        private const string MyAccountSettingTapped = SettingsPageEventTag + "My Account page link tapped";
        private const string UpdateBookingListSettingTapped = SettingsPageEventTag + "Update booking list action tapped";
        private const string DeleteAllNonAccountBasedBookingsSettingTapped = SettingsPageEventTag + "Delete all non-account bookings action tapped";
        private const string DeleteAllBookingsSettingTapped = SettingsPageEventTag + "Delete all bookings action tapped";
        private const string LinkedAccountsSettingTapped = SettingsPageEventTag + "Linked accounts action tapped";
        private const string LogoutSettingTapped = SettingsPageEventTag + "Log out action tapped";
        private const string LoginSettingTapped = SettingsPageEventTag + "Log in action tapped";
        private const string GlobalLogoutSettingTapped = SettingsPageEventTag + "Global log out action tapped";
        private const string ChangeUsernameSettingTapped = SettingsPageEventTag + "Change Username page link tapped";
        private const string ChangePasswordSettingTapped = SettingsPageEventTag + "Change Password page link tapped";
        private const string DeleteAccountSettingTapped = SettingsPageEventTag + "Delete account action tapped";

        // Toggle
        private const string HideCancelledBookingsSwitchToggled = SettingsPageEventTag + "Hide cancelled bookings switch toggled";
        /// <summary>
        /// Used by the switch bound to IsHidePricingIfLoggedOutSettingOn, whose handler calls
        /// SuppressSharedData and UnsuppressSharedData on the account service.
        /// </summary>
        private const string HidePricingUnlessLoggedInSwitchToggled = SettingsPageEventTag + "Hide pricing unless logged in switch toggled";
        private const string EnableFingerprintAuthSwitchToggled = SettingsPageEventTag + "Enable fingerprint authentication switch toggled";

        #endregion

        #region Array Bindings

        /// <summary>
        /// Suffixes placed after "Success" or "Failed" in the Status property of analytics events.
        /// For example, a failed single logout reports "Failed - Logged out server side".
        /// </summary>
        private const string LoggedOutServerSideValue = " - Logged out server side";
        private const string GloballyLoggedOutServerSideValue = " - Globally logged out server side";
        private const string DeleteAccountServerSideValue = " - Account deleted server side";
        private const string UpdateBookingListValue = " - Update booking list";

        // HideCancelledBookingsSetting
        private const int HideCancelledBookingsSettingViewBindings = 8;

        // HidePricingIfLoggedOutSetting
        private const int HidePricingIfLoggedOutSettingViewBindings = 4;

        // EnableFingerprintAuthSetting
        private const int EnableFingerprintAuthSettingViewBindings = 4;

        #endregion

        #region Fields

        /// <summary>
        /// Asked before each server call whether the database is reachable. A false answer skips
        /// the call entirely, usually without telling the user.
        /// </summary>
        private readonly IStatusDataService m_statusDataService;
        private readonly IEventAggregator m_eventAggregator;
        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_pageDialogService;
        /// <summary>
        /// Used here only for RefreshTokenAsync, the one retry step after a
        /// ServiceAuthenticationException.
        /// </summary>
        private readonly IIdentityDataService m_identityDataService;
        private readonly IAccountDataService m_accountDataService;
        private readonly IBookingDataService m_bookingDataService;
        /// <summary>
        /// Supplies the version name shown in AppVersion.
        /// </summary>
        private readonly IAppDataHelper m_appDataHelper;
        /// <summary>
        /// Used only to open DeleteAccountDialog. The dialog does the deletion and reports the
        /// outcome back through its result parameters.
        /// </summary>
        private readonly IDialogService m_dialogService;

        /// <summary>
        /// Last Account loaded from the server or cache, set by UpdateSettings and
        /// OnConnectivityChanged. It stays null until one of those succeeds. The toggle handlers
        /// change it and write it back to the cache under the "account" key, and
        /// LinkedAccountsCommand does nothing while it is null.
        /// </summary>
        private Account m_myAccountdetails;

        private int m_hideCancelledBookingsToggleCounter;
        private int m_hidePricingUnlessLoggedInToggleCounter;
        private int m_enableFingerprintAuthToggleCounter;

        private bool m_resetHideCancelledBookingsToogleAfterFailure;
        private bool m_resetHidePricingUnlessLoggedInToogleAfterFailure;
        private bool m_resetEnableFingerprintAuthToogleAfterFailure;

        /// <summary>
        /// Read from the "isFromNoBookingsPage" navigation parameter. When true, DoLocalLogoutAsync
        /// sends the user to InitialLoginRegisterPage instead of going back or to LaunchPage.
        /// </summary>
        private bool m_isFromNoBookingsPage;

        #endregion

        #region Constructor

        /// <summary>
        /// Stores the injected services and subscribes to LoggedOutEvent. That event is also
        /// published by this class's own DoLocalLogoutAsync, so this instance receives its own
        /// logout notice.
        /// </summary>
        public SettingsPageViewModel(
            IStatusDataService statusDataService,
            IEventAggregator eventAggregator,
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IIdentityDataService identityDataService,
            IAccountDataService accountDataService,
            IBookingDataService bookingDataService,
            IAppDataHelper appDataHelper,
            IDialogService dialogService)
            : base(navigationService, pageDialogService)
        {
            m_statusDataService = statusDataService;
            m_eventAggregator = eventAggregator;
            m_navigationService = navigationService;
            m_pageDialogService = pageDialogService;
            m_identityDataService = identityDataService;
            m_accountDataService = accountDataService;
            m_bookingDataService = bookingDataService;
            m_appDataHelper = appDataHelper;
            m_dialogService = dialogService;

            // Any LoggedOutEvent makes the page re-read IsLoggedIn from Settings through
            // OnLoggedOutEvent.
            m_eventAggregator.GetEvent<LoggedOutEvent>().Subscribe(OnLoggedOutEvent);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Set once, at the end of Initialize, for both logged-in and logged-out users.
        /// </summary>
        public string AppVersion
        {
            get => m_appVersion;
            set => SetProperty(ref m_appVersion, value);
        }

        /// <summary>
        /// The getter copies Settings.IsLoggedIn into the backing field on every read, so raising
        /// PropertyChanged is enough to show a change made elsewhere. The setter writes Settings
        /// before notifying, so bindings that re-read see the stored value.
        /// </summary>
        public bool IsLoggedIn
        {
            get => m_isLoggedIn = Settings.IsLoggedIn;
            set
            {
                Settings.IsLoggedIn = value;
                SetProperty(ref m_isLoggedIn, value);
            }
        }

        /// <summary>
        /// True when either account bookings or manually added bookings exist in Settings. It has
        /// no setter, so views refresh it only when RaisePropertyChanged is called for it, as in
        /// ExecuteUpdateBookingListCommand.
        /// </summary>
        public bool HasLiveBookings
        {
            get => m_hasLiveBookings = Settings.HasAccountBookings || Settings.HasManuallyAddedBookings;
        }

        public bool HasManuallyAddedBookings
        {
            // Read straight from Settings. Both delete-all commands observe this property, so
            // their enabled state is re-checked only when a change notification is raised for it.
            get => m_hasManuallyAddedBookings = Settings.HasManuallyAddedBookings;
        }

        /// <summary>
        /// State of the hide cancelled bookings switch. UpdateSettings fills it from the account,
        /// and the toggle handler writes the old value back when the server rejects the change.
        /// </summary>
        public bool IsHideCancelledBookingsSettingOn
        {
            get => m_isHideCancelledBookingsSettingOn;
            set => SetProperty(ref m_isHideCancelledBookingsSettingOn, value);
        }

        public bool IsHidePricingIfLoggedOutSettingOn
        {
            get => m_isHidePricingIfLoggedOutSettingOn;
            set => SetProperty(ref m_isHidePricingIfLoggedOutSettingOn, value);
        }

        /// <summary>
        /// The inverse of the account's PricelessItineraries flag, assigned in UpdateSettings.
        /// </summary>
        public bool ShowSupressSharedDataSetting
        {
            get => m_showSuppressSharedDataSetting;
            set => SetProperty(ref m_showSuppressSharedDataSetting, value);
        }

        /// <summary>
        /// Copied from the account's Developer flag in UpdateSettings.
        /// </summary>
        public bool ShowDeveloperSettings
        {
            get => m_showDeveloperSettings;
            set => SetProperty(ref m_showDeveloperSettings, value);
        }

        /// <summary>
        /// Loaded from Settings.UseDevEnvironment only in Initialize, and only for logged-in users.
        /// </summary>
        public bool IsUseDevEnvironmentSettingOn
        {
            get => m_isUseDevEnvironmentSettingOn;
            set => SetProperty(ref m_isUseDevEnvironmentSettingOn, value);
        }

        public bool IsEnableFingerprintAuthSettingOn
        {
            get => m_isEnableFingerprintAuthSettingOn;
            set => SetProperty(ref m_isEnableFingerprintAuthSettingOn, value);
        }

        /// <summary>
        /// Set in Initialize from the fingerprint plugin's availability and authentication type.
        /// Face authentication on Android counts as unavailable.
        /// </summary>
        public bool IsFingerprintSensorAvailable
        {
            get => m_isFingerprintSensorAvailable;
            set => SetProperty(ref m_isFingerprintSensorAvailable, value);
        }

        /// <summary>
        /// Becomes true only at the end of the logged-in path of Initialize, and it raises no
        /// change notification. The toggle commands still pick it up, because IsBusy turns false
        /// right after it and they observe IsBusy. For logged-out users it stays false, so the
        /// toggles never run.
        /// </summary>
        public bool HasInitialized { get; set; }

        /// <summary>
        /// Read straight from Settings. The dev environment toggle raises its change notification
        /// after updating the stored value.
        /// </summary>
        public bool IsAltServerDetailsAvailable
        {
            get => Settings.IsAltServerDetailsAvailable;
        }

        /// <summary>
        /// Writes the same Settings.UseAltServer flag that UseDevServer writes, but with the
        /// opposite sense.
        /// </summary>
        public bool UseAltServer
        {
            get => m_useAltServer;
            set
            {
                SetProperty(ref m_useAltServer, value);
                Settings.UseAltServer = value;
            }
        }

        /// <summary>
        /// Stores the inverse into Settings.UseAltServer, so this property and UseAltServer act as
        /// two choices over one stored flag. Setting one updates only its own backing field and
        /// raises no notification for the other.
        /// </summary>
        public bool UseDevServer
        {
            get => m_useDevServer;
            set
            {
                SetProperty(ref m_useDevServer, value);
                Settings.UseAltServer = !value;
            }
        }

        #endregion

        #region Prism.Mvvm.BindableBase

        /// <summary>
        /// Prism initialization for the page. It reads the optional navigation parameter, then, for
        /// logged-in users, works out fingerprint support and loads the account details before
        /// enabling the toggles. It is async void, so the navigation service does not wait for it
        /// to finish.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.SettingsTitlePage;

            // The value is expected as the string "True" or "False". The cast throws if the value
            // is not a string, and bool.Parse throws on any other text.
            if (parameters.ContainsKey("isFromNoBookingsPage"))
            {
                m_isFromNoBookingsPage = bool.Parse((string) parameters["isFromNoBookingsPage"]);
            }

            // Logged-out users skip fingerprint detection and account loading. Only Title and
            // AppVersion are set for them.
            if (IsLoggedIn)
            {
                // Disables every command that observes IsBusy while the device and account data
                // load.
                IsBusy = true;

                IsUseDevEnvironmentSettingOn = Settings.UseDevEnvironment;

                var isFingerprintAvailable = await CrossFingerprint.Current.GetAvailabilityAsync();
                var authType = await CrossFingerprint.Current.GetAuthenticationTypeAsync();

                // On Android, an available sensor whose authentication type is Face is treated as
                // having no sensor. On other platforms face authentication counts as available.
                if (isFingerprintAvailable == FingerprintAvailability.Available &&
                    authType == AuthenticationType.Face &&
                    Device.RuntimePlatform == Device.Android)
                {
                    IsFingerprintSensorAvailable = false;
                }
                else if (isFingerprintAvailable == FingerprintAvailability.NoSensor)
                {
                    IsFingerprintSensorAvailable = false;
                }
                else
                {
                    IsFingerprintSensorAvailable = true;
                    // The switch shows the stored preference only when a usable sensor is
                    // reported. Otherwise it keeps its default value.
                    IsEnableFingerprintAuthSettingOn = Settings.IsFingerprintAuthEnabled;
                }

                // The account must load before the toggles are enabled. The toggle handlers update
                // m_myAccountdetails, and UpdateSettings sets the switch values from it.
                await GetAccountDetailsAsync();

                // Until HasInitialized and IsBusy change below, all four toggle commands return
                // false from CanExecute. Switch values assigned while loading the account
                // therefore cannot start server calls.
                await Task.Delay(50);

                HasInitialized = true;

                IsBusy = false;
            }

            // Runs for every user. The label joins the localized version label and the version
            // name with a space.
            AppVersion = $"{AppResources.VersionLabel} {m_appDataHelper.GetApplicationVersionName()}";

            base.Initialize(parameters);
        }

        /// <summary>
        /// ConnectivityChanged is a static event, so the handler added here keeps this instance
        /// referenced until OnNavigatedFrom removes it. The two overrides must stay paired.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            Connectivity.ConnectivityChanged += OnConnectivityChanged;

            base.OnNavigatedTo(parameters);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;

            base.OnNavigatedFrom(parameters);
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        #endregion

        #region Commands

        #region ControlNotificationsCommand

        /// <summary>
        /// Not tied to IsBusy, so navigating to NotificationsPage stays enabled while other actions
        /// run.
        /// </summary>
        public DelegateCommand ControlNotificationsCommand =>
            m_controlNotificationsCommand ?? (m_controlNotificationsCommand = new DelegateCommand(ExecuteControlNotificationsCommand, CanExecuteControlNotificationsCommand));

        private bool CanExecuteControlNotificationsCommand()
        {
            return true;
        }

        private async void ExecuteControlNotificationsCommand()
        {
            await m_navigationService.NavigateAsync("NotificationsPage");
        }

        #endregion

        #region MyAccountCommand

        public DelegateCommand MyAccountCommand =>
            m_myAccountCommand ?? (m_myAccountCommand =
                new DelegateCommand(ExecuteMyAccountCommand, CanExecuteMyAccountCommand).ObservesProperty(() => IsBusy));

        private bool CanExecuteMyAccountCommand()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Logs the tap with the current LoginId, then opens MyAccountPage.
        /// </summary>
        private async void ExecuteMyAccountCommand()
        {
            Analytics.TrackEvent(MyAccountSettingTapped, new Dictionary<string, string>
            {
                {
                    "LoginId", $"{Settings.LoginId}"
                },
            });

            await m_navigationService.NavigateAsync("MyAccountPage");
        }

        #endregion

        #region LoginCommand

        public DelegateCommand LoginCommand =>
            m_loginCommand ?? (m_loginCommand =
                new DelegateCommand(ExecuteLoginCommand, CanExecuteLoginCommand).ObservesProperty(() => IsBusy));

        private bool CanExecuteLoginCommand()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Records in Settings that login started from this page, then navigates to LaunchPage. The
        /// flag is set before navigating so that it is already stored when the next page loads.
        /// </summary>
        private async void ExecuteLoginCommand()
        {
            Analytics.TrackEvent(LoginSettingTapped);

            Settings.HasLoginFromSettingsPageViaMyBookingsHomePage = true;

            await m_navigationService.NavigateAsync("LaunchPage");
        }

        #endregion

        #region LogoutCommand

        public DelegateCommand LogoutCommand =>
            m_logoutCommand ?? (m_logoutCommand =
                new DelegateCommand(ExecuteLogoutCommand, CanExecuteLogoutCommand).ObservesProperty(() => IsBusy));

        private bool CanExecuteLogoutCommand()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Asks for confirmation, then tries a server logout when online. Whether or not the server
        /// confirms it, the method always finishes with a local logout. Declining the dialog only
        /// clears IsBusy.
        /// </summary>
        private async void ExecuteLogoutCommand()
        {
            IsBusy = true;

            var response = await m_pageDialogService.DisplayAlertAsync(
                AppResources.LogoutTitleAlert,
                AppResources.LogoutMessageAlert,
                AppResources.YesTextBtnAlert,
                AppResources.NoTextBtnAlert);

            if (response)
            {
                Analytics.TrackEvent(LogoutSettingTapped,
                    new Dictionary<string, string>
                    {
                        {
                            "Status", "User triggering logout..."
                        },
                        {
                            "LoginId", $"{Settings.LoginId}"
                        },
                    });

                // Stays false when the device is offline, when the database is unreachable, or
                // when the token refresh fails. In each of those cases the credential wipe below
                // runs.
                var isLoggedOut = false;

                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var isDbReachable = await m_statusDataService.IsDatabaseReachableAsync();

                    if (isDbReachable)
                    {
                        // A ServiceAuthenticationException triggers one token refresh and, if that
                        // succeeds, one more logout attempt. No further retries follow.
                        try
                        {
                            isLoggedOut = await m_accountDataService.Logout();
                        }
                        catch (ServiceAuthenticationException)
                        {
                            var isAccessTokenRefreshed = await m_identityDataService.RefreshTokenAsync();

                            if (isAccessTokenRefreshed)
                            {
                                isLoggedOut = await m_accountDataService.Logout();
                            }
                        }
                    }
                }

                // Stored credentials and the verification flag are cleared here only when the
                // server logout was not confirmed. The analytics event is sent first, so it still
                // carries the LoginId before it is reset to 0.
                if (!isLoggedOut)
                {
                    Analytics.TrackEvent(LogoutSettingTapped, new Dictionary<string, string>
                    {
                        {
                            "Status", $"Failed{LoggedOutServerSideValue}"
                        },
                        {
                            "LoginId", $"{Settings.LoginId}"
                        },
                    });

                    Settings.LoginId = 0;
                    Settings.AccessToken = string.Empty;
                    Settings.TokenType = string.Empty;
                    Settings.RefreshToken = string.Empty;

                    Settings.IsVerified = false;
                }
                else
                {
                    Analytics.TrackEvent(LogoutSettingTapped, new Dictionary<string, string>
                    {
                        {
                            "Status", $"Success{LoggedOutServerSideValue}"
                        },
                    });
                }

                // Runs on both outcomes. It clears the cache, publishes LoggedOutEvent and
                // navigates away, and IsBusy is cleared only after it returns.
                await DoLocalLogoutAsync();
            }

            IsBusy = false;
        }

        #endregion

        #region GlobalLogoutCommand

        public DelegateCommand GlobalLogoutCommand =>
            m_globalLogoutCommand ?? (m_globalLogoutCommand =
                new DelegateCommand(ExecuteGlobalLogoutCommand, CanExecuteGlobalLogoutCommand).ObservesProperty(() => IsBusy));

        private bool CanExecuteGlobalLogoutCommand()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Unlike the single logout, this requires a network connection up front and asks for
        /// confirmation only after the database answers. If the database is unreachable, no dialog
        /// or logout happens and only IsBusy is cleared. When offline, the user sees a
        /// no-connection alert.
        /// </summary>
        private async void ExecuteGlobalLogoutCommand()
        {
            IsBusy = true;

            Analytics.TrackEvent(GlobalLogoutSettingTapped);

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var isDbReachable = await m_statusDataService.IsDatabaseReachableAsync();

                if (isDbReachable)
                {
                    var response = await m_pageDialogService.DisplayAlertAsync(
                        AppResources.LogoutTitleAlert,
                        AppResources.GlobalLogoutMessageAlert,
                        AppResources.YesTextBtnAlert,
                        AppResources.NoTextBtnAlert);

                    // Sent after the dialog whatever the user answered, so it counts prompts that
                    // were shown, not logouts that were confirmed.
                    Analytics.TrackEvent(GlobalLogoutSettingTapped, new Dictionary<string, string>
                    {
                        {
                            "Status", "User triggering global logout..."
                        },
                        {
                            "LoginId", $"{Settings.LoginId}"
                        },
                    });

                    if (response)
                    {
                        var isLoggedOut = false;

                        try
                        {
                            // Same single-retry pattern as the normal logout, with globalLogout
                            // set to true.
                            isLoggedOut = await m_accountDataService.Logout(globalLogout: true);
                        }
                        catch (ServiceAuthenticationException)
                        {
                            var isAccessTokenRefreshed = await m_identityDataService.RefreshTokenAsync();

                            if (isAccessTokenRefreshed)
                            {
                                isLoggedOut = await m_accountDataService.Logout(globalLogout: true);
                            }
                        }

                        if (!isLoggedOut)
                        {
                            Analytics.TrackEvent(GlobalLogoutSettingTapped, new Dictionary<string, string>
                            {
                                {
                                    "Status",
                                    $"Failed{GloballyLoggedOutServerSideValue}"
                                },
                                {
                                    "LoginId", $"{Settings.LoginId}"
                                },
                            });

                            // As in the single logout, the credentials are wiped locally only when
                            // the server did not confirm the global logout.
                            Settings.LoginId = 0;
                            Settings.AccessToken = string.Empty;
                            Settings.TokenType = string.Empty;
                            Settings.RefreshToken = string.Empty;

                            Settings.IsVerified = false;
                        }
                        else
                        {
                            Analytics.TrackEvent(GlobalLogoutSettingTapped, new Dictionary<string, string>
                            {
                                {
                                    "Status",
                                    $"Success{GloballyLoggedOutServerSideValue}"
                                },
                            });
                        }

                        await DoLocalLogoutAsync();
                    }
                }
            }
            else
            {
                // no network connection
                await m_pageDialogService.DisplayAlertAsync(
                    AppResources.NoNetworkConnectionTitleAlert,
                    AppResources.NoNetworkConnectionMessageAlert,
                    AppResources.CancelBtnAlert);
            }

            IsBusy = false;
        }

        #endregion

        #region DeleteAccountCommand

        public DelegateCommand DeleteAccountCommand =>
            m_deleteCommand ?? (m_deleteCommand =
                new DelegateCommand(ExecuteDeleteAccountCommand, CanExecuteDeleteAccountCommand).ObservesProperty(() => IsBusy));

        private bool CanExecuteDeleteAccountCommand()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Opens DeleteAccountDialog, which performs the deletion, and acts on the
        /// "isAccountDeleted" result. A local logout follows only when the dialog reports true.
        /// </summary>
        private async void ExecuteDeleteAccountCommand()
        {
            Analytics.TrackEvent(DeleteAccountSettingTapped, new Dictionary<string, string>
            {
                {
                    "Status", "User triggering account deletion..."
                },
                {
                    "LoginId", $"{Settings.LoginId}"
                },
            });

            IsBusy = true;

            var result = await m_dialogService.ShowDialogAsync("DeleteAccountDialog");

            // A failed dialog is written to the console using the inner exception's message when
            // there is one. No alert is shown, and the method returns early after clearing IsBusy.
            if (result.Exception != null)
            {
                var ex = result.Exception;
                var message = (ex.InnerException ?? ex).Message;

                Console.WriteLine($"{SettingsPageEventTag}Dialog failed. {message}");

                IsBusy = false;

                return;
            }

            // If the dialog closes without this key, nothing is tracked, and the user stays logged
            // in with only IsBusy cleared.
            if (result.Parameters.ContainsKey("isAccountDeleted"))
            {
                var isAccountDeleted = result.Parameters.GetValue<bool>("isAccountDeleted");

                // The failure is only tracked. The user stays logged in and sees no alert from
                // this method.
                if (!isAccountDeleted)
                {
                    Analytics.TrackEvent(DeleteAccountSettingTapped, new Dictionary<string, string>
                    {
                        {
                            "Status", $"Failed{DeleteAccountServerSideValue}"
                        },
                        {
                            "LoginId", $"{Settings.LoginId}"
                        },
                    });
                }
                else
                {
                    Analytics.TrackEvent(DeleteAccountSettingTapped, new Dictionary<string, string>
                    {
                        {
                            "Status", $"Success{DeleteAccountServerSideValue}"
                        },
                    });

                    // The account no longer exists on the server, so the same local cleanup and
                    // navigation as a logout follow.
                    await DoLocalLogoutAsync();
                }
            }

            IsBusy = false;
        }

        #endregion

        #region ViewHelpCommand

        public DelegateCommand ViewHelpCommand => m_viewHelpCommand ?? (m_viewHelpCommand = new DelegateCommand(ExecuteViewHelpCommand, CanExecuteViewHelpCommand));

        private bool CanExecuteViewHelpCommand()
        {
            return true;
        }

        private async void ExecuteViewHelpCommand()
        {
            await m_navigationService.NavigateAsync("HelpPage");
        }

        #endregion

        #region UpdateBookingListCommand

        public DelegateCommand UpdateBookingListCommand =>
            m_updateBookingListCommand ?? (m_updateBookingListCommand =
                new DelegateCommand(ExecuteUpdateBookingListCommand, CanExecuteUpdateBookingListCommand).ObservesProperty(() => IsBusy));

        private bool CanExecuteUpdateBookingListCommand()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Reloads bookings when online and the database is reachable. Logged-in users fetch live
        /// bookings from the server; logged-out users with manual bookings re-request each cached
        /// booking. On success, the method publishes UserUpdatedBookingListEvent, refreshes the two
        /// Settings-backed properties and shows a confirmation.
        /// </summary>
        private async void ExecuteUpdateBookingListCommand()
        {
            IsBusy = true;

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var isDbReachable = await m_statusDataService.IsDatabaseReachableAsync();

                if (isDbReachable)
                {
                    if (Settings.IsLoggedIn)
                    {
                        var bookings = await RefreshLiveBookingsAsync();

                        // Null means the fetch failed even after the token retry. That case is
                        // only tracked, with no alert.
                        if (bookings != null)
                        {
                            Analytics.TrackEvent(UpdateBookingListSettingTapped, new Dictionary<string, string>
                            {
                                {
                                    "Status", $"Success{UpdateBookingListValue}"
                                },
                                {
                                    "LoginId", $"{Settings.LoginId}"
                                },
                            });

                            // Other listeners are told to reload their lists. The two
                            // RaisePropertyChanged calls are needed because those getters read
                            // Settings and never notify by themselves.
                            m_eventAggregator.GetEvent<UserUpdatedBookingListEvent>().Publish();

                            RaisePropertyChanged(nameof(HasManuallyAddedBookings));
                            RaisePropertyChanged(nameof(HasLiveBookings));

                            await m_pageDialogService.DisplayAlertAsync(AppResources.MyBookingsUpdateNotificationTitleAlert, AppResources.MyBookingsUpdateNotificationMessageAlert, AppResources.CancelBtnAlert);
                        }
                        else
                        {
                            Analytics.TrackEvent(UpdateBookingListSettingTapped, new Dictionary<string, string>
                            {
                                {
                                    "Status", $"Failed{UpdateBookingListValue}"
                                },
                                {
                                    "LoginId", $"{Settings.LoginId}"
                                },
                            });
                        }
                    }
                    else if (HasManuallyAddedBookings)
                    {
                        // Null here means the cache was empty or missing, or that no per-booking
                        // request returned OK.
                        var orderedBookings = await RefreshManuallyAddedBookingsAsync();

                        if (orderedBookings != null)
                        {
                            Analytics.TrackEvent(UpdateBookingListSettingTapped, new Dictionary<string, string>
                            {
                                {
                                    "Status", $"Success{UpdateBookingListValue}"
                                },
                            });

                            m_eventAggregator.GetEvent<UserUpdatedBookingListEvent>().Publish();

                            RaisePropertyChanged(nameof(HasManuallyAddedBookings));
                            RaisePropertyChanged(nameof(HasLiveBookings));

                            await m_pageDialogService.DisplayAlertAsync(AppResources.MyBookingsUpdateNotificationTitleAlert, AppResources.MyBookingsUpdateNotificationMessageAlert, AppResources.CancelBtnAlert);
                        }
                        else
                        {
                            Analytics.TrackEvent(UpdateBookingListSettingTapped, new Dictionary<string, string>
                            {
                                {
                                    "Status", $"Failed{UpdateBookingListValue}"
                                },
                            });
                        }
                    }
                }
            }
            else
            {
                // no network connection
                await m_pageDialogService.DisplayAlertAsync(
                    AppResources.NoNetworkConnectionTitleAlert,
                    AppResources.NoNetworkConnectionMessageAlert,
                    AppResources.CancelBtnAlert);
            }

            // Runs on every path, including the offline alert. The page stays open only when both
            // flags are true. For example, a logged-in user with account bookings but no manual
            // bookings has HasLiveBookings true and HasManuallyAddedBookings false, so the
            // condition holds and the app goes back.
            if (!HasLiveBookings || !HasManuallyAddedBookings)
            {
                await m_navigationService.GoBackAsync();
            }

            IsBusy = false;
        }

        #endregion

        #region DeleteAllNonAccountBasedBookingsCommand

        /// <summary>
        /// Re-evaluates when IsBusy or HasManuallyAddedBookings raises a change notification, and
        /// is enabled only while manual bookings exist and nothing is busy.
        /// </summary>
        public DelegateCommand DeleteAllNonAccountBasedBookingsCommand =>
            m_deleteAllNonAccountBasedBookingsCommand ?? (m_deleteAllNonAccountBasedBookingsCommand =
                new DelegateCommand(ExecuteDeleteAllNonAccountBasedBookingsCommand, CanExecuteDeleteAllNonAccountBasedBookingsCommand)
                    .ObservesProperty(() => IsBusy)
                    .ObservesProperty(() => HasManuallyAddedBookings));

        private bool CanExecuteDeleteAllNonAccountBasedBookingsCommand()
        {
            return !IsBusy && HasManuallyAddedBookings;
        }

        /// <summary>
        /// The confirmation is shown before IsBusy is set. Answering No returns without touching
        /// IsBusy.
        /// </summary>
        private async void ExecuteDeleteAllNonAccountBasedBookingsCommand()
        {
            var response = await m_pageDialogService.DisplayAlertAsync(
                AppResources.DeleteAllNonAccountBookingsTitleAlert,
                AppResources.DeleteAllNonAccountBookingsMessageAlert,
                AppResources.YesTextBtnAlert,
                AppResources.NoTextBtnAlert);

            if (!response)
            {
                return;
            }

            IsBusy = true;

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var isDbReachable = await m_statusDataService.IsDatabaseReachableAsync();

                if (isDbReachable)
                {
                    var isSuccess = false;

                    try
                    {
                        // Syncs an empty list of booking identifiers with the server, retrying
                        // once after a token refresh. The local cache is changed only if this
                        // reports success.
                        isSuccess = await m_bookingDataService.SyncBookingsAsync(Array.Empty<string>());
                    }
                    catch (ServiceAuthenticationException)
                    {
                        var isAccessTokenRefreshed = await m_identityDataService.RefreshTokenAsync();

                        if (isAccessTokenRefreshed)
                        {
                            isSuccess = await m_bookingDataService.SyncBookingsAsync(Array.Empty<string>());
                        }
                    }

                    if (isSuccess)
                    {
                        Analytics.TrackEvent(DeleteAllNonAccountBasedBookingsSettingTapped, new Dictionary<string, string>
                        {
                            {
                                "Status", "Success - All non-account bookings deleted server side"
                            },
                            {
                                "LoginId", $"{Settings.LoginId}"
                            },
                        });

                        // Removes every cached booking that is neither an account booking nor a
                        // linkee booking, and clears HasManuallyAddedBookings if any were removed.
                        await DeleteNonAccountBookingsFromCacheAsync();

                        // Both branches go back. AllNonAccountBookingsDeletedEvent is published
                        // only when account bookings remain, so that listeners can refresh the
                        // list.
                        if (Settings.HasAccountBookings)
                        {
                            m_eventAggregator.GetEvent<AllNonAccountBookingsDeletedEvent>().Publish();

                            await m_navigationService.GoBackAsync();
                        }
                        else
                        {
                            await m_navigationService.GoBackAsync();
                        }
                    }
                    else
                    {
                        Analytics.TrackEvent(DeleteAllNonAccountBasedBookingsSettingTapped, new Dictionary<string, string>
                        {
                            {
                                "Status", "Failed - All non-account bookings didn't delete server side"
                            },
                            {
                                "LoginId", $"{Settings.LoginId}"
                            },
                        });

                        await m_pageDialogService.DisplayAlertAsync(
                            AppResources.UnexpectedErrorTitleAlert,
                            AppResources.PleaseTryAgainMessageAlert,
                            AppResources.CancelBtnAlert);
                    }
                }
            }
            else
            {
                // Offline, this path shows its own message text, different from the generic
                // no-connection alert used elsewhere.
                await m_pageDialogService.DisplayAlertAsync(
                    AppResources.NoNetworkConnectionTitleAlert,
                    AppResources.DeletingAllNonAccountBookingsWhenLoggedInWithNoNetworkConnectionMessageAlert,
                    AppResources.CancelBtnAlert);
            }

            IsBusy = false;
        }

        #endregion

        #region DeleteAllBookingsCommand

        public DelegateCommand DeleteAllBookingsCommand =>
            m_deleteAllBookingsCommand ?? (m_deleteAllBookingsCommand =
                new DelegateCommand(ExecuteDeleteAllBookingsCommand, CanExecuteDeleteAllBookingsCommand)
                    .ObservesProperty(() => IsBusy)
                    .ObservesProperty(() => HasManuallyAddedBookings));

        private bool CanExecuteDeleteAllBookingsCommand()
        {
            return !IsBusy && HasManuallyAddedBookings;
        }

        /// <summary>
        /// Deletes bookings locally only, with no network call. It clears HasManuallyAddedBookings,
        /// removes the "bookings" cache entry and resets navigation to LaunchPage.
        /// HasAccountBookings is left as it was.
        /// </summary>
        private async void ExecuteDeleteAllBookingsCommand()
        {
            var response = await m_pageDialogService.DisplayAlertAsync(
                AppResources.DeleteAllBookingsTitleAlert,
                AppResources.DeleteAllBookingsMessageAlert,
                AppResources.YesTextBtnAlert,
                AppResources.NoTextBtnAlert);

            if (response)
            {
                IsBusy = true;

                Analytics.TrackEvent(DeleteAllBookingsSettingTapped);

                Settings.HasManuallyAddedBookings = false;

                await BlobCache.UserAccount.InvalidateObject<Account>("bookings");

                // In Prism, each "../" removes one page from the stack before LaunchPage is
                // pushed, so two pages are removed here.
                await m_navigationService.NavigateAsync("../../LaunchPage");

                IsBusy = false;
            }
        }

        #endregion

        #region LinkedAccountsCommand

        public DelegateCommand LinkedAccountsCommand =>
            m_linkedAccountsCommnd ?? (m_linkedAccountsCommnd =
                new DelegateCommand(ExecuteLinkedAccountsCommand, CanExecuteLinkedAccountsCommand).ObservesProperty(() => IsBusy));

        private bool CanExecuteLinkedAccountsCommand()
        {
            return !IsBusy;
        }

        /// <summary>
        /// The tap is tracked even when the account has not loaded. In that case nothing opens, so
        /// the user sees no response. Otherwise the account's MaxLinkedAccounts value is passed to
        /// LinkedAccountsPage.
        /// </summary>
        private async void ExecuteLinkedAccountsCommand()
        {
            Analytics.TrackEvent(LinkedAccountsSettingTapped, new Dictionary<string, string>
            {
                {
                    "LoginId", $"{Settings.LoginId}"
                },
            });

            if (m_myAccountdetails == null)
            {
                return;
            }

            var navParameters = new NavigationParameters
            {
                {"maxLinkedAccounts", m_myAccountdetails.MaxLinkedAccounts}
            };

            await m_navigationService.NavigateAsync("LinkedAccountsPage", navParameters);
        }

        #endregion

        #region ChangeUsernameCommand

        /// <summary>
        /// Always enabled, even while IsBusy is true.
        /// </summary>
        public DelegateCommand ChangeUsernameCommand =>
            m_changeUsernameCommand ?? (m_changeUsernameCommand = new DelegateCommand(ExecuteChangeUsernameCommand, CanExecuteChangeUsernameCommand));

        private bool CanExecuteChangeUsernameCommand()
        {
            return true;
        }

        private async void ExecuteChangeUsernameCommand()
        {
            Analytics.TrackEvent(ChangeUsernameSettingTapped, new Dictionary<string, string>
            {
                {
                    "LoginId", $"{Settings.LoginId}"
                },
            });

            await m_navigationService.NavigateAsync("ChangeUsernamePage");
        }

        #endregion

        #region ChangePasswordCommand

        /// <summary>
        /// Always enabled, even while IsBusy is true.
        /// </summary>
        public DelegateCommand ChangePasswordCommand =>
            m_changePasswordCommand ?? (m_changePasswordCommand = new DelegateCommand(ExecuteChangePasswordCommand, CanExecuteChangePasswordCommand));

        private bool CanExecuteChangePasswordCommand()
        {
            return true;
        }

        private async void ExecuteChangePasswordCommand()
        {
            Analytics.TrackEvent(ChangePasswordSettingTapped, new Dictionary<string, string>
            {
                {
                    "LoginId", $"{Settings.LoginId}"
                },
            });

            await m_navigationService.NavigateAsync("ChangePasswordPage");
        }

        #endregion

        #region ToggleHideCancelledBookingsSettingCommand

        /// <summary>
        /// Disabled while busy or before Initialize has finished loading the account.
        /// </summary>
        public DelegateCommand<bool?> ToggleHideCancelledBookingsSettingCommand =>
            m_toggleHideCancelledBookingsSettingCommand ?? (m_toggleHideCancelledBookingsSettingCommand =
                new DelegateCommand<bool?>(ExecuteToggleHideCancelledBookingsSettingCommand, CanExecuteToggleHideCancelledBookingsSettingCommand)
                    .ObservesProperty(() => IsBusy));

        private bool CanExecuteToggleHideCancelledBookingsSettingCommand(bool? parameter)
        {
            return !IsBusy && HasInitialized;
        }

        /// <summary>
        /// The parameter is the switch's new value, and null is ignored without touching IsBusy.
        /// True calls HideCancelledBookings and false calls UnhideCancelledBookings, each retried
        /// once after a token refresh. On success, the method publishes
        /// UserToggledHideCancelledBookingsSettingEvent and updates the cached account. On failure,
        /// it shows an alert and sets the switch back.
        /// </summary>
        private async void ExecuteToggleHideCancelledBookingsSettingCommand(bool? parameter)
        {
            if (parameter != null)
            {
                IsBusy = true;

                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var isDbReachable = await m_statusDataService.IsDatabaseReachableAsync();

                    // When the database is unreachable, no request is made and no alert is shown,
                    // and the switch keeps the value the user chose.
                    if (isDbReachable)
                    {
                        var isSuccess = false;

                        if ((bool) parameter)
                        {
                            try
                            {
                                isSuccess = await m_accountDataService.HideCancelledBookings();
                            }
                            catch (ServiceAuthenticationException)
                            {
                                var isAccessTokenRefreshed = await m_identityDataService.RefreshTokenAsync();

                                if (isAccessTokenRefreshed)
                                {
                                    isSuccess = await m_accountDataService.HideCancelledBookings();
                                }
                            }

                            if (isSuccess)
                            {
                                Analytics.TrackEvent(HideCancelledBookingsSwitchToggled,
                                    new Dictionary<string, string>
                                    {
                                        {
                                            "Status", "Success - Enabled"
                                        },
                                        {
                                            "LoginId", $"{Settings.LoginId}"
                                        },
                                    });

                                // Lets other pages re-filter their booking lists with the new
                                // setting.
                                m_eventAggregator.GetEvent<UserToggledHideCancelledBookingsSettingEvent>().Publish();

                                // The cached copy is kept in step with the server, so
                                // GetAccountDetailsFromCacheAsync restores the new value when
                                // offline later.
                                if (m_myAccountdetails != null)
                                {
                                    m_myAccountdetails.HideCancelledBookings = true;

                                    await BlobCache.UserAccount.InsertObject("account", m_myAccountdetails);
                                }
                            }
                            else
                            {
                                Analytics.TrackEvent(HideCancelledBookingsSwitchToggled,
                                    new Dictionary<string, string>
                                    {
                                        {
                                            "Status",
                                            "Failed - Still disabled. Failed to change setting server side"
                                        },
                                        {
                                            "LoginId", $"{Settings.LoginId}"
                                        },
                                    });

                                await m_pageDialogService.DisplayAlertAsync(
                                    AppResources.UnknownErrorTitleAlert,
                                    AppResources.PleaseTryAgainMessageAlert,
                                    AppResources.CancelBtnAlert);

                                // The request to turn the setting on failed, so the switch returns
                                // to off.
                                IsHideCancelledBookingsSettingOn = false;
                            }
                        }
                        else
                        {
                            try
                            {
                                isSuccess = await m_accountDataService.UnhideCancelledBookings();
                            }
                            catch (ServiceAuthenticationException)
                            {
                                var isAccessTokenRefreshed = await m_identityDataService.RefreshTokenAsync();

                                if (isAccessTokenRefreshed)
                                {
                                    isSuccess = await m_accountDataService.UnhideCancelledBookings();
                                }
                            }

                            if (isSuccess)
                            {
                                Analytics.TrackEvent(HideCancelledBookingsSwitchToggled,
                                    new Dictionary<string, string>
                                    {
                                        {
                                            "Status", "Success - Disabled"
                                        },
                                        {
                                            "LoginId", $"{Settings.LoginId}"
                                        },
                                    });

                                m_eventAggregator.GetEvent<UserToggledHideCancelledBookingsSettingEvent>().Publish();

                                if (m_myAccountdetails != null)
                                {
                                    m_myAccountdetails.HideCancelledBookings = false;

                                    await BlobCache.UserAccount.InsertObject("account", m_myAccountdetails);
                                }
                            }
                            else
                            {
                                Analytics.TrackEvent(HideCancelledBookingsSwitchToggled,
                                    new Dictionary<string, string>
                                    {
                                        {
                                            "Status",
                                            "Failed - Still enabled - Failed to change setting server side"
                                        },
                                        {
                                            "LoginId", $"{Settings.LoginId}"
                                        },
                                    });

                                await m_pageDialogService.DisplayAlertAsync(
                                    AppResources.UnknownErrorTitleAlert,
                                    AppResources.PleaseTryAgainMessageAlert,
                                    AppResources.CancelBtnAlert);

                                // The request to turn the setting off failed, so the switch
                                // returns to on.
                                IsHideCancelledBookingsSettingOn = true;
                            }
                        }
                    }
                }
                else
                {
                    await m_pageDialogService.DisplayAlertAsync(
                        AppResources.NoNetworkConnectionTitleAlert,
                        AppResources.NoNetworkConnectionMessageAlert,
                        AppResources.CancelBtnAlert);
                }

                // Cleared only inside the non-null branch, the only branch that set it.
                IsBusy = false;
            }
        }

        #endregion

        #region ToggleHidePricingIfLoggedOutSettingCommand

        public DelegateCommand<bool?> ToggleHidePricingIfLoggedOutSettingCommand =>
            m_toggleHidePricingIfLoggedOutSettingCommand ?? (m_toggleHidePricingIfLoggedOutSettingCommand =
                new DelegateCommand<bool?>(ExecuteToggleHidePricingIfLoggedOutSettingCommand, CanExecuteToggleHidePricingIfLoggedOutSettingCommand)
                    .ObservesProperty(() => IsBusy));

        private bool CanExecuteToggleHidePricingIfLoggedOutSettingCommand(bool? parameter)
        {
            return !IsBusy && HasInitialized;
        }

        /// <summary>
        /// Same flow as the hide cancelled bookings toggle, but it calls SuppressSharedData or
        /// UnsuppressSharedData. On success it publishes no event; it only updates the cached
        /// account.
        /// </summary>
        private async void ExecuteToggleHidePricingIfLoggedOutSettingCommand(bool? parameter)
        {
            if (parameter != null)
            {
                IsBusy = true;

                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var isDbReachable = await m_statusDataService.IsDatabaseReachableAsync();

                    if (isDbReachable)
                    {
                        var isSuccess = false;

                        if ((bool) parameter)
                        {
                            try
                            {
                                isSuccess = await m_accountDataService.SuppressSharedData();
                            }
                            catch (ServiceAuthenticationException)
                            {
                                var isAccessTokenRefreshed = await m_identityDataService.RefreshTokenAsync();

                                if (isAccessTokenRefreshed)
                                {
                                    isSuccess = await m_accountDataService.SuppressSharedData();
                                }
                            }

                            if (isSuccess)
                            {
                                Analytics.TrackEvent(HidePricingUnlessLoggedInSwitchToggled,
                                    new Dictionary<string, string>
                                    {
                                        {
                                            "Status", "Success - Enabled"
                                        },
                                        {
                                            "LoginId", $"{Settings.LoginId}"
                                        },
                                    });

                                // Keeps the cached account's SuppressSharedData in step, so an
                                // offline reload shows the switch correctly.
                                if (m_myAccountdetails != null)
                                {
                                    m_myAccountdetails.SuppressSharedData = true;

                                    await BlobCache.UserAccount.InsertObject("account", m_myAccountdetails);
                                }
                            }
                            else
                            {
                                Analytics.TrackEvent(HidePricingUnlessLoggedInSwitchToggled,
                                    new Dictionary<string, string>
                                    {
                                        {
                                            "Status",
                                            "Failed - Still disabled. Failed to change setting server side"
                                        },
                                        {
                                            "LoginId", $"{Settings.LoginId}"
                                        },
                                    });

                                await m_pageDialogService.DisplayAlertAsync(
                                    AppResources.UnknownErrorTitleAlert,
                                    AppResources.PleaseTryAgainMessageAlert,
                                    AppResources.CancelBtnAlert);

                                // The request to enable the setting failed, so the switch is
                                // forced back to off.
                                IsHidePricingIfLoggedOutSettingOn = false;
                            }
                        }
                        else
                        {
                            try
                            {
                                isSuccess = await m_accountDataService.UnsuppressSharedData();
                            }
                            catch (ServiceAuthenticationException)
                            {
                                var isAccessTokenRefreshed = await m_identityDataService.RefreshTokenAsync();

                                if (isAccessTokenRefreshed)
                                {
                                    isSuccess = await m_accountDataService.UnsuppressSharedData();
                                }
                            }

                            if (isSuccess)
                            {
                                Analytics.TrackEvent(HidePricingUnlessLoggedInSwitchToggled,
                                    new Dictionary<string, string>
                                    {
                                        {
                                            "Status", "Success - Disabled"
                                        },
                                        {
                                            "LoginId", $"{Settings.LoginId}"
                                        },
                                    });

                                if (m_myAccountdetails != null)
                                {
                                    m_myAccountdetails.SuppressSharedData = false;

                                    await BlobCache.UserAccount.InsertObject("account", m_myAccountdetails);
                                }
                            }
                            else
                            {
                                Analytics.TrackEvent(HidePricingUnlessLoggedInSwitchToggled,
                                    new Dictionary<string, string>
                                    {
                                        {
                                            "Status",
                                            "Failed - Still enabled - Failed to change setting server side"
                                        },
                                        {
                                            "LoginId", $"{Settings.LoginId}"
                                        },
                                    });

                                await m_pageDialogService.DisplayAlertAsync(
                                    AppResources.UnknownErrorTitleAlert,
                                    AppResources.PleaseTryAgainMessageAlert,
                                    AppResources.CancelBtnAlert);

                                // The request to disable the setting failed, so the switch is
                                // forced back to on.
                                IsHidePricingIfLoggedOutSettingOn = true;
                            }
                        }
                    }
                }
                else
                {
                    await m_pageDialogService.DisplayAlertAsync(
                        AppResources.NoNetworkConnectionTitleAlert,
                        AppResources.NoNetworkConnectionMessageAlert,
                        AppResources.CancelBtnAlert);
                }

                IsBusy = false;
            }
        }

        #endregion

        #region ToggleUseDevEnvironmentSettingCommand

        public DelegateCommand<bool?> ToggleUseDevEnvironmentSettingCommand =>
            m_toggleUseDevEnvironmentSettingCommand ?? (m_toggleUseDevEnvironmentSettingCommand =
                new DelegateCommand<bool?>(ExecuteToggleUseDevEnvironmentSettingCommand, CanExecuteToggleUseDevEnvironmentSettingCommand).ObservesProperty(() => IsBusy));

        private bool CanExecuteToggleUseDevEnvironmentSettingCommand(bool? parameter)
        {
            return !IsBusy && HasInitialized;
        }

        /// <summary>
        /// Local only and synchronous. It stores the choice in Settings.UseDevEnvironment and, when
        /// enabling with a loaded account, decides whether alternate server details exist. It
        /// publishes UserToggledUseDevEnvironmentSettingEvent for every non-null value.
        /// </summary>
        private void ExecuteToggleUseDevEnvironmentSettingCommand(bool? parameter)
        {
            if (parameter != null)
            {
                Settings.UseDevEnvironment = (bool) parameter;

                if (Settings.UseDevEnvironment && m_myAccountdetails != null)
                {
                    // Both values must be non-blank. For example, an IP address with a blank host
                    // header sets the flag to false. Turning the switch off leaves the stored flag
                    // unchanged.
                    if (!string.IsNullOrWhiteSpace(m_myAccountdetails.AltServerIpAddress) &&
                        !string.IsNullOrWhiteSpace(m_myAccountdetails.AltServerHostHeader))
                    {
                        Settings.IsAltServerDetailsAvailable = true;
                    }
                    else
                    {
                        Settings.IsAltServerDetailsAvailable = false;
                    }

                    // IsAltServerDetailsAvailable reads Settings directly, so it needs this
                    // explicit notification.
                    RaisePropertyChanged(nameof(IsAltServerDetailsAvailable));
                }

                m_eventAggregator.GetEvent<UserToggledUseDevEnvironmentSettingEvent>().Publish();
            }
        }

        #endregion

        #region SelectedDevEnvironmentItemChangedCommand

        public DelegateCommand SelectedDevEnvironmentItemChangedCommand =>
            m_selectedDevEnvironmentItemChangedCommand ?? (m_selectedDevEnvironmentItemChangedCommand =
                new DelegateCommand(ExecuteSelectedDevEnvironmentItemChangedCommand, CanExecuteSelectedDevEnvironmentItemChangedCommand));

        private bool CanExecuteSelectedDevEnvironmentItemChangedCommand()
        {
            return true;
        }

        /// <summary>
        /// Publishes the same event as the dev environment switch, so a change of server selection
        /// reaches the same listeners.
        /// </summary>
        private void ExecuteSelectedDevEnvironmentItemChangedCommand()
        {
            m_eventAggregator.GetEvent<UserToggledUseDevEnvironmentSettingEvent>().Publish();
        }

        #endregion

        #region ToggleEnableFingerprintAuthSettingCommand

        public DelegateCommand<bool?> ToggleEnableFingerprintAuthSettingCommand =>
            m_toggleEnableFingerprintAuthSettingCommand ?? (m_toggleEnableFingerprintAuthSettingCommand =
                new DelegateCommand<bool?>(ExecuteToggleEnableFingerprintAuthSettingCommand, CanExecuteToggleEnableFingerprintAuthSettingCommand)
                    .ObservesProperty(() => IsBusy));

        private bool CanExecuteToggleEnableFingerprintAuthSettingCommand(bool? parameter)
        {
            return !IsBusy && HasInitialized;
        }

        /// <summary>
        /// Affects only the local setting. Enabling checks the sensor again and asks for
        /// confirmation; declining or having no usable sensor sets the switch back to off.
        /// Disabling clears Settings.IsFingerprintAuthEnabled at once.
        /// </summary>
        private async void ExecuteToggleEnableFingerprintAuthSettingCommand(bool? parameter)
        {
            if (parameter != null)
            {
                IsBusy = true;

                if ((bool) parameter)
                {
                    // Checked again at toggle time rather than relying on the availability read
                    // during Initialize.
                    var isAvailable = await CrossFingerprint.Current.IsAvailableAsync();

                    if (isAvailable)
                    {
                        var response = await m_pageDialogService.DisplayAlertAsync(
                            AppResources.EnableFingerprintAuthSettingTitleAlert,
                            AppResources.EnableFingerprintAuthSettingMessageAlert,
                            AppResources.YesTextBtnAlert,
                            AppResources.NoTextBtnAlert);

                        if (!response)
                        {
                            Analytics.TrackEvent(EnableFingerprintAuthSwitchToggled,
                                new Dictionary<string, string>
                                {
                                    {
                                        "Status", "Disabled"
                                    },
                                    {
                                        "LoginId", $"{Settings.LoginId}"
                                    },
                                });

                            // Declining leaves Settings.IsFingerprintAuthEnabled unchanged and
                            // only sets the switch back. IsBusy must be cleared here because of
                            // the early return.
                            IsEnableFingerprintAuthSettingOn = false;
                            IsBusy = false;

                            return;
                        }
                        
                        Analytics.TrackEvent(EnableFingerprintAuthSwitchToggled,
                            new Dictionary<string, string>
                            {
                                {
                                    "Status", "Enabled"
                                },
                                {
                                    "LoginId", $"{Settings.LoginId}"
                                },
                            });

                        Settings.IsFingerprintAuthEnabled = true;
                    }
                    else
                    {
                        Analytics.TrackEvent(EnableFingerprintAuthSwitchToggled,
                            new Dictionary<string, string>
                            {
                                {
                                    "Status", "Disabled - Fingerprint authentication can not be enabled on this device"
                                },
                                {
                                    "LoginId", $"{Settings.LoginId}"
                                },
                            });

                        await m_pageDialogService.DisplayAlertAsync(
                            AppResources.ToggleSettingStatusTitleAlert,
                            AppResources.EnableFingerprintAuthSettingErrorStatusMessageAlert,
                            AppResources.CancelBtnAlert);

                        // The device reports no usable sensor, so the switch is set back after the
                        // explanatory alert. The stored setting is not changed.
                        IsEnableFingerprintAuthSettingOn = false;
                    }
                }
                else
                {
                    Analytics.TrackEvent(EnableFingerprintAuthSwitchToggled,
                        new Dictionary<string, string>
                        {
                            {
                                "Status", "Disabled"
                            },
                            {
                                "LoginId", $"{Settings.LoginId}"
                            },
                        });

                    // Disabling needs no confirmation or device check.
                    Settings.IsFingerprintAuthEnabled = false;
                }

                IsBusy = false;
            }
        }

        #endregion

        #region OpenFaqsCommand

        /// <summary>
        /// Disabled while IsBusy is true.
        /// </summary>
        public DelegateCommand OpenFaqsCommand =>
            m_openFaqsCommand ?? (m_openFaqsCommand = new DelegateCommand(ExecuteOpenFaqsCommand, CanExecuteOpenFaqsCommand).ObservesProperty(() => IsBusy));

        private bool CanExecuteOpenFaqsCommand()
        {
            return !IsBusy;
        }

        private async void ExecuteOpenFaqsCommand()
        {
            await m_navigationService.NavigateAsync("FaqsPage");
        }

        #endregion

        #endregion

        #region Event Handlers

        /// <summary>
        /// Raising the notification makes bindings call the IsLoggedIn getter, which re-reads
        /// Settings and refreshes the backing field.
        /// </summary>
        private void OnLoggedOutEvent()
        {
            RaisePropertyChanged(nameof(IsLoggedIn));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Shared end of logout, global logout and account deletion. It marks the user logged out,
        /// removes account and linkee bookings from the cache, disables fingerprint login, removes
        /// the cached account, then publishes LoggedOutEvent. It then opens
        /// InitialLoginRegisterPage when the page came from the no-bookings page, goes back when
        /// manual bookings remain, or opens LaunchPage otherwise.
        /// </summary>
        private async Task DoLocalLogoutAsync()
        {
            // Sets Settings.IsLoggedIn to false first, so listeners of LoggedOutEvent below see
            // the logged-out state.
            IsLoggedIn = false;

            await DeleteAccountBookingsFromCacheAsync();

            Settings.IsFingerprintAuthEnabled = false;

            await BlobCache.UserAccount.InvalidateObject<Account>("account");

            m_eventAggregator.GetEvent<LoggedOutEvent>().Publish();

            // Both NavigateAsync targets start with "../../", so two pages are removed before the
            // new page is pushed.
            if (m_isFromNoBookingsPage)
            {
                await m_navigationService.NavigateAsync("../../InitialLoginRegisterPage");
            }
            else if (Settings.HasManuallyAddedBookings)
            {
                await m_navigationService.GoBackAsync();
            }
            else
            {
                await m_navigationService.NavigateAsync("../../LaunchPage");
            }
        }

        /// <summary>
        /// Reads the cached "bookings" list and drops account and linkee bookings, keeping manual
        /// ones. If the cached object is not a List&lt;Booking&gt;, the as-cast gives null and
        /// nothing changes. Exceptions, including a missing key, are swallowed, and the caller
        /// carries on.
        /// </summary>
        private async Task DeleteAccountBookingsFromCacheAsync()
        {
            try
            {
                var bookings = await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings") as List<Booking>;

                if (bookings?.Count > 0)
                {
                    var isDeleted = false;

                    // The loop runs over an array copy, because removing items from the list
                    // inside a foreach over that list would throw.
                    foreach (var booking in bookings.ToArray())
                    {
                        if (booking.IsAccountBooking)
                        {
                            bookings.Remove(booking);

                            isDeleted = true;
                        }
                        else if (booking.IsLinkeeBooking)
                        {
                            bookings.Remove(booking);

                            isDeleted = true;
                        }
                    }

                    // The cache is written back, and HasAccountBookings cleared, only if at least
                    // one booking was removed.
                    if (isDeleted)
                    {
                        Settings.HasAccountBookings = false;

                        await BlobCache.UserAccount.InsertObject("bookings", bookings);
                    }
                }
            }
            catch (KeyNotFoundException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Mirror of DeleteAccountBookingsFromCacheAsync that keeps account and linkee bookings.
        /// For example, a list holding one account, one linkee and one manual booking is saved back
        /// with only the first two, and HasManuallyAddedBookings is cleared.
        /// </summary>
        private async Task DeleteNonAccountBookingsFromCacheAsync()
        {
            try
            {
                var bookings = await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings") as List<Booking>;

                if (bookings?.Count > 0)
                {
                    var isDeleted = false;

                    foreach (var booking in bookings.ToArray())
                    {
                        if (!booking.IsAccountBooking && !booking.IsLinkeeBooking)
                        {
                            bookings.Remove(booking);

                            isDeleted = true;
                        }
                    }

                    if (isDeleted)
                    {
                        Settings.HasManuallyAddedBookings = false;

                        await BlobCache.UserAccount.InsertObject("bookings", bookings);
                    }
                }
            }
            catch (KeyNotFoundException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fetches bookings from the server and retries once after a token refresh. It returns null
        /// if the refresh fails, and the caller reads null as failure.
        /// </summary>
        private async Task<IList<Booking>> RefreshLiveBookingsAsync()
        {
            IList<Booking> bookings = null;

            try
            {
                bookings = await m_bookingDataService.GetBookingsAsync(true, false, null);
            }
            catch (ServiceAuthenticationException)
            {
                var isAccessTokenRefreshed = await m_identityDataService.RefreshTokenAsync();

                if (isAccessTokenRefreshed)
                {
                    bookings = await m_bookingDataService.GetBookingsAsync(true, false, null);
                }
            }

            return bookings;
        }

        /// <summary>
        /// Requests every cached booking by Id, in departure order. After at least one request
        /// returns OK, it reads the cache again and returns that freshly ordered sequence. If the
        /// cache is empty or missing, or no request succeeds, it returns null.
        /// </summary>
        private async Task<IEnumerable<Booking>> RefreshManuallyAddedBookingsAsync()
        {
            var orderedBookingsCache = await GetOrderedBookingsFromCacheAsync();
            IEnumerable<Booking> orderedBookings = null;

            if (orderedBookingsCache != null)
            {
                var checkCache = false;

                foreach (var booking in orderedBookingsCache)
                {
                    var response = await m_bookingDataService.GetBookingAsync(booking.Id.ToString(), true, false, null);

                    // The flag only records that some request succeeded. The loop still requests
                    // every remaining booking, and a null response counts as a failure.
                    if (response?.StatusCode == HttpStatusCode.OK)
                    {
                        if (!checkCache)
                        {
                            checkCache = true;
                        }
                    }
                }

                if (checkCache)
                {
                    orderedBookings = await GetOrderedBookingsFromCacheAsync();
                }
            }

            return orderedBookings;
        }

        /// <summary>
        /// Returns the cached bookings sorted by DepartureDate, earliest first. The OrderBy result
        /// is deferred, so sorting happens each time it is enumerated. It returns null when the
        /// list is empty, missing or fails to load.
        /// </summary>
        private async Task<IEnumerable<Booking>> GetOrderedBookingsFromCacheAsync()
        {
            try
            {
                var bookings = await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings");

                if (bookings != null && bookings.Count() > 0)
                {
                    return bookings.OrderBy(b => b.DepartureDate);
                }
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
        /// Loads the account from the server when online and the database is reachable, retrying
        /// once after a token refresh. Otherwise it falls back to the cache. A null result from the
        /// server does not fall back to the cache, so the switches keep their current values.
        /// </summary>
        private async Task GetAccountDetailsAsync()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var isDbReachable = await m_statusDataService.IsDatabaseReachableAsync();

                if (isDbReachable)
                {
                    Account account = null;

                    try
                    {
                        account = await m_accountDataService.GetAccountAsync();
                    }
                    catch (ServiceAuthenticationException)
                    {
                        var isAccessTokenRefreshed = await m_identityDataService.RefreshTokenAsync();

                        if (isAccessTokenRefreshed)
                        {
                            account = await m_accountDataService.GetAccountAsync();
                        }
                    }

                    if (account != null)
                    {
                        UpdateSettings(account);
                    }
                }
                else
                {
                    await GetAccountDetailsFromCacheAsync();
                }
            }
            else
            {
                await GetAccountDetailsFromCacheAsync();
            }
        }

        /// <summary>
        /// Missing or unreadable cache entries are ignored, so the switches keep their default
        /// values offline with no cached account.
        /// </summary>
        private async Task GetAccountDetailsFromCacheAsync()
        {
            try
            {
                var account = await BlobCache.UserAccount.GetObject<Account>("account");

                if (account != null)
                {
                    UpdateSettings(account);
                }
            }
            catch (KeyNotFoundException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies account flags into the view-model properties, not into the static Settings, and
        /// keeps the account for the toggle handlers and LinkedAccountsCommand.
        /// </summary>
        private void UpdateSettings(Account account)
        {
            IsHideCancelledBookingsSettingOn = account.HideCancelledBookings;
            IsHidePricingIfLoggedOutSettingOn = account.SuppressSharedData;
            // For example, an account with PricelessItineraries set to true hides the suppress
            // shared data switch.
            ShowSupressSharedDataSetting = !account.PricelessItineraries;
            ShowDeveloperSettings = account.Developer;

            m_myAccountdetails = account;
        }

        /// <summary>
        /// Runs only while the page is shown, between OnNavigatedTo and OnNavigatedFrom. When a
        /// logged-in device regains internet access, it reloads the account without the database
        /// reachability check used elsewhere. It updates the two server-backed switches and
        /// m_myAccountdetails, but not ShowSupressSharedDataSetting or ShowDeveloperSettings.
        /// </summary>
        private async void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // user is logged in and what to be notified when device is online only
            if (IsLoggedIn && e.NetworkAccess == NetworkAccess.Internet)
            {
                IsBusy = true;

                Account account = null;

                try
                {
                    account = await m_accountDataService.GetAccountAsync();
                }
                catch (ServiceAuthenticationException)
                {
                    var isAccessTokenRefreshed = await m_identityDataService.RefreshTokenAsync();

                    if (isAccessTokenRefreshed)
                    {
                        account = await m_accountDataService.GetAccountAsync();
                    }
                }

                if (account != null)
                {
                    IsHideCancelledBookingsSettingOn = account.HideCancelledBookings;
                    IsHidePricingIfLoggedOutSettingOn = account.SuppressSharedData;

                    m_myAccountdetails = account;
                }

                IsBusy = false;
            }
        }
        #endregion

        #region Fields

        /// <summary>
        /// Both start from the same stored flag when the view model is created, as complements of
        /// each other. After that, each setter updates only its own field.
        /// </summary>
        private bool m_useAltServer = Settings.UseAltServer;
        private bool m_useDevServer = !Settings.UseAltServer;

        private string m_appVersion;
        private bool m_isLoggedIn;
        private bool m_hasLiveBookings;
        private bool m_hasManuallyAddedBookings;

        private bool m_isHideCancelledBookingsSettingOn;
        private bool m_isHidePricingIfLoggedOutSettingOn;
        private bool m_showSuppressSharedDataSetting;
        private bool m_showDeveloperSettings;
        private bool m_isUseDevEnvironmentSettingOn;
        private bool m_isEnableFingerprintAuthSettingOn;
        private bool m_isFingerprintSensorAvailable;

        /// <summary>
        /// Command backing fields stay null until the matching command property is first read.
        /// </summary>
        private DelegateCommand m_controlNotificationsCommand;
        private DelegateCommand m_myAccountCommand;
        private DelegateCommand m_loginCommand;
        private DelegateCommand m_logoutCommand;
        private DelegateCommand m_globalLogoutCommand;
        private DelegateCommand m_deleteCommand;
        private DelegateCommand m_viewHelpCommand;
        private DelegateCommand m_updateBookingListCommand;
        private DelegateCommand m_deleteAllNonAccountBasedBookingsCommand;
        private DelegateCommand m_deleteAllBookingsCommand;
        private DelegateCommand m_linkedAccountsCommnd;
        private DelegateCommand m_changeUsernameCommand;
        private DelegateCommand m_changePasswordCommand;
        private DelegateCommand<bool?> m_toggleHideCancelledBookingsSettingCommand;
        private DelegateCommand<bool?> m_toggleHidePricingIfLoggedOutSettingCommand;
        private DelegateCommand<bool?> m_toggleUseDevEnvironmentSettingCommand;
        private DelegateCommand m_selectedDevEnvironmentItemChangedCommand;
        private DelegateCommand<bool?> m_toggleEnableFingerprintAuthSettingCommand;
        private DelegateCommand m_openFaqsCommand;
        #endregion
    }
}
