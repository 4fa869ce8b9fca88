/*
 * Drives the linked accounts page, which shows the accounts the user has linked and the accounts
 * that have linked the user. It runs link, unlink and unlink-from-third-party actions against the
 * account service. Initialize reads the link limit, fills both lists from the local cache, then
 * refreshes them from the service. Each action checks network access and database reachability,
 * then calls the service. On an authentication failure it refreshes the token once and retries. On
 * success it publishes UserHasLinkedOrUnlinkedAccount, alerts the user and reloads both lists. All
 * four commands observe the shared IsBusy flag and refuse to run while it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

using Akavache;
using Xamarin.Essentials;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;

using MelvaDex.VelvaRex.DataServices;
using Status = MelvaDex.CommonCode.Models.MyBookingDetails.Status;
using MelvaDex.CommonCode.Models;
using MelvaDex.CommonCode.Events;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.VelvaRex.Resources;
using MelvaDex.CommonCode.Exceptions;
using Microsoft.AppCenter.Analytics;

namespace MelvaDex.VelvaRex.ViewModels

{
    // Implements IInitialize so any navigation parameters passed are immediately available
    public class LinkedAccountsPageViewModel : ViewModelBase
    {
        private const string Tag = "LinkedAccountsPageViewModel - ";
        private const string LinkedAccountsPageEventTag = "LinkedAccountsPage: ";
        /// <summary>
        /// Every analytics event name carries the page prefix, and each command logs under its own
        /// name with a Status entry describing the stage reached.
        /// </summary>
        private const string LinkButtonTapped = LinkedAccountsPageEventTag + "Link button tapped";
        private const string UnlinkAccountButtonTapped = LinkedAccountsPageEventTag + "Unlink account button tapped";
        private const string UnlinkFromThirdPartyAccountButtonTapped = LinkedAccountsPageEventTag + "Unlink from 3rd party account button tapped";

        private readonly IStatusDataService m_statusDataService;
        private readonly IEventAggregator m_eventAggregator;
        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_pageDialogService;
        private readonly IIdentityDataService m_identityDataService;
        private readonly IAccountDataService m_accountDataService;

        /// <summary>
        /// A value of 0 means linking is refused, and -1 means there is no limit. Any other value
        /// is compared with the number of accounts in MyLinkedAccounts. It is set only in
        /// Initialize.
        /// </summary>
        private int m_maxLinkedAccounts;

        /// <summary>
        /// Holds only the entries whose IsLinkedByMe is true. The collection object is created once
        /// and then cleared and refilled rather than replaced.
        /// </summary>
        private ObservableCollection<LinkedAccount> m_myLinkedAccounts;
        public ObservableCollection<LinkedAccount> MyLinkedAccounts
        {
            get => m_myLinkedAccounts;
            set => SetProperty(ref m_myLinkedAccounts, value);
        }

        /// <summary>
        /// Holds the entries whose IsLinkedByMe is false, meaning other users who linked this user.
        /// It is refilled together with MyLinkedAccounts.
        /// </summary>
        private ObservableCollection<LinkedAccount> m_accountsLinkedToMe;
        public ObservableCollection<LinkedAccount> AccountsLinkedToMe
        {
            get => m_accountsLinkedToMe;
            set => SetProperty(ref m_accountsLinkedToMe, value);
        }

        /// <summary>
        /// ReferenceNumber, FirstName and LastName are the link form inputs. All three must be
        /// non-blank before a link is attempted, and they are cleared after a successful link.
        /// </summary>
        private string m_referenceNumber;
        public string ReferenceNumber
        {
            get => m_referenceNumber;
            set => SetProperty(ref m_referenceNumber, value);
        }

        private string m_firstName;
        public string FirstName
        {
            get => m_firstName;
            set => SetProperty(ref m_firstName, value);
        }

        private string m_lastName;
        public string LastName
        {
            get => m_lastName;
            set => SetProperty(ref m_lastName, value);
        }

        public LinkedAccountsPageViewModel(IStatusDataService statusDataService, IEventAggregator eventAggregator, INavigationService navigationService, IPageDialogService dialogService, IdentityDataService identityDataService, IAccountDataService accountDataService)
            : base(navigationService, dialogService)
        {
            m_statusDataService = statusDataService;
            m_eventAggregator = eventAggregator;
            m_navigationService = navigationService;
            m_pageDialogService = dialogService;
            m_identityDataService = identityDataService;
            m_accountDataService = accountDataService;

            // Both collections exist before Initialize runs, so bindings and the cache fill always
            // find non-null lists.
            MyLinkedAccounts = new ObservableCollection<LinkedAccount>();
            AccountsLinkedToMe = new ObservableCollection<LinkedAccount>();
        }

        public override async void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.LinkedAccountsTitlePage;
            // The value must be present and boxed as a long. Unboxing it straight to int would
            // throw InvalidCastException, which is why it is unboxed to long first and then
            // narrowed.
            long maxLinkedAccounts = (long)parameters["maxLinkedAccounts"];
            m_maxLinkedAccounts = (int)maxLinkedAccounts;

            // Cached data fills the lists first so the page shows the last known accounts at once.
            // The service refresh then replaces them only if it returns a list.
            await UpdateLinkedAccountsFromCacheAsync();
            await RefreshLinkedAccounts();
            // Because of the awaits above, the base initialization runs only after both the cache
            // load and the service refresh have finished.
            base.Initialize(parameters);
        }

        #region -- Link account command implementation --
        private DelegateCommand m_linkAccountCommand;
        /// <summary>
        /// ObservesProperty re-evaluates CanExecute each time IsBusy changes, so the link button is
        /// disabled while any operation on this page is running.
        /// </summary>
        public DelegateCommand LinkAccountCommand => m_linkAccountCommand ?? (m_linkAccountCommand = new DelegateCommand(ExecuteLinkAccountCommand, CanExecuteLinkAccountCommand).ObservesProperty(() => IsBusy));

        bool CanExecuteLinkAccountCommand()
        {
            return !IsBusy;
        }

        async void ExecuteLinkAccountCommand()
        {
            // The validator shows its own missing-fields alert, so this method only logs the
            // outcome and stops.
            var isAllClientFieldsValid = await ValidateLinkAccountFieldsAsync();
            if (isAllClientFieldsValid == false)
            {
                Analytics.TrackEvent(LinkButtonTapped, new Dictionary<string, string>
                {
                    { nameof(Status), $"Client side validation failed" }
                });

                return;
            }

            Analytics.TrackEvent(LinkButtonTapped, new Dictionary<string, string>
            {
                { nameof(Status), $"Client side validation passed" }
            });

            // Check if allowed to link at all
            if (m_maxLinkedAccounts == 0)
            {
                // A limit of zero means this user may not link any accounts, so the limit check
                // below is skipped.
                await m_pageDialogService.DisplayAlertAsync(AppResources.InfoTitleAlert, AppResources.NotAllowedToLinkMessageAlert, AppResources.CancelBtnAlert);
                return;
            }

            // Check if limit has been reached
            if (m_maxLinkedAccounts != -1 && MyLinkedAccounts.Count >= m_maxLinkedAccounts)
            {
                // This branch is reached when a limit is set and the user's own links already meet
                // it. For example, a limit of 3 with 3 accounts in MyLinkedAccounts lands here. A
                // limit of -1 never does, and accounts linked to this user do not count.
                await m_pageDialogService.DisplayAlertAsync(AppResources.InfoTitleAlert, AppResources.MaxLinkedAccountsReachedMessageAlert, AppResources.CancelBtnAlert);
                return;
            }

            // Show IsBusy indicator
            IsBusy = true;

            // Check if there is a network connection available; if so, link account using the Internet...
            var isConnectionAvailable = Connectivity.NetworkAccess == NetworkAccess.Internet;
            // Without internet access the user is alerted and no service call is made.
            if (isConnectionAvailable == true)
            {
                // Check if database is reachable
                var isDatabaseReachable = await m_statusDataService.IsDatabaseReachableAsync();
                // If the database is unreachable, no alert is shown; the method simply clears
                // IsBusy and returns with the lists unchanged.
                if (isDatabaseReachable == true)
                {
                    // Link account using dataservices
                    bool isAccountLinked = false;
                    try
                    {
                        isAccountLinked = await m_accountDataService.LinkAccountAsync(ReferenceNumber, FirstName, LastName);
                    }
                    catch (ServiceAuthenticationException _)
                    {
                        // When the token refresh fails, isAccountLinked stays false and the user
                        // gets the link failure alert.
                        var isTokenRefreshSuccessful = await m_identityDataService.RefreshTokenAsync();
                        if (isTokenRefreshSuccessful)
                        {
                            // Call service once more
                            isAccountLinked = await m_accountDataService.LinkAccountAsync(ReferenceNumber, FirstName, LastName);
                        }
                    }

                    if (isAccountLinked == true)
                    {
                        Analytics.TrackEvent(LinkButtonTapped, new Dictionary<string, string>
                        {
                            { nameof(Status), $"Success - Account has been linked" },
                            { nameof(Settings.LoginId), $"{Settings.LoginId}" },
                        });

                        // The event has no payload and only signals that the set of links has
                        // changed.
                        m_eventAggregator.GetEvent<UserHasLinkedOrUnlinkedAccount>().Publish();

                        // Alert user of success
                        await m_pageDialogService.DisplayAlertAsync(AppResources.SuccessTitleAlert, AppResources.LinkAccountSuccessStatusMessageAlert, AppResources.CancelBtnAlert);

                        // The form is cleared only on success, so after a failure the user can
                        // correct the entries and try again.
                        ClearFields();
                        // Refresh account lists
                        await RefreshLinkedAccounts();
                    }
                    else
                    {
                        Analytics.TrackEvent(LinkButtonTapped, new Dictionary<string, string>
                        {
                            { nameof(Status), $"Failed - Account didn't link" },
                            { nameof(Settings.LoginId), $"{Settings.LoginId}" },
                        });

                        await m_pageDialogService.DisplayAlertAsync(AppResources.LinkAccountErrorStatusTitleAlert, AppResources.PleaseTryAgainMessageAlert, AppResources.CancelBtnAlert);
                    }
                }
            }
            else
            {
                await m_pageDialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert, AppResources.NoNetworkConnectionMessageAlert, AppResources.CancelBtnAlert);
            }

            // Hide IsBusy indicator
            IsBusy = false;
        }
        #endregion

        #region -- Unlink account command implementation --
        private DelegateCommand<LinkedAccount> m_unlinkAccount;
        public DelegateCommand<LinkedAccount> UnlinkAccountCommand => m_unlinkAccount ?? (m_unlinkAccount = new DelegateCommand<LinkedAccount>(ExecuteUnlinkAccountCommand, CanExecuteUnlinkAccountCommand).ObservesProperty(() => IsBusy));

        bool CanExecuteUnlinkAccountCommand(LinkedAccount parameter)
        {
            return !IsBusy;
        }

        /// <summary>
        /// This method unlinks an account the user linked. It asks for confirmation first, and
        /// nothing is logged beyond the first event or sent if the user declines.
        /// </summary>
        async void ExecuteUnlinkAccountCommand(LinkedAccount parameter)
        {
            Analytics.TrackEvent(UnlinkAccountButtonTapped, new Dictionary<string, string>
            {
                { nameof(Status), $"User unlinking an account..." },
                { nameof(Settings.LoginId), $"{Settings.LoginId}" },
                { nameof(LinkedAccount.LinkedLoginId), $"{parameter.LinkedLoginId}" },
            });

            // The confirmation text is the resource prefix followed by the first name of the
            // account that was linked, e.g. prefix + "Sam" + "'s account?".
            var message = $"{AppResources.UnlinkAccountMessagePrefixAlert}{parameter.LinkedFirstName}'s account?";

            // With separate accept and cancel buttons, DisplayAlertAsync returns true only when
            // the user chooses yes.
            var unlinkAccount = await m_pageDialogService.DisplayAlertAsync(AppResources.UnlinkAccountTitleAlert, message, AppResources.YesTextBtnAlert, AppResources.NoTextBtnAlert);
            if (unlinkAccount == false)
            {
                return;
            }

            // IsBusy is set only after confirmation, so declining leaves the commands enabled.
            IsBusy = true;

            var isConnectionAvailable = Connectivity.NetworkAccess == NetworkAccess.Internet;
            if (isConnectionAvailable == true)
            {
                var isDatabaseReachable = await m_statusDataService.IsDatabaseReachableAsync();
                if (isDatabaseReachable == true)
                {
                    bool isAccountUninked = false;
                    try
                    {
                        // Unlinking an account this user created is keyed by LinkedLoginId, the
                        // other party's login.
                        isAccountUninked = await m_accountDataService.UnlinkAccountAsync(parameter.LinkedLoginId);
                    }
                    catch (ServiceAuthenticationException _)
                    {
                        var isTokenRefreshSuccessful = await m_identityDataService.RefreshTokenAsync();
                        if (isTokenRefreshSuccessful)
                        {
                            // Call service once more
                            isAccountUninked = await m_accountDataService.UnlinkAccountAsync(parameter.LinkedLoginId);
                        }
                    }

                    // The flag stays false when the token refresh fails, which leads to the unlink
                    // failure alert.
                    if (isAccountUninked == true)
                    {
                        Analytics.TrackEvent(UnlinkAccountButtonTapped, new Dictionary<string, string>
                        {
                            { nameof(Status), $"Success - Account has been unlinked" },
                            { nameof(Settings.LoginId), $"{Settings.LoginId}" },
                            { nameof(LinkedAccount.LinkedLoginId), $"{parameter.LinkedLoginId}" },
                        });

                        m_eventAggregator.GetEvent<UserHasLinkedOrUnlinkedAccount>().Publish();

                        await m_pageDialogService.DisplayAlertAsync(AppResources.SuccessTitleAlert, AppResources.UnlinkAccountSuccessStatusMessageAlert, AppResources.CancelBtnAlert);

                        // Refresh account lists
                        await RefreshLinkedAccounts();
                    }
                    else
                    {
                        Analytics.TrackEvent(UnlinkAccountButtonTapped, new Dictionary<string, string>
                        {
                            { nameof(Status), $"Failed - Account didn't unlink" },
                            { nameof(Settings.LoginId), $"{Settings.LoginId}" },
                            { nameof(LinkedAccount.LinkedLoginId), $"{parameter.LinkedLoginId}" },
                        });

                        await m_pageDialogService.DisplayAlertAsync(AppResources.UnlinkAccountErrorStatusTitleAlert, AppResources.PleaseTryAgainMessageAlert, AppResources.CancelBtnAlert);
                    }
                }
            }
            else
            {
                await m_pageDialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert, AppResources.NoNetworkConnectionMessageAlert, AppResources.CancelBtnAlert);
            }

            IsBusy = false;
        }
        #endregion

        #region -- Unlink from 3rd party account command implementation --
        private DelegateCommand<LinkedAccount> m_unlinkFromThirdPartyAccount;
        public DelegateCommand<LinkedAccount> UnlinkFromThirdPartyAccountCommand => m_unlinkFromThirdPartyAccount ?? (m_unlinkFromThirdPartyAccount = new DelegateCommand<LinkedAccount>(ExecuteUnlinkFromThirdPartyAccountCommand, CanExecuteUnlinkFromThirdPartyAccountCommand).ObservesProperty(() => IsBusy));

        bool CanExecuteUnlinkFromThirdPartyAccountCommand(LinkedAccount parameter)
        {
            return !IsBusy;
        }

        /// <summary>
        /// This method removes a link that another user made to this user. It follows the same
        /// confirm, check, call and refresh steps as the plain unlink.
        /// </summary>
        async void ExecuteUnlinkFromThirdPartyAccountCommand(LinkedAccount parameter)
        {
            Analytics.TrackEvent(UnlinkFromThirdPartyAccountButtonTapped, new Dictionary<string, string>
            {
                { nameof(Status), $"User unlinking from 3rd party account..." },
                { nameof(Settings.LoginId), $"{Settings.LoginId}" },
                { nameof(LinkedAccount.LinkedLoginId), $"{parameter.LinkedLoginId}" },
                { "LinkerLoginId", $"{parameter.LoginId}" },
            });

            // The name shown is LinkedByFirstName, the person who created the link, not the linked
            // account's name.
            var message = $"{AppResources.UnlinkThirdPartyAccountMessagePrefixAlert}{parameter.LinkedByFirstName}'s account?";

            var unlinkAccount = await m_pageDialogService.DisplayAlertAsync(AppResources.UnlinkAccountTitleAlert, message, AppResources.YesTextBtnAlert, AppResources.NoTextBtnAlert);
            if (unlinkAccount == false)
            {
                return;
            }

            IsBusy = true;

            var isConnectionAvailable = Connectivity.NetworkAccess == NetworkAccess.Internet;
            if (isConnectionAvailable == true)
            {
                var isDatabaseReachable = await m_statusDataService.IsDatabaseReachableAsync();
                if (isDatabaseReachable)
                {
                    bool isAccountUninked = false;
                    try
                    {
                        // This call is keyed by parameter.LoginId, the login of the user who made
                        // the link, unlike the plain unlink's LinkedLoginId.
                        isAccountUninked = await m_accountDataService.UnlinkFromThirdPartyAccountAsync(parameter.LoginId);
                    }
                    catch (ServiceAuthenticationException _)
                    {
                        var isTokenRefreshSuccessful = await m_identityDataService.RefreshTokenAsync();
                        if (isTokenRefreshSuccessful)
                        {
                            // Call service once more
                            isAccountUninked = await m_accountDataService.UnlinkFromThirdPartyAccountAsync(parameter.LoginId);
                        }
                    }

                    // A failed token refresh leaves the flag false here too, so the user gets the
                    // unlink error alert.
                    if (isAccountUninked)
                    {
                        Analytics.TrackEvent(UnlinkFromThirdPartyAccountButtonTapped, new Dictionary<string, string>
                        {
                            { nameof(Status), $"Success - Account has been unlinked from 3rd party account" },
                            { nameof(Settings.LoginId), $"{Settings.LoginId}" },
                            { nameof(LinkedAccount.LinkedLoginId), $"{parameter.LinkedLoginId}" },
                        });

                        m_eventAggregator.GetEvent<UserHasLinkedOrUnlinkedAccount>().Publish();

                        await m_pageDialogService.DisplayAlertAsync(AppResources.SuccessTitleAlert, AppResources.UnlinkFromThirdPartyAccountSuccessStatusMessageAlert, AppResources.CancelBtnAlert);

                        // Refresh account lists
                        await RefreshLinkedAccounts();
                    }
                    else
                    {
                        Analytics.TrackEvent(UnlinkFromThirdPartyAccountButtonTapped, new Dictionary<string, string>
                        {
                            { nameof(Status), $"Failed - Account didn't unlink from 3rd party acccount" },
                            { nameof(Settings.LoginId), $"{Settings.LoginId}" },
                            { nameof(LinkedAccount.LinkedLoginId), $"{parameter.LinkedLoginId}" },
                        });

                        await m_pageDialogService.DisplayAlertAsync(AppResources.UnlinkAccountErrorStatusTitleAlert, AppResources.PleaseTryAgainMessageAlert, AppResources.CancelBtnAlert);
                    }
                }
            }
            else
            {
                await m_pageDialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert, AppResources.NoNetworkConnectionMessageAlert, AppResources.CancelBtnAlert);
            }

            IsBusy = false;
        }
        #endregion

        #region -- Refresh linked accounts command implementation --
        private DelegateCommand m_refreshLinkedAccounts;
        public DelegateCommand RefreshLinkedAccountsCommand => m_refreshLinkedAccounts ?? (m_refreshLinkedAccounts = new DelegateCommand(ExecuteRefreshLinkedAccountsCommand, CanExecuteRefreshLinkedAccountsCommand).ObservesProperty(() => IsBusy));

        bool CanExecuteRefreshLinkedAccountsCommand()
        {
            return !IsBusy;
        }

        async void ExecuteRefreshLinkedAccountsCommand()
        {
            // IsBusy is not set in this method, because RefreshLinkedAccounts sets and clears it
            // itself.
            await RefreshLinkedAccounts();
        }
        #endregion

        #region -- Refresh linked accounts implementation --

        async Task<bool> ValidateLinkAccountFieldsAsync()
        {
            // Whitespace-only entries count as missing, and the check passes only when all three
            // fields have visible text.
            if (string.IsNullOrWhiteSpace(ReferenceNumber) || string.IsNullOrWhiteSpace(FirstName) || string.IsNullOrWhiteSpace(LastName))
            {
                await m_pageDialogService.DisplayAlertAsync(AppResources.MissingRequiredFieldsTitleAlert, AppResources.MissingLaunchFieldsMessageAlert, AppResources.CancelBtnAlert);
                return false;
            }

            return true;
        }

        /// <summary>
        /// This method sets IsBusy on entry and clears it on exit. When the link and unlink
        /// commands call it, IsBusy is therefore already false when control returns to them.
        /// </summary>
        async Task RefreshLinkedAccounts()
        {
            // Show IsBusy indicator
            IsBusy = true;

            var isConnectionAvailable = Connectivity.NetworkAccess == NetworkAccess.Internet;
            if (isConnectionAvailable == true)
            {
                var isDatabaseReachable = await m_statusDataService.IsDatabaseReachableAsync();
                if (isDatabaseReachable == true)
                {
                    // Attempt to get linked accounts
                    IList<LinkedAccount> accounts = null;
                    try
                    {
                        // The service returns both kinds of link in one list, and
                        // UpdateLinkedAccountsAsync splits them.
                        accounts = await m_accountDataService.GetLinkedAccountsAsync();
                    }
                    catch (ServiceAuthenticationException _)
                    {
                        var isTokenRefreshSuccessful = await m_identityDataService.RefreshTokenAsync();
                        if (isTokenRefreshSuccessful)
                        {
                            // Call service once more
                            accounts = await m_accountDataService.GetLinkedAccountsAsync();
                        }
                    }

                    // A null result, for example after a failed token refresh, leaves both lists
                    // as they were. An empty list clears both.
                    UpdateLinkedAccountsAsync(accounts);
                }
            }
            else
            {
                await m_pageDialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert, AppResources.NoNetworkConnectionMessageAlert, AppResources.CancelBtnAlert);
            }

            // Hide IsBusy indicator
            IsBusy = false;
        }

        /// <summary>
        /// This method loads cached accounts without touching the network, so it works offline. If
        /// nothing is cached, the lists are left unchanged.
        /// </summary>
        async Task UpdateLinkedAccountsFromCacheAsync()
        {
            IsBusy = true;
            var cachedAccounts = await GetLinkedAccountsFromCacheAsync();
            UpdateLinkedAccountsAsync(cachedAccounts);
            IsBusy = false;
        }

        /// <summary>
        /// A null input changes nothing. Otherwise both lists are cleared and each item is routed
        /// by IsLinkedByMe. For example, three accounts where two have IsLinkedByMe true give
        /// MyLinkedAccounts 2 entries and AccountsLinkedToMe 1 entry.
        /// </summary>
        void UpdateLinkedAccountsAsync(IEnumerable<LinkedAccount> linkedAccounts)
        {
            if (linkedAccounts != null)
            {
                MyLinkedAccounts.Clear();
                AccountsLinkedToMe.Clear();

                foreach (var item in linkedAccounts)
                {
                    if (item.IsLinkedByMe)
                    {
                        MyLinkedAccounts.Add(item);
                    }
                    else
                    {
                        AccountsLinkedToMe.Add(item);
                    }
                }

                // Each Add already raises a collection change. These property notifications tell
                // bindings to re-read both properties as a whole.
                base.RaisePropertyChanged(nameof(MyLinkedAccounts));
                base.RaisePropertyChanged(nameof(AccountsLinkedToMe));
            }
        }

        async Task<IEnumerable<LinkedAccount>> GetLinkedAccountsFromCacheAsync()
        {
            try
            {
                // The list is read from the Akavache user account cache under the key
                // "linkedAccounts".
                var account = await BlobCache.UserAccount.GetObject<IList<LinkedAccount>>("linkedAccounts");
                if (account != null)
                {
                    return account;
                }
            }
            catch (KeyNotFoundException) { }
            catch (Exception) { }

            // Null signals that nothing usable was cached, and UpdateLinkedAccountsAsync treats it
            // as "keep current lists".
            return null;
        }
        #endregion

        #region -- Helper methods
        /// <summary>
        /// This method resets the three link form inputs after a successful link. Empty strings
        /// would fail validation again until the user types new values.
        /// </summary>
        void ClearFields()
        {
            ReferenceNumber = string.Empty;
            FirstName = string.Empty;
            LastName = string.Empty;
        }
        #endregion
    }
}
