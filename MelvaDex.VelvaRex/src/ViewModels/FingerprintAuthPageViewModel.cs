/*
 * Gates entry to the app behind a fingerprint check, with a password unlock, a login after auto
 * logout, and a logout as alternatives. OnNavigatedTo prompts for the fingerprint on each arrival:
 * success leads to MyBookingsHomePage, and failure sets ShowAlternativeAppUnlockOption. The
 * password unlock and the logout both check connectivity and server reachability and call the
 * account service. On an authentication exception they refresh the token once and retry. IsBusy
 * and IsLoggedOut decide which commands are enabled; IsLoggedOut is set from Settings at
 * Initialize and by the LoggedOutEvent subscription. Logging out clears the cached account and
 * strips account and linked bookings from the local cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using MelvaDex.CommonCode.Events;
using MelvaDex.CommonCode.Exceptions;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;

namespace MelvaDex.VelvaRex.ViewModels
{
    public class FingerprintAuthPageViewModel : ViewModelBase
    {
        private const string Tag = "FingerprintAuthPageViewModel - ";

        private readonly IStatusDataService m_statusDataService;
        private readonly IEventAggregator m_eventAggregator;
        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_dialogService;
        private readonly IIdentityDataService m_identityDataService;
        private readonly IAccountDataService m_accountDataService;

        private bool m_showAlternativeAppUnlockOption;

        private string m_username;
        private string m_password;
        private bool m_isLoggedOut;
        private bool m_isAppleTabletInLandscapeMode;

        private DelegateCommand m_unlockAppCommand;
        private DelegateCommand m_loginAfterAutoLogoutCommand;
        private DelegateCommand m_logoutToUnlockCommand;

        public FingerprintAuthPageViewModel
        (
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
            
            // Subscribed for the view model's lifetime and removed in Destroy; when the event is
            // published, IsLoggedOut becomes true, which disables the unlock and logout commands
            // and enables the login command.
            m_eventAggregator.GetEvent<LoggedOutEvent>().Subscribe(OnLoggedOutEvent);
        }
        
        #region -- Public properties --

        public bool ShowAlternativeAppUnlockOption
        {
            get => m_showAlternativeAppUnlockOption;
            set => SetProperty(ref m_showAlternativeAppUnlockOption, value);
        }
        
        public string Username
        {
            get => m_username;
            set => SetProperty(ref m_username, value);
        }
        
        public string Password
        {
            get => m_password;
            set => SetProperty(ref m_password, value);
        }

        public bool IsLoggedOut
        {
            get => m_isLoggedOut;
            set => SetProperty(ref m_isLoggedOut, value);
        }

        public bool IsAppleTabletInLandscapeMode
        {
            get => m_isAppleTabletInLandscapeMode;
            set => SetProperty(ref m_isAppleTabletInLandscapeMode, value);
        }
        
        #endregion
        
        #region -- Overrides --

        public override void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.FingerprintAuthTitlePage;
            // Starts from the stored login flag; after this only the LoggedOutEvent handler
            // changes it in this class.
            IsLoggedOut = !Settings.IsLoggedIn;
            
            base.Initialize(parameters);
        }

        /// <summary>
        /// Runs on every navigation to this page, so the fingerprint prompt reappears each time.
        /// base.OnNavigatedTo is reached only after the prompt, and any navigation that follows it,
        /// have completed.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            var authRequestConfig = new AuthenticationRequestConfiguration(AppResources.FingerprintAuthTitlePage, AppResources.FingerprintAuthReason);
            var result = await CrossFingerprint.Current.AuthenticateAsync(authRequestConfig);

            // Any non-authenticated result, including a cancelled prompt, only reveals the
            // alternative option; the user stays on this page.
            if (!result.Authenticated)
            {
                ShowAlternativeAppUnlockOption = true;
            }
            else
            {
                await Task.Delay(100);
                await CheckForAnyLiveBookingsAsync();
            }
            
            base.OnNavigatedTo(parameters);
        }
        
        public override void Destroy()
        {
            m_eventAggregator.GetEvent<LoggedOutEvent>().Unsubscribe(OnLoggedOutEvent);
            
            base.Destroy();
        }
        #endregion
        
        #region -- Public Icommand implementation --

        /// <summary>
        /// ObservesProperty re-evaluates CanExecute whenever IsBusy or IsLoggedOut raises a change,
        /// so the enabled state follows both properties automatically.
        /// </summary>
        public DelegateCommand UnlockAppCommand => m_unlockAppCommand ??
                                                   (m_unlockAppCommand = new DelegateCommand(ExecuteUnlockAppCommand, CanExecuteUnlockAppCommand).ObservesProperty(() => IsBusy).ObservesProperty(() => IsLoggedOut));

        private bool CanExecuteUnlockAppCommand()
        {
            // Enabled only while idle and still logged in; LoginAfterAutoLogoutCommand uses the
            // opposite IsLoggedOut condition, so the two are never enabled together.
            return !IsBusy && !IsLoggedOut;
        }
        
        private async void ExecuteUnlockAppCommand()
        {
            // Validation runs before IsBusy is set, so an empty password shows its alert without
            // entering the busy state.
            if (await ValidateFieldsAsync() == false)
            {
                return;
            }
            
            IsBusy = true;

            // Without internet an alert is shown. If the server is unreachable or the unlock is
            // refused, the method ends with IsBusy reset and the user stays on this page.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var isServerReachable = await m_statusDataService.IsDatabaseReachableAsync(false);

                if (isServerReachable)
                {
                    var isAlternativeWayOfUnlockingAppGranted = false;
                    
                    try
                    {
                        isAlternativeWayOfUnlockingAppGranted = await m_accountDataService.UnlockAppAsync(Password);
                    }
                    catch (ServiceAuthenticationException)
                    {
                        // An authentication exception triggers one token refresh and one retry; if
                        // the refresh fails, the flag stays false. An exception thrown by the
                        // retry is not caught here.
                        var isRefreshTokenSuccessful = await m_identityDataService.RefreshTokenAsync();

                        if (isRefreshTokenSuccessful)
                        {
                            isAlternativeWayOfUnlockingAppGranted = await m_accountDataService.UnlockAppAsync(Password);
                        }
                    }

                    if (isAlternativeWayOfUnlockingAppGranted)
                    {
                        await CheckForAnyLiveBookingsAsync();
                    }
                }
            }
            else
            {
                await m_dialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert, AppResources.NoNetworkConnectionMessageAlert, AppResources.CancelBtnAlert);
            }
            
            IsBusy = false;
        }
        
        public DelegateCommand LoginAfterAutoLogoutCommand => m_loginAfterAutoLogoutCommand ??
                                                              (m_loginAfterAutoLogoutCommand = new DelegateCommand(ExecuteLoginAfterAutoLogoutCommand, CanExecuteLoginAfterAutoLogoutCommand).ObservesProperty(() => IsBusy).ObservesProperty(() => IsLoggedOut));

        private bool CanExecuteLoginAfterAutoLogoutCommand()
        {
            return !IsBusy && IsLoggedOut;
        }

        /// <summary>
        /// Users with manually added bookings get a stack of MyBookingsHomePage, SettingsPage and
        /// LaunchPage, and a flag records that login started from that route. Everyone else goes to
        /// LaunchPage alone; the leading ../ leaves this page in both cases.
        /// </summary>
        private async void ExecuteLoginAfterAutoLogoutCommand()
        {
            if (Settings.HasManuallyAddedBookings)
            {
                Settings.HasLoginFromSettingsPageViaMyBookingsHomePage = true;
                
                await m_navigationService.NavigateAsync("../MyBookingsHomePage?checkForBookingDetails=false/SettingsPage/LaunchPage");
                return;
            }
                
            await m_navigationService.NavigateAsync("../LaunchPage");
        }
        
        public DelegateCommand LogoutToUnlockCommand => m_logoutToUnlockCommand ??
                                                        (m_logoutToUnlockCommand = new DelegateCommand(ExecuteLogoutToUnlockCommand, CanExecuteLogoutToUnlockCommand).ObservesProperty(() => IsBusy).ObservesProperty(() => IsLoggedOut));

        private bool CanExecuteLogoutToUnlockCommand()
        {
            return !IsBusy && !IsLoggedOut;
        }

        private async void ExecuteLogoutToUnlockCommand()
        {
            IsBusy = true;
            
            // Stays false unless the server confirms the logout, so it is also false with no
            // internet or an unreachable server; neither case shows an alert.
            var isLoggedOut = false;
            
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var isServerReachable = await m_statusDataService.IsDatabaseReachableAsync(false);

                if (isServerReachable)
                {
                    try
                    {
                        isLoggedOut = await m_accountDataService.Logout(false);
                    }
                    catch (ServiceAuthenticationException)
                    {
                        var isRefreshTokenSuccessful = await m_identityDataService.RefreshTokenAsync();

                        if (isRefreshTokenSuccessful)
                        {
                            isLoggedOut = await m_accountDataService.Logout(false);
                        }
                    }
                }
            }

            // When the server logout did not succeed, the stored login id, tokens and verification
            // flag are cleared locally instead.
            if (!isLoggedOut)
            {
                Settings.LoginId = 0;
                Settings.AccessToken = string.Empty;
                Settings.TokenType = string.Empty;
                Settings.RefreshToken = string.Empty;
                Settings.IsVerified = false;
            }
            
            // Local logout runs on every path, whether or not the server call succeeded.
            await DoLocalLogoutAsync();
            
            // Same navigation choice as LoginAfterAutoLogoutCommand.
            if (Settings.HasManuallyAddedBookings)
            {
                Settings.HasLoginFromSettingsPageViaMyBookingsHomePage = true;
                
                await m_navigationService.NavigateAsync("../MyBookingsHomePage?checkForBookingDetails=false/SettingsPage/LaunchPage");
            }
            else
            {
                await m_navigationService.NavigateAsync("../LaunchPage");
            }
            
            IsBusy = false;
        }
        #endregion
        
        #region -- Private helpers --
        
        /// <summary>
        /// Clears the login and fingerprint flags first, then removes the cached object under the
        /// key "account", then prunes account and linked bookings from the cached list.
        /// </summary>
        private async Task DoLocalLogoutAsync()
        {
            Settings.IsLoggedIn = false;
            Settings.IsFingerprintAuthEnabled = false;

            await BlobCache.UserAccount.InvalidateObject<Account>("account");

            await DeleteAccountBookingsAsync();
        }
        
        private async Task DeleteAccountBookingsAsync()
        {
            try
            {
                // Proceeds only when the cached value is actually a List<Booking> with at least
                // one entry; any other stored type, or an empty list, leaves the cache untouched.
                if (await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings") is List<Booking> bookings && bookings.Count > 0)
                {
                    var hasDeletedBooking = false;
                    
                    // Iterates a ToArray copy because removing from the list while enumerating it
                    // directly would throw.
                    foreach (var booking in bookings.ToArray())
                    {
                        // Account bookings and linked bookings are removed and all others are
                        // kept. For example, if three bookings are cached and one is an account
                        // booking and one is linked, a list of one booking is written back.
                        if (booking.IsAccountBooking || booking.IsLinkeeBooking)
                        {
                            bookings.Remove(booking);

                            hasDeletedBooking = true;
                        }
                    }

                    // The cache is rewritten and HasAccountBookings cleared only if at least one
                    // booking was removed.
                    if (hasDeletedBooking)
                    {
                        Settings.HasAccountBookings = false;
                        
                        await BlobCache.UserAccount.InsertObject("bookings", bookings);
                    }
                }
            }
            catch (KeyNotFoundException)
            {
                // no action required
            }
            catch (Exception)
            {
                // no action required
            }
        }
        
        private void OnLoggedOutEvent()
        {
            IsLoggedOut = true;
        }

        /// <summary>
        /// Both branches navigate to MyBookingsHomePage with checkForBookingDetails=false and
        /// registerDevice=true, leaving this page through ../.
        /// </summary>
        private async Task CheckForAnyLiveBookingsAsync()
        {
            if (Settings.HasAccountBookings || Settings.HasManuallyAddedBookings)
            {
                await m_navigationService.NavigateAsync("../MyBookingsHomePage?checkForBookingDetails=false&registerDevice=true");
            }
            else
            {
                await m_navigationService.NavigateAsync("../MyBookingsHomePage?checkForBookingDetails=false&registerDevice=true");
            }
        }

        /// <summary>
        /// Checks only that Password has non-whitespace content; otherwise it awaits the
        /// missing-password alert and returns false.
        /// </summary>
        private async Task<bool> ValidateFieldsAsync()
        {
            if (string.IsNullOrWhiteSpace(Password))
            {
                await m_dialogService.DisplayAlertAsync(AppResources.MissingRequiredFieldsTitleAlert, AppResources.MissingPasswordFieldMessageAlert, AppResources.CancelBtnAlert);
                return false;
            }
            
            return true;
        }
        #endregion
     }
}
