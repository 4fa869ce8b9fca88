/*
 * Backs an account settings page. It loads the account's flags from the server, or from the
 * Akavache UserAccount cache when the server can't be used, and shows them as bindable switches.
 * Each switch change is sent to the account, biometric or settings code, and the switch is set
 * back with an alert when a server change fails. Initialize must finish before the toggle commands
 * run: their CanExecute needs HasInitialized and a false IsBusy. The loaded Account is kept in
 * m_myAccountdetails, and after each successful server change it is written back to the cache
 * under the "account" key. While the page is shown, regaining internet reloads the flags.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Akavache;
using FFImageLoading.Forms;
using MelvaDex.CommonCode.Events;
using MelvaDex.CommonCode.Exceptions;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using Microsoft.AppCenter.Analytics;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelvaDex.VelvaRex.ViewModels
{
    public class MyAccountPageViewModel : ViewModelBase
    {
        #region Private Members

        /// <summary>
        /// Both fields are read from Settings.UseAltServer once, when the view model is built, so
        /// they start as opposites. Each setter below also writes the shared setting.
        /// </summary>
        private bool m_useAltServer = Settings.UseAltServer;
        private bool m_useDevServer = !Settings.UseAltServer;

        private const string Tag = "MyAccountPageViewModel - ";

        private const string MyAccountPageEventTag = "MyAccountPage: ";

        private const string ChangeUsernameSettingTapped = "MyAccountPage: Change Username page link tapped";

        private const string ChangePasswordSettingTapped = "MyAccountPage: Change Password page link tapped";

        private const string EnableFingerprintAuthSwitchToggled = "MyAccountPage: Enable fingerprint authentication switch toggled";

        private const string HideCancelledBookingsSwitchToggled = "MyAccountPage: Hide cancelled bookings switch toggled";

        private const string HidePricingUnlessLoggedInSwitchToggled = "MyAccountPage: Hide pricing unless logged in switch toggled";

        private readonly IStatusDataService m_statusDataService;
        private readonly IEventAggregator m_eventAggregator;
        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_dialogService;
        private readonly IIdentityDataService m_identityDataService;
        private readonly IAccountDataService m_accountDataService;

        private const int HideCancelledBookingsSettingViewBindings = 8;
        private const int HidePricingIfLoggedOutSettingViewBindings = 4;
        private const int EnableFingerprintAuthSettingViewBindings = 4;

        private Account m_myAccountdetails;

        private int m_hideCancelledBookingsToggleCounter;
        private int m_hidePricingUnlessLoggedInToggleCounter;
        private int m_enableFingerprintAuthToggleCounter;

        private bool m_resetHideCancelledBookingsToogleAfterFailure;
        private bool m_resetHidePricingUnlessLoggedInToogleAfterFailure;
        private bool m_resetEnableFingerprintAuthToogleAfterFailure;

        #endregion

        #region Constructors

        public MyAccountPageViewModel(
            IStatusDataService statusDataService,
            IEventAggregator eventAggregator,
            INavigationService navigationService,
            IPageDialogService dialogService,
            IIdentityDataService identityDataService,
            IAccountDataService accountDataService) : base(navigationService, dialogService)
        {
            m_statusDataService = statusDataService;
            m_eventAggregator = eventAggregator;
            m_navigationService = navigationService;
            m_dialogService = dialogService;
            m_identityDataService = identityDataService;
            m_accountDataService = accountDataService;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Every switch property goes through SetProperty, so the bound view only gets a change
        /// notice when the value really changes.
        /// </summary>
        private bool m_isHideCancelledBookingsSettingOn;
        public bool IsHideCancelledBookingsSettingOn
        {
            get => m_isHideCancelledBookingsSettingOn;
            set => SetProperty(ref m_isHideCancelledBookingsSettingOn, value);
        }

        private bool m_isHidePricingIfLoggedOutSettingOn;
        public bool IsHidePricingIfLoggedOutSettingOn
        {
            get => m_isHidePricingIfLoggedOutSettingOn;
            set => SetProperty(ref m_isHidePricingIfLoggedOutSettingOn, value);
        }

        private bool m_showSuppressSharedDataSetting;
        public bool ShowSupressSharedDataSetting
        {
            get { return m_showSuppressSharedDataSetting; }
            set { SetProperty(ref m_showSuppressSharedDataSetting, value); }
        }

        private bool m_showDeveloperSettings;
        public bool ShowDeveloperSettings
        {
            get { return m_showDeveloperSettings; }
            set { SetProperty(ref m_showDeveloperSettings, value); }
        }

        private bool m_isUseDevEnvironmentSettingOn;
        public bool IsUseDevEnvironmentSettingOn
        {
            get => m_isUseDevEnvironmentSettingOn;
            set => SetProperty(ref m_isUseDevEnvironmentSettingOn, value);
        }

        private bool m_isEnableFingerprintAuthSettingOn;
        public bool IsEnableFingerprintAuthSettingOn
        {
            get => m_isEnableFingerprintAuthSettingOn;
            set => SetProperty(ref m_isEnableFingerprintAuthSettingOn, value);
        }

        private bool m_isFingerprintSensorAvailable;
        public bool IsFingerprintSensorAvailable
        {
            get => m_isFingerprintSensorAvailable;
            set => SetProperty(ref m_isFingerprintSensorAvailable, value);
        }

        /// <summary>
        /// Plain auto-property that raises no change notice. The toggle commands still re-check it,
        /// because Initialize sets it just before clearing IsBusy, and they observe IsBusy.
        /// </summary>
        public bool HasInitialized { get; set; } = false;

        /// <summary>
        /// Read straight from Settings with no backing field. Code that changes the setting must
        /// raise the change notice itself, as the dev-environment toggle does.
        /// </summary>
        public bool IsAltServerDetailsAvailable => Settings.IsAltServerDetailsAvailable;

        public bool UseAltServer
        {
            get => m_useAltServer;
            set
            {
                // Settings.UseAltServer is written as well, so the choice is kept beyond this view
                // model.
                SetProperty(ref m_useAltServer, value);

                Settings.UseAltServer = value;
            }
        }

        public bool UseDevServer
        {
            get => m_useDevServer;
            set
            {
                SetProperty(ref m_useDevServer, value);

                // Stores the negation in the same Settings flag. For example, setting UseDevServer
                // to true writes UseAltServer = false.
                Settings.UseAltServer = !value;
            }
        }

        #endregion

        #region Commands

        private DelegateCommand m_changeUsernameCommand;
        /// <summary>
        /// The command is created on first access and then reused. Its CanExecute always returns
        /// true, so the link works even while busy or before initialization.
        /// </summary>
        public DelegateCommand ChangeUsernameCommand => m_changeUsernameCommand ?? (m_changeUsernameCommand = new DelegateCommand(ExecuteChangeUsernameCommand, CanExecuteChangeUsernameCommand));

        private bool CanExecuteChangeUsernameCommand()
        {
            return true;
        }

        private async void ExecuteChangeUsernameCommand()
        {
            // The tap is tracked with the current LoginId before navigation starts.
            Analytics.TrackEvent(ChangeUsernameSettingTapped, new Dictionary<string, string> { { "LoginId", Settings.LoginId.ToString() } });

            await m_navigationService.NavigateAsync(nameof(Views.ChangeUsernamePage));
        }

        private DelegateCommand m_changePasswordCommand;
        public DelegateCommand ChangePasswordCommand => m_changePasswordCommand ?? (m_changePasswordCommand = new DelegateCommand(ExecuteChangePasswordCommand, CanExecuteChangePasswordCommand));

        private bool CanExecuteChangePasswordCommand()
        {
            return true;
        }

        private async void ExecuteChangePasswordCommand()
        {
            Analytics.TrackEvent(ChangePasswordSettingTapped, new Dictionary<string, string> { { "LoginId", Settings.LoginId.ToString() } });

            await m_navigationService.NavigateAsync(nameof(Views.ChangePasswordPage));
        }

        private DelegateCommand<bool?> m_toggleHideCancelledBookingsSettingCommand;
        /// <summary>
        /// ObservesProperty makes Prism re-query CanExecute each time IsBusy raises a change. That
        /// is how the switch is disabled during a request and enabled again afterwards.
        /// </summary>
        public DelegateCommand<bool?> ToggleHideCancelledBookingsSettingCommand => m_toggleHideCancelledBookingsSettingCommand ??
            (m_toggleHideCancelledBookingsSettingCommand = new DelegateCommand<bool?>(ExecuteToggleHideCancelledBookingsSettingCommand, CanExecuteToggleHideCancelledBookingsSettingCommand).ObservesProperty(() => IsBusy));

        /// <summary>
        /// Returns false until Initialize has finished loading the account. Any switch change
        /// raised while the loaded values are applied therefore never reaches the server.
        /// </summary>
        private bool CanExecuteToggleHideCancelledBookingsSettingCommand(bool? parameter)
        {
            return !IsBusy && HasInitialized;
        }

        /// <summary>
        /// Each switch change is acted on. The switch set back after a failure comes while IsBusy
        /// is still true, so CanExecute keeps it from sending a second request to the server.
        /// </summary>
        private async void ExecuteToggleHideCancelledBookingsSettingCommand(bool? parameter)
        {
            // A null parameter is ignored entirely: no request is made and IsBusy is left alone.
            if (parameter != null)
            {
                IsBusy = true;

                // Without internet, only an alert is shown and the switch keeps its new position.
                // If the database is unreachable, nothing is shown at all. Both paths fall through
                // to clear IsBusy.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var isDataBaseReachable = await m_statusDataService.IsDatabaseReachableAsync();

                    if (isDataBaseReachable)
                    {
                        bool isSettingUpdated = false;

                        // True means the user has just turned hiding on, so the enable call is
                        // made. False runs the mirrored disable branch below.
                        if ((bool)parameter)
                        {
                            try
                            {
                                // On an authentication failure the token is refreshed once and the
                                // call is retried once. If the refresh fails, isSettingUpdated
                                // stays false and the failure branch runs.
                                isSettingUpdated = await m_accountDataService.HideCancelledBookings();
                            }
                            catch (ServiceAuthenticationException ex)
                            {
                                if (await m_identityDataService.RefreshTokenAsync())
                                {
                                    isSettingUpdated = await m_accountDataService.HideCancelledBookings();
                                }
                            }

                            if (isSettingUpdated)
                            {
                                Analytics.TrackEvent(HideCancelledBookingsSwitchToggled, new Dictionary<string, string> { { "Status", "Success - Enabled" }, { "LoginId", Settings.LoginId.ToString() } });

                                // Other listeners are told only after the server accepted the
                                // change. A failed change publishes nothing.
                                m_eventAggregator.GetEvent<UserToggledHideCancelledBookingsSettingEvent>().Publish();

                                // The account is null if neither the server nor the cache gave one
                                // in Initialize. In that case only the server is changed and the
                                // cached copy is left as it was.
                                if (m_myAccountdetails != null)
                                {
                                    m_myAccountdetails.HideCancelledBookings = true;

                                    // Rewriting the cached account keeps offline loads through
                                    // GetAccountDetailsFromCacheAsync in step with the server.
                                    await Akavache.BlobCache.UserAccount.InsertObject<Account>("account", m_myAccountdetails);
                                }
                            }
                            else
                            {
                                Analytics.TrackEvent(HideCancelledBookingsSwitchToggled, new Dictionary<string, string> { { "Status", "Failed - Still disabled. Failed to change setting server side" }, { "LoginId", Settings.LoginId.ToString() } });

                                await m_dialogService.DisplayAlertAsync(AppResources.ToggleSettingStatusTitleAlert, AppResources.ToggleSettingErrorStatusMessageAlert, AppResources.CancelBtnAlert);

                                // The enable attempt failed, so the switch goes back to off.
                                IsHideCancelledBookingsSettingOn = false;
                            }
                        }
                        else
                        {
                            try
                            {
                                isSettingUpdated = await m_accountDataService.UnhideCancelledBookings();
                            }
                            catch (ServiceAuthenticationException ex)
                            {
                                if (await m_identityDataService.RefreshTokenAsync())
                                {
                                    isSettingUpdated = await m_accountDataService.UnhideCancelledBookings();
                                }
                            }

                            if (isSettingUpdated)
                            {
                                Analytics.TrackEvent(HideCancelledBookingsSwitchToggled, new Dictionary<string, string> { { "Status", "Success - Disabled" }, { "LoginId", Settings.LoginId.ToString() } });

                                m_eventAggregator.GetEvent<UserToggledHideCancelledBookingsSettingEvent>().Publish();

                                if (m_myAccountdetails != null)
                                {
                                    m_myAccountdetails.HideCancelledBookings = false;

                                    await Akavache.BlobCache.UserAccount.InsertObject<Account>("account", m_myAccountdetails);
                                }
                            }
                            else
                            {
                                Analytics.TrackEvent(HideCancelledBookingsSwitchToggled, new Dictionary<string, string> { { "Status", "Failed - Still enabled - Failed to change setting server side" }, { "LoginId", Settings.LoginId.ToString() } });

                                await m_dialogService.DisplayAlertAsync(AppResources.ToggleSettingStatusTitleAlert, AppResources.ToggleSettingErrorStatusMessageAlert, AppResources.CancelBtnAlert);

                                // The disable attempt failed, so the switch goes back to on to
                                // match the server.
                                IsHideCancelledBookingsSettingOn = true;
                            }
                        }
                    }
                }
                else
                {
                    await m_dialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert, AppResources.NoNetworkConnectionMessageAlert, AppResources.CancelBtnAlert);
                }

                IsBusy = false;
            }
        }

        private DelegateCommand<bool?> m_toggleHidePricingIfLoggedOutSettingCommand;
        public DelegateCommand<bool?> ToggleHidePricingIfLoggedOutSettingCommand => m_toggleHidePricingIfLoggedOutSettingCommand ??
            (m_toggleHidePricingIfLoggedOutSettingCommand = new DelegateCommand<bool?>(ExecuteToggleHidePricingIfLoggedOutSettingCommand, CanExecuteToggleHidePricingIfLoggedOutSettingCommand).ObservesProperty(() => IsBusy));

        /// <summary>
        /// Same guard as the cancelled-bookings toggle: the command is blocked while busy or before
        /// initialization.
        /// </summary>
        private bool CanExecuteToggleHidePricingIfLoggedOutSettingCommand(bool? parameter)
        {
            return !IsBusy && HasInitialized;
        }

        /// <summary>
        /// This follows the same pattern as the cancelled-bookings toggle.
        /// </summary>
        private async void ExecuteToggleHidePricingIfLoggedOutSettingCommand(bool? parameter)
        {
            if (parameter != null)
            {
                IsBusy = true;

                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var isDataBaseReachable = await m_statusDataService.IsDatabaseReachableAsync();

                    if (isDataBaseReachable)
                    {
                        bool isSettingUpdated = false;

                        // This switch mirrors Account.SuppressSharedData (see UpdateSettings), so
                        // turning it on calls SuppressSharedData on the server.
                        if ((bool)parameter)
                        {
                            try
                            {
                                // Same single refresh-and-retry as the other server toggles. If
                                // the refresh fails, the outcome is treated as a failed change.
                                isSettingUpdated = await m_accountDataService.SuppressSharedData();
                            }
                            catch (ServiceAuthenticationException ex)
                            {
                                if (await m_identityDataService.RefreshTokenAsync())
                                {
                                    isSettingUpdated = await m_accountDataService.SuppressSharedData();
                                }
                            }

                            if (isSettingUpdated)
                            {
                                Analytics.TrackEvent(HidePricingUnlessLoggedInSwitchToggled, new Dictionary<string, string> { { "Status", "Success - Enabled" }, { "LoginId", Settings.LoginId.ToString() } });

                                // Unlike the cancelled-bookings toggle, success here publishes no
                                // event. Only the stored account and its cached copy are updated.
                                if (m_myAccountdetails != null)
                                {
                                    m_myAccountdetails.SuppressSharedData = true;
                                    await Akavache.BlobCache.UserAccount.InsertObject("account", m_myAccountdetails);
                                }
                            }
                            else
                            {
                                Analytics.TrackEvent(HidePricingUnlessLoggedInSwitchToggled, new Dictionary<string, string> { { "Status", "Failed - Still disabled. Failed to change setting server side" }, { "LoginId", Settings.LoginId.ToString() } });

                                await m_dialogService.DisplayAlertAsync(AppResources.ToggleSettingStatusTitleAlert, AppResources.ToggleSettingErrorStatusMessageAlert, AppResources.CancelBtnAlert);

                                // The suppress attempt failed, so the switch goes back to off.
                                IsHidePricingIfLoggedOutSettingOn = false;
                            }
                        }
                        else
                        {
                            try
                            {
                                isSettingUpdated = await m_accountDataService.UnsuppressSharedData();
                            }
                            catch (ServiceAuthenticationException ex)
                            {
                                if (await m_identityDataService.RefreshTokenAsync())
                                {
                                    isSettingUpdated = await m_accountDataService.UnsuppressSharedData();
                                }
                            }

                            if (isSettingUpdated)
                            {
                                Analytics.TrackEvent(HidePricingUnlessLoggedInSwitchToggled, new Dictionary<string, string> { { "Status", "Success - Disabled" }, { "LoginId", Settings.LoginId.ToString() } });

                                if (m_myAccountdetails != null)
                                {
                                    m_myAccountdetails.SuppressSharedData = false;
                                    await Akavache.BlobCache.UserAccount.InsertObject("account", m_myAccountdetails);
                                }
                            }
                            else
                            {
                                Analytics.TrackEvent(HidePricingUnlessLoggedInSwitchToggled, new Dictionary<string, string> { { "Status", "Failed - Still enabled - Failed to change setting server side" }, { "LoginId", Settings.LoginId.ToString() } });

                                await m_dialogService.DisplayAlertAsync(AppResources.ToggleSettingStatusTitleAlert, AppResources.ToggleSettingErrorStatusMessageAlert, AppResources.CancelBtnAlert);

                                // The unsuppress attempt failed, so the switch goes back to on.
                                IsHidePricingIfLoggedOutSettingOn = true;
                            }
                        }
                    }
                }
                else
                {
                    await m_dialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert, AppResources.NoNetworkConnectionMessageAlert, AppResources.CancelBtnAlert);
                }

                IsBusy = false;
            }
        }

        private DelegateCommand<bool?> m_toggleUseDevEnvironmentSettingCommand;
        public DelegateCommand<bool?> ToggleUseDevEnvironmentSettingCommand => m_toggleUseDevEnvironmentSettingCommand ??
            (m_toggleUseDevEnvironmentSettingCommand = new DelegateCommand<bool?>(ExecuteToggleUseDevEnvironmentSettingCommand, CanExecuteToggleUseDevEnvironmentSettingCommand).ObservesProperty(() => IsBusy));

        private bool CanExecuteToggleUseDevEnvironmentSettingCommand(bool? parameter)
        {
            return !IsBusy && HasInitialized;
        }

        /// <summary>
        /// Runs synchronously, with no server call and no IsBusy change. It only updates Settings
        /// and notifies listeners.
        /// </summary>
        private void ExecuteToggleUseDevEnvironmentSettingCommand(bool? parameter)
        {
            if (parameter != null)
            {
                Settings.UseDevEnvironment = parameter.Value;

                // Alt-server availability is worked out again only when dev mode is switched on
                // and an account is loaded. Turning dev mode off leaves the stored flag as it was.
                if (Settings.UseDevEnvironment && m_myAccountdetails != null)
                {
                    // Both the IP address and the host header must be non-blank. For example, an
                    // address with a blank header gives false.
                    if (!string.IsNullOrWhiteSpace(m_myAccountdetails.AltServerIpAddress) && !string.IsNullOrWhiteSpace(m_myAccountdetails.AltServerHostHeader))
                    {
                        Settings.IsAltServerDetailsAvailable = true;
                    }
                    else
                    {
                        Settings.IsAltServerDetailsAvailable = false;
                    }

                    // IsAltServerDetailsAvailable reads Settings directly, so its change has to be
                    // raised by hand for the view to refresh.
                    RaisePropertyChanged(nameof(IsAltServerDetailsAvailable));
                }

                // Published for both on and off, and also when the account is not loaded.
                m_eventAggregator.GetEvent<UserToggledUseDevEnvironmentSettingEvent>().Publish();
            }
        }

        private DelegateCommand m_selectedDevEnvironmentItemChangedCommand;
        public DelegateCommand SelectedDevEnvironmentItemChangedCommand => m_selectedDevEnvironmentItemChangedCommand ??
            (m_selectedDevEnvironmentItemChangedCommand = new DelegateCommand(ExecuteSelectedDevEnvironmentItemChangedCommand, CanExecuteSelectedDevEnvironmentItemChangedCommand));

        private bool CanExecuteSelectedDevEnvironmentItemChangedCommand()
        {
            return true;
        }

        /// <summary>
        /// A change in the picked environment raises the same event as the dev toggle, so listeners
        /// handle both the same way.
        /// </summary>
        private void ExecuteSelectedDevEnvironmentItemChangedCommand()
        {
            m_eventAggregator.GetEvent<UserToggledUseDevEnvironmentSettingEvent>().Publish();
        }

        private DelegateCommand<bool?> m_toggleEnableFingerprintAuthSettingCommand;
        public DelegateCommand<bool?> ToggleEnableFingerprintAuthSettingCommand => m_toggleEnableFingerprintAuthSettingCommand ??
            (m_toggleEnableFingerprintAuthSettingCommand = new DelegateCommand<bool?>(ExecuteToggleEnableFingerprintAuthSettingCommand, CanExecuteToggleEnableFingerprintAuthSettingCommand).ObservesProperty(() => IsBusy));

        /// <summary>
        /// Same guard as the other toggles: blocked while busy or before initialization.
        /// </summary>
        private bool CanExecuteToggleEnableFingerprintAuthSettingCommand(bool? parameter)
        {
            return !IsBusy && HasInitialized;
        }

        /// <summary>
        /// Works as the other toggles. Unlike them, turning this on checks the device instead of
        /// the server.
        /// </summary>
        private async void ExecuteToggleEnableFingerprintAuthSettingCommand(bool? parameter)
        {
            if (parameter != null)
            {
                IsBusy = true;

                // Turning the switch on needs two things before the setting is stored: the device
                // must report biometrics as available, and the user must confirm the dialog.
                if ((bool)parameter)
                {
                    if (await CrossFingerprint.Current.IsAvailableAsync())
                    {
                        // Returns true for Continue and false for Cancel.
                        bool isEnableFingerprintAuthAlertAck = await m_dialogService.DisplayAlertAsync(AppResources.EnableFingerprintAuthSettingTitleAlert, AppResources.EnableFingerprintAuthSettingMessageAlert, AppResources.ContinueTextBtnAlert, AppResources.CancelTextBtnAlert);

                        if (isEnableFingerprintAuthAlertAck)
                        {
                            Analytics.TrackEvent(EnableFingerprintAuthSwitchToggled, new Dictionary<string, string> { { "Status", "Enabled" }, { "LoginId", Settings.LoginId.ToString() } });

                            Settings.IsFingerprintAuthEnabled = true;
                        }
                        else
                        {
                            Analytics.TrackEvent(EnableFingerprintAuthSwitchToggled, new Dictionary<string, string> { { "Status", "Disabled" }, { "LoginId", Settings.LoginId.ToString() } });

                            // If the user cancels, the switch is reverted. The early return
                            // clears IsBusy itself, because it skips the line at the end.
                            IsEnableFingerprintAuthSettingOn = false;

                            IsBusy = false;

                            return;
                        }
                    }
                    else
                    {
                        // The device can't use biometrics, so the user is told and the switch is
                        // turned back off. Settings.IsFingerprintAuthEnabled is not changed.
                        Analytics.TrackEvent(EnableFingerprintAuthSwitchToggled, new Dictionary<string, string> { { "Status", "Disabled - Fingerprint authentication can not be enabled on this device" }, { "LoginId", Settings.LoginId.ToString() } });

                        await m_dialogService.DisplayAlertAsync(AppResources.ToggleSettingStatusTitleAlert, AppResources.EnableFingerprintAuthSettingErrorStatusMessageAlert, AppResources.CancelBtnAlert);

                        IsEnableFingerprintAuthSettingOn = false;
                    }
                }
                else
                {
                    // Turning the switch off needs no prompt and no device check.
                    Analytics.TrackEvent(EnableFingerprintAuthSwitchToggled, new Dictionary<string, string> { { "Status", "Disabled" }, { "LoginId", Settings.LoginId.ToString() } });

                    Settings.IsFingerprintAuthEnabled = false;
                }

                IsBusy = false;
            }
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// Runs as async void, so Prism does not wait for it. IsBusy stays true, which keeps the
        /// toggle commands disabled until the account is loaded and HasInitialized is set.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.MyAccountTitlePage;

            IsBusy = true;

            IsUseDevEnvironmentSettingOn = Settings.UseDevEnvironment;

            // Both the availability and the authentication type are read, because the check below
            // looks at the combination.
            var fingerprintAvailbility = await CrossFingerprint.Current.GetAvailabilityAsync();
            var authType = await CrossFingerprint.Current.GetAuthenticationTypeAsync();

            // On Android, an available authenticator of type Face is treated like a missing
            // sensor, so the switch is hidden. Any availability other than NoSensor, in that case
            // or otherwise, counts as a sensor.
            if (fingerprintAvailbility == FingerprintAvailability.Available && authType == AuthenticationType.Face && Device.RuntimePlatform == "Android")
            {
                IsFingerprintSensorAvailable = false;
            }
            else if (fingerprintAvailbility == FingerprintAvailability.NoSensor)
            {
                IsFingerprintSensorAvailable = false;
            }
            else
            {
                IsFingerprintSensorAvailable = true;

                // The stored preference is loaded only when a sensor is shown. Otherwise
                // IsEnableFingerprintAuthSettingOn stays false.
                IsEnableFingerprintAuthSettingOn = Settings.IsFingerprintAuthEnabled;
            }

            // Sets the switch values through UpdateSettings while HasInitialized is still false,
            // so the toggle commands refuse to act on them.
            await GetAccountDetailsAsync();

            // A short pause before the commands are enabled, after the switch values were set.
            await Task.Delay(50);

            // HasInitialized is set before IsBusy is cleared. The IsBusy change then makes the
            // commands re-query CanExecute and see the new value.
            HasInitialized = true;

            IsBusy = false;

            base.Initialize(parameters);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Subscribed on each navigation to the page and removed in OnNavigatedFrom. The two
            // calls must stay paired, or the handler would be added twice.
            Connectivity.ConnectivityChanged += OnConnectivityChanged;

            base.OnNavigatedTo(parameters);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;

            base.OnNavigatedFrom(parameters);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The server is used when there is internet and the database is reachable. Only otherwise
        /// does the method fall back to the cache.
        /// </summary>
        private async Task GetAccountDetailsAsync()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var isDataBaseReachable = await m_statusDataService.IsDatabaseReachableAsync();

                if (isDataBaseReachable)
                {
                    Account account = null;

                    try
                    {
                        account = await m_accountDataService.GetAccountAsync();
                    }
                    catch (ServiceAuthenticationException ex)
                    {
                        // The token is refreshed and the fetch retried once. If the refresh fails,
                        // account stays null.
                        if (await m_identityDataService.RefreshTokenAsync())
                        {
                            account = await m_accountDataService.GetAccountAsync();
                        }
                    }

                    if (account != null)
                    {
                        UpdateSettings(account);
                    }

                    // Returns even when the server gave no account. A null result then leaves the
                    // switches at their defaults and does not fall back to the cache.
                    return;
                }
            }

            await GetAccountDetailsFromCacheAsync();
        }

        /// <summary>
        /// Reads the copy written by the toggle commands. Errors are swallowed, so a missing or
        /// unreadable entry leaves all switches at their defaults.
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
            catch (KeyNotFoundException ex)
            {

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Copies the account flags into the bound properties and keeps the account for later cache
        /// writes. For example, PricelessItineraries = true hides the shared-data switch.
        /// </summary>
        private void UpdateSettings(Account account)
        {
            IsHideCancelledBookingsSettingOn = account.HideCancelledBookings;
            IsHidePricingIfLoggedOutSettingOn = account.SuppressSharedData;
            ShowSupressSharedDataSetting = !account.PricelessItineraries;
            ShowDeveloperSettings = account.Developer;

            m_myAccountdetails = account;
        }

        /// <summary>
        /// Reacts only to gaining internet; losing the connection does nothing. The database
        /// reachability check is skipped, and IsBusy blocks the toggles while the fetch runs.
        /// </summary>
        private async void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (e.NetworkAccess == NetworkAccess.Internet)
            {
                IsBusy = true;

                Account account = null;

                try
                {
                    // Same fetch with a single refresh-and-retry as GetAccountDetailsAsync.
                    account = await m_accountDataService.GetAccountAsync();
                }
                catch (ServiceAuthenticationException ex)
                {
                    if (await m_identityDataService.RefreshTokenAsync())
                    {
                        account = await m_accountDataService.GetAccountAsync();
                    }
                }

                // Unlike UpdateSettings, only the two server-backed switches and the stored
                // account are refreshed. The visibility of the shared-data and developer settings
                // is left as it was.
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
    }
}
