/*
 * Runs the home page that shows the user's bookings as a swipeable list with a selected position,
 * a local clock time for each booking and a menu of per-booking commands. Bookings are first
 * loaded from the Akavache "bookings" cache, ordered with untravelled bookings before travelled
 * ones and then by departure date. They are then refreshed online through the booking data
 * service: one GetBookingsAsync call when logged in, or one GetBookingAsync call per booking
 * otherwise. Event-aggregator handlers mostly just set flags, and OnNavigatedTo reads those flags
 * on back navigation to choose between a cache reload, a full online refresh or re-raising the
 * list. The local time service's ticks recompute booking times while the page is shown, and a
 * shared CancellationTokenSource plus refresh flags let navigating away cancel an in-flight
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;

using Akavache;

using MelvaDex.CommonCode.Exceptions;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models;
using MelvaDex.CommonCode.Events;
using MelvaDex.CommonCode.Models.MyBookingDetails;
using MelvaDex.CommonCode.Services;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using MelvaDex.VelvaRex.Services;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;

using Plugin.Fingerprint.Abstractions;

using Prism.AppModel;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;

using Xamarin.Essentials;
using Xamarin.Forms;

using Device = Xamarin.Forms.Device;

namespace MelvaDex.VelvaRex.ViewModels
{
    /// <summary>
    /// Implements IApplicationLifecycleAware, so Prism calls OnResume and OnSleep when the app
    /// moves to and from the foreground while this view model is alive.
    /// </summary>
    public class MyBookingsHomePageViewModel : ViewModelBase, IApplicationLifecycleAware
    {
        #region Constants
        private const string Tag = nameof(MyBookingsHomePageViewModel) + " - ";
        /// <summary>
        /// Common prefix for the analytics event names below, so every event from this page starts
        /// with the same label.
        /// </summary>
        private const string MyBookingsHomePageEventTag = "MyBookingsHomePage: ";
        private const string AddBookingMenuButtonTapped = MyBookingsHomePageEventTag + "Add a booking menu button tapped";
        private const string WeatherForecastMenuButtonTapped = MyBookingsHomePageEventTag + "Weather forecast menu button tapped";
        private const string CurrencyConverterMenuButtonTapped = MyBookingsHomePageEventTag + "Currency converter menu button tapped";
        private const string ThingsToDoMenuButtonTapped = MyBookingsHomePageEventTag + "Things to do menu button tapped";
        private const string ShareBookingMenuButtonTapped = MyBookingsHomePageEventTag + "Share booking menu button tapped";
        private const string UpdateBookingButtonTapped = MyBookingsHomePageEventTag + "Update booking menu button tapped";
        private const string SettingsMenuButtonTapped = MyBookingsHomePageEventTag + "Settings menu button tapped";
        private const string ViewFullItineraryDetailsDestinationImageTapped = MyBookingsHomePageEventTag + "View full itinerary details destination image tapped";
        /// <summary>
        /// Pieces of the things-to-do address, joined in ExecuteThingsToDoCommand as base,
        /// vertical, the booking's own WebsiteUrl, then the feature path with its query string. No
        /// separator is added around WebsiteUrl, so it sits directly between FlightsVertical and
        /// ThingsToDoFeature.
        /// </summary>
        private const string WebsiteBaseUrl = "https://www.flight-agency.example/";
        private const string FlightsVertical = "flights/";
        private const string ThingsToDoFeature = "thingstodo/?localref=mobileapp";
        #endregion

        #region Fields // Services & Repositories etc...
        /// <summary>
        /// Injected services, kept for the view model's lifetime; m_localTimeService also owns the
        /// timer whose Ticked event drives the local-time refresh.
        /// </summary>
        private readonly IStatusDataService m_statusDataService;
        private readonly IEventAggregator m_eventAggregator;
        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_dialogService;
        private readonly IIdentityDataService m_identityDataService;
        private readonly IBookingDataService m_bookingDataService;
        private readonly INotificationDataService m_notificationDataService;
        private readonly IAppDataHelper m_appDataHelper;
        private readonly ILocalTimeService m_localTimeService;
        #endregion

        #region Fields
        /// <summary>
        /// Time zone ids that failed to resolve during this view model's lifetime. The local-time
        /// methods skip them, so one bad id cannot stop the other bookings from getting a time. The
        /// code only ever adds to this list.
        /// </summary>
        private List<string> m_timeZoneIdSessionBlackList;

        /// <summary>
        /// Booking received by the last AddBookingEvent. After back navigation, OnNavigatedTo
        /// selects it if it is in the reloaded list.
        /// </summary>
        private Booking m_lastAddedBooking;
        /// <summary>
        /// Created for each online request and stored here so OnNavigatedFrom can cancel it. It is
        /// disposed and set to null after each request completes normally, which is why every use
        /// goes through the null-conditional operator.
        /// </summary>
        private CancellationTokenSource m_cancellationTokenSource;

        /// <summary>
        /// Flags set by the event-aggregator handlers and consumed by OnNavigatedTo on the next
        /// back navigation; each one is cleared only in its own branch there.
        /// </summary>
        private bool m_userHasLoggedOut;
        private bool m_userHasToggledHideCancelledBookingsSetting;
        private bool m_userHasDeletedAllNonAccountBookings;
        private bool m_userHasAddedBooking;
        private bool m_userHasUpdatedBookingList;
        /// <summary>
        /// True while RefreshManuallyAddedBookingsAsync iterates over MyLiveBookings. The delete
        /// command checks it and refuses a local delete during that loop.
        /// </summary>
        private bool m_isRefreshingManuallyAddedBookings;
        /// <summary>
        /// Set by OnNavigatedFrom to stop the manual refresh loop after its current request. The
        /// loop resets it when it breaks.
        /// </summary>
        private bool m_cancelRefreshManuallyAddedBookings;
        /// <summary>
        /// When true, CheckForUpdatesAsync skips the "bookings updated" alert; OnResume sets it
        /// before its refresh.
        /// </summary>
        private bool m_isRefreshingBookingListFromResume;
        private bool m_userHasLinkedOrUnlinkedAccount;
        private bool m_isRefreshing;
        private ObservableCollection<Booking> m_myLiveBookings;
        /// <summary>
        /// Index into MyLiveBookings of the booking the carousel shows. It is not clamped, so any
        /// value outside 0..Count-1 is treated as "no selection" by GetSelectedBooking.
        /// </summary>
        private int m_selectedPosition;
        private Booking m_selectedBooking;
        private string m_addABookingTitle;
        private string m_weatherForecastTitle;
        private string m_currencyConverterTitle;
        private string m_thingsToDoTitle;
        private string m_ContactUsTitle;
        private string m_shareBookingTitle;
        private string m_updateBookingTitle;
        private string m_viewItineraryTitle;
        private bool m_isScrollLeftButtonVisible;
        private bool m_isScrollRightButtonVisible;
        #endregion

        public MyBookingsHomePageViewModel(IStatusDataService statusDataService,
                                           IEventAggregator eventAggregator,
                                           INavigationService navigationService,
                                           IPageDialogService dialogService,
                                           IIdentityDataService identityDataService,
                                           IBookingDataService bookingDataService,
                                           INotificationDataService notificationDataService,
                                           IAppDataHelper appDataHelper,
                                           ILocalTimeService localTimeService)
            : base(navigationService, dialogService)
        {
            m_statusDataService = statusDataService;
            m_eventAggregator = eventAggregator;
            m_navigationService = navigationService;
            m_dialogService = dialogService;
            m_identityDataService = identityDataService;
            m_bookingDataService = bookingDataService;
            m_notificationDataService = notificationDataService;
            m_appDataHelper = appDataHelper;
            m_localTimeService = localTimeService;

            // Created up front so the SelectedPosition setter and GetSelectedBooking can read
            // Count before the first cache load. Later loads refill this same instance rather than
            // replacing it.
            MyLiveBookings = new ObservableCollection<Booking>();

            // Starts empty, so every time zone is attempted at least once.
            m_timeZoneIdSessionBlackList = new List<string>();

            // Each tick recomputes every booking's local time; Destroy detaches this handler
            // again.
            m_localTimeService.Ticked += OnTicked;

            // Each handler records what happened so the page can react once it is shown again.
            // AddBookingEvent also updates the dialler contact cache, and
            // UserUpdatedBookingListEvent reloads the cache at once.
            m_eventAggregator.GetEvent<AddBookingEvent>().Subscribe(OnAddBookingEvent);
            m_eventAggregator.GetEvent<LoggedOutEvent>().Subscribe(OnLoggedOutEvent);
            m_eventAggregator.GetEvent<UserUpdatedBookingListEvent>().Subscribe(OnUserUpdatedBookingListEvent);
            m_eventAggregator.GetEvent<UserToggledHideCancelledBookingsSettingEvent>().Subscribe(OnUserToggledHideCancelledBookingsSettingEvent);
            m_eventAggregator.GetEvent<AllNonAccountBookingsDeletedEvent>().Subscribe(OnAllNonAccountBookingsDeletedEvent);
            m_eventAggregator.GetEvent<UserHasLinkedOrUnlinkedAccount>().Subscribe(OnUserHasLinkedOrUnlinkedAccount);
        }

        #region Properties
        /// <summary>
        /// Guards DoInitializeAsync so its set-up, cache load and optional refresh run only once,
        /// even if Initialize is called again.
        /// </summary>
        private bool HasInitialized { get; set; }

        #region Public

        #region Properties that interact directly with UI
        public bool IsRefreshing
        {
            get { return m_isRefreshing; }
            set { SetProperty(ref m_isRefreshing, value); }
        }

        public ObservableCollection<Booking> MyLiveBookings
        {
            get { return m_myLiveBookings; }
            set { SetProperty(ref m_myLiveBookings, value); }
        }

        /// <summary>
        /// The setter keeps SelectedBooking and the two scroll arrows in step with the index.
        /// SetProperty skips the change notification when the value is equal, but the rest of the
        /// setter still runs. Code elsewhere relies on this and assigns the current position to
        /// itself to refresh the selection and arrows.
        /// </summary>
        public int SelectedPosition
        {
            get { return m_selectedPosition; }
            set
            {
                SetProperty(ref m_selectedPosition, value);

                // Out-of-range positions give null, so SelectedBooking keeps its previous value
                // rather than becoming null.
                var selectedBooking = GetSelectedBooking(value);

                if (selectedBooking != null)
                {
                    SelectedBooking = selectedBooking;
                }

                // Arrow rules: with 0 or 1 bookings both are hidden. Otherwise the first position
                // hides only the left arrow and the last hides only the right. For example, with 3
                // bookings, position 0 shows right only, 2 shows left only, and 1 shows both.
                if (MyLiveBookings.Count == 0 || MyLiveBookings.Count == 1)
                {
                    IsScrollLeftButtonVisible = false;
                    IsScrollRightButtonVisible = false;
                }
                else
                {
                    if (SelectedPosition == 0)
                    {
                        IsScrollLeftButtonVisible = false;
                        IsScrollRightButtonVisible = true;
                    }
                    else if (SelectedPosition == MyLiveBookings.Count - 1)
                    {
                        IsScrollLeftButtonVisible = true;
                        IsScrollRightButtonVisible = false;
                    }
                    else
                    {
                        IsScrollLeftButtonVisible = true;
                        IsScrollRightButtonVisible = true;
                    }
                }
            }
        }

        public Booking SelectedBooking
        {
            get { return m_selectedBooking; }
            set { SetProperty(ref m_selectedBooking, value); }
        }

        public string AddABookingTitle
        {
            get { return m_addABookingTitle; }
            set { SetProperty(ref m_addABookingTitle, value); }
        }

        public string WeatherForecastTitle
        {
            get { return m_weatherForecastTitle; }
            set { SetProperty(ref m_weatherForecastTitle, value); }
        }

        public string CurrencyConverterTitle
        {
            get { return m_currencyConverterTitle; }
            set { SetProperty(ref m_currencyConverterTitle, value); }
        }

        public string ThingsToDoTitle
        {
            get { return m_thingsToDoTitle; }
            set { SetProperty(ref m_thingsToDoTitle, value); }
        }

        public string ContactUsTitle
        {
            get { return m_ContactUsTitle; }
            set { SetProperty(ref m_ContactUsTitle, value); }
        }

        public string ShareBookingTitle
        {
            get { return m_shareBookingTitle; }
            set { SetProperty(ref m_shareBookingTitle, value); }
        }

        public string UpdateBookingTitle
        {
            get { return m_updateBookingTitle; }
            set { SetProperty(ref m_updateBookingTitle, value); }
        }

        public string ViewItineraryTitle
        {
            get { return m_viewItineraryTitle; }
            set { SetProperty(ref m_viewItineraryTitle, value); }
        }

        public bool IsScrollLeftButtonVisible
        {
            get { return m_isScrollLeftButtonVisible; }
            set { SetProperty(ref m_isScrollLeftButtonVisible, value); }
        }

        public bool IsScrollRightButtonVisible
        {
            get { return m_isScrollRightButtonVisible; }
            set { SetProperty(ref m_isScrollRightButtonVisible, value); }
        }
        #endregion
        #endregion
        #endregion

        #region LifeCycle Methods
        /// <summary>
        /// async void, because Prism calls it as a lifecycle callback; exceptions from the awaited
        /// refresh are not observed by the caller. If a refresh is already running, it only
        /// recomputes times instead of starting a second overlapping refresh.
        /// </summary>
        public async void OnResume()
        {
            IsBusy = true;

            if (!IsRefreshing)
            {
                // Marks this refresh as resume-driven so CheckForUpdatesAsync does not show the
                // update alert.
                m_isRefreshingBookingListFromResume = true;

                await CheckForUpdatesAsync(false, true);
            }
            else
            {
                CalculateLocalTimeForMyLiveBookings();
            }

            // Restarts the ticking that OnSleep stopped; it runs in both branches.
            m_localTimeService.Start();

            IsBusy = false;
        }

        /// <summary>
        /// Stops the clock ticks while the app is in the background; OnResume starts them again.
        /// </summary>
        public void OnSleep()
        {
            m_localTimeService.Stop();
        }

        /// <summary>
        /// Awaits the page set-up before handing on to the base implementation, so the base sees
        /// the titles and list already filled.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            await DoInitializeAsync(parameters);

            base.Initialize(parameters);
        }

        /// <summary>
        /// Acts only on back navigation, which is when a page opened from here returns. The flag
        /// checks form an else-if chain, so one back navigation handles at most one flag. Any other
        /// flag that is set stays set until a later back navigation reaches its branch.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            var navigationMode = parameters.GetNavigationMode();
            var currentPath = m_navigationService.GetNavigationUriPath();

            if (navigationMode == NavigationMode.Back)
            {
                // Times are recomputed straight away so they are current before the next tick,
                // then ticking resumes after OnNavigatedFrom stopped it.
                CalculateLocalTimeForMyLiveBookings();
                m_localTimeService.Start();

                if (m_userHasAddedBooking)
                {
                    m_userHasAddedBooking = false;

                    await UpdateMyLiveBookingsFromCacheAsync();

                    // After the reload, the added booking is selected by its index in the refilled
                    // list, if the list contains it.
                    if (m_lastAddedBooking != null && MyLiveBookings.Contains(m_lastAddedBooking))
                    {
                        SelectedPosition = MyLiveBookings.IndexOf(m_lastAddedBooking);
                    }
                }
                else if (!Settings.IsLoggedIn && m_userHasLoggedOut)
                {
                    m_userHasLoggedOut = false;

                    await UpdateMyLiveBookingsFromCacheAsync();
                }
                else if (m_userHasDeletedAllNonAccountBookings)
                {
                    m_userHasDeletedAllNonAccountBookings = false;

                    await UpdateMyLiveBookingsFromCacheAsync();
                }
                else if (m_userHasToggledHideCancelledBookingsSetting)
                {
                    // A changed hide-cancelled setting needs a full online refresh. This flag is
                    // cleared after the chain rather than in its branch.
                    IsBusy = true;

                    await CheckForUpdatesAsync(false, true);

                    IsBusy = false;
                }
                else if (m_userHasUpdatedBookingList)
                {
                    // The cache was already reloaded by OnUserUpdatedBookingListEvent, so
                    // re-raising the property is enough to refresh the bound view.
                    m_userHasUpdatedBookingList = false;

                    RaisePropertyChanged(nameof(MyLiveBookings));
                }
                else if (m_userHasLinkedOrUnlinkedAccount)
                {
                    m_userHasLinkedOrUnlinkedAccount = false;

                    IsBusy = true;

                    await CheckForUpdatesAsync(false, true);

                    IsBusy = false;
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    await UpdateMyLiveBookingsFromCacheAsync();
                }

                // Cleared after the chain whichever branch ran, unlike the other flags, so a
                // toggle is never carried over to a later back navigation.
                m_userHasToggledHideCancelledBookingsSetting = false;
            }

            base.OnNavigatedTo(parameters);
        }

        /// <summary>
        /// Set-up order: titles, optional device registration, cache load, optional online refresh,
        /// then clock ticks. Navigation parameters arrive as strings and are read with bool.Parse,
        /// which accepts only "true" or "false" (any case, surrounding whitespace allowed) and
        /// throws FormatException for anything else.
        /// </summary>
        private async Task DoInitializeAsync(INavigationParameters parameters)
        {
            if (HasInitialized)
            {
                return;
            }

            HasInitialized = true;

            Title = AppResources.MyBookingsHomeTitlePage;

            // Each resource string gets Environment.NewLine as its first format argument, so a {0}
            // placeholder in it becomes a line break in the menu label.
            AddABookingTitle = string.Format(AppResources.AddABookingMenuTitleLabel, Environment.NewLine);
            ContactUsTitle = string.Format(AppResources.ContactUsMenuTitleLabel, Environment.NewLine);
            ShareBookingTitle = string.Format(AppResources.ShareBookingMenuTitleLabel, Environment.NewLine);
            UpdateBookingTitle = string.Format(AppResources.UpdateBookingMenuTitleLabel, Environment.NewLine);
            ViewItineraryTitle = string.Format(AppResources.ViewItineraryMenuTitleLabel, Environment.NewLine);

            // Registration runs before the cache load, and its IsBusy handling happens before the
            // list appears.
            if (parameters.ContainsKey("registerDevice"))
            {
                bool shallWeRegister = bool.Parse((string)parameters["registerDevice"]);

                await RegisterDevice(shallWeRegister);
            }

            // The cached list is shown first so the page has content before the slower online
            // refresh.
            await UpdateMyLiveBookingsFromCacheAsync();

            // Defaults to true, so a missing parameter means a refresh; nameof gives the parameter
            // key "checkForUpdates".
            bool checkForUpdates = true;

            if (parameters.ContainsKey(nameof(checkForUpdates)))
            {
                checkForUpdates = bool.Parse((string)parameters[nameof(checkForUpdates)]);
            }

            if (checkForUpdates)
            {
                IsBusy = true;

                bool checkForBookingDetails = true;

                if (parameters.ContainsKey(nameof(checkForBookingDetails)))
                {
                    checkForBookingDetails = bool.Parse((string)parameters[nameof(checkForBookingDetails)]);
                }

                // Without booking details, the busy state is dropped before the refresh so the
                // commands stay usable. The refresh still sets IsRefreshing.
                if (!checkForBookingDetails)
                {
                    IsBusy = false;
                }

                await CheckForUpdatesAsync(checkForBookingDetails, true);

                // Clears the busy state kept during a detail-fetching refresh, or one the refresh
                // left set.
                if (IsBusy)
                {
                    IsBusy = false;
                }
            }

            // Clock ticks start only after the whole set-up has finished.
            m_localTimeService.Start();
        }

        /// <summary>
        /// Stops the ticks and, if a refresh is running, asks it to stop. Two signals are needed:
        /// the manual loop checks its flag between requests, while the token cancels the request in
        /// progress. The selected booking's contact details are then written for the dialler.
        /// </summary>
        public async override void OnNavigatedFrom(INavigationParameters parameters)
        {
            var currentPath = m_navigationService.GetNavigationUriPath();

            m_localTimeService.Stop();

            if (IsRefreshing)
            {
                if (m_isRefreshingManuallyAddedBookings)
                {
                    m_cancelRefreshManuallyAddedBookings = true;
                }

                // The source exists only while a request is in flight, hence the null-conditional
                // call.
                m_cancellationTokenSource?.Cancel();
            }

            await UpdateDiallerContactDetailsBasedOnSelectedBookingAsync();

            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Stops and detaches the ticker, removes the event subscriptions listed here and disposes
        /// any live token source before the base tear-down.
        /// </summary>
        public override void Destroy()
        {
            m_localTimeService.Stop();
            m_localTimeService.Ticked -= OnTicked;

            m_eventAggregator.GetEvent<AddBookingEvent>().Unsubscribe(OnAddBookingEvent);
            m_eventAggregator.GetEvent<LoggedOutEvent>().Unsubscribe(OnLoggedOutEvent);
            m_eventAggregator.GetEvent<UserUpdatedBookingListEvent>().Unsubscribe(OnUserUpdatedBookingListEvent);
            m_eventAggregator.GetEvent<UserToggledHideCancelledBookingsSettingEvent>().Unsubscribe(OnUserToggledHideCancelledBookingsSettingEvent);

            m_cancellationTokenSource?.Dispose();

            base.Destroy();
        }
        #endregion

        #region Error handling task
        /// <summary>
        /// Does nothing while busy. The selected booking's contact details go to the dialler page
        /// under "contactDetails". With no valid selection (empty list or out-of-range position) it
        /// navigates with no parameters.
        /// </summary>
        protected override async Task DialAsync()
        {
            if (!IsBusy)
            {
                var selectedBooking = GetSelectedBooking(SelectedPosition);

                if (selectedBooking != null)
                {
                    var navigationParameters = new NavigationParameters();
                    navigationParameters.Add("contactDetails", selectedBooking.ContactDetails);

                    await m_navigationService.NavigateAsync("DiallerContactPage", navigationParameters, useModalNavigation: false);
                }
                else
                {
                    await m_navigationService.NavigateAsync("DiallerContactPage", null, useModalNavigation: false);
                }
            }
        }
        #endregion

        #region DelegateCommands
        DelegateCommand<Booking> m_viewFullItineraryDetailsCommand;
        /// <summary>
        /// Each command is created lazily on first access. ObservesProperty(() =&gt; IsBusy)
        /// re-evaluates CanExecute whenever IsBusy changes, so the bound buttons are disabled
        /// during every busy period.
        /// </summary>
        public DelegateCommand<Booking> ViewFullItineraryDetailsCommand => m_viewFullItineraryDetailsCommand ?? (m_viewFullItineraryDetailsCommand = new DelegateCommand<Booking>(ExecuteViewFullItineraryDetailsCommand, CanExecuteViewFullItineraryDetailsCommand).ObservesProperty(() => IsBusy));
        bool CanExecuteViewFullItineraryDetailsCommand(Booking selectedBooking)
        {
            return !IsBusy;
        }

        /// <summary>
        /// The booking comes from the command parameter supplied by the view, not from
        /// SelectedPosition, and is passed whole under "myBooking".
        /// </summary>
        async void ExecuteViewFullItineraryDetailsCommand(Booking selectedBooking)
        {
            if (selectedBooking != null)
            {
                //Tracking on AppCenter
                Analytics.TrackEvent(ViewFullItineraryDetailsDestinationImageTapped, new Dictionary<string, string>
                {
                    { "BookingRef", selectedBooking.ShortRef },
                    { "LoginId", Settings.LoginId.ToString() }
                });

                var navigationParameters = new NavigationParameters();
                navigationParameters.Add("myBooking", selectedBooking);

                await m_navigationService.NavigateAsync("MyFullItineraryDetailsPage", navigationParameters, useModalNavigation: false);
            }
        }

        DelegateCommand m_addBookingCommand;
        public DelegateCommand AddBookingCommand => m_addBookingCommand ?? (m_addBookingCommand = new DelegateCommand(ExecuteAddBookingCommand, CanExecuteAddBookingCommand).ObservesProperty(() => IsBusy));
        private bool CanExecuteAddBookingCommand()
        {
            return !IsBusy;
        }

        private async void ExecuteAddBookingCommand()
        {
            //Tracking on AppCenter
            Analytics.TrackEvent(AddBookingMenuButtonTapped, new Dictionary<string, string>
            {
                { "LoginId", Settings.LoginId.ToString() }
            });

            // The flag travels in the navigation URI's query string instead of a
            // NavigationParameters object.
            await m_navigationService.NavigateAsync("AddBookingPage?isFromNoBookingsPage=false");
        }

        DelegateCommand<Booking> m_deleteBookingCommand;
        public DelegateCommand<Booking> DeleteBookingCommand => m_deleteBookingCommand ?? (m_deleteBookingCommand = new DelegateCommand<Booking>(ExecuteDeleteBookingCommand, CanExecuteDeleteBookingCommand).ObservesProperty(() => IsBusy));
        private bool CanExecuteDeleteBookingCommand(Booking selectedBooking)
        {
            return !IsBusy;
        }

        /// <summary>
        /// Bookings belonging to the account or a linked account cannot be deleted while logged in,
        /// and nothing happens while a refresh is running. Logged in, the server delete must
        /// succeed before the local copy is removed. Logged out, the booking is removed locally at
        /// once unless the manual refresh loop is running.
        /// </summary>
        private async void ExecuteDeleteBookingCommand(Booking selectedBooking)
        {
            if (Settings.IsLoggedIn)
            {
                if (selectedBooking.IsAccountBooking || selectedBooking.IsLinkeeBooking)
                {
                    return;
                }
            }

            if (!IsRefreshing)
            {
                bool userConfirmedDelete = await m_dialogService.DisplayAlertAsync(AppResources.DeleteBookingTitleAlert,
                                                                                   AppResources.DeleteBookingMessageAlert,
                                                                                   AppResources.YesTextBtnAlert,
                                                                                   AppResources.NoTextBtnAlert);

                if (!userConfirmedDelete)
                {
                    return;
                }

                // Checked after the confirmation dialog, because the list may have been refilled
                // while the dialog was open.
                if (selectedBooking != null && MyLiveBookings.Contains(selectedBooking))
                {
                    IsBusy = true;

                    if (Settings.IsLoggedIn)
                    {
                        if (!selectedBooking.IsAccountBooking && !selectedBooking.IsLinkeeBooking)
                        {

                            // Deleting a logged-in booking needs the server, so with no network
                            // the user is told; an unreachable database makes the delete silently
                            // do nothing.
                            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                            {
                                var isDatabaseReachable = await m_statusDataService.IsDatabaseReachableAsync();

                                if (isDatabaseReachable)
                                {
                                    var deletedStatus = false;

                                    try
                                    {
                                        deletedStatus = await m_bookingDataService.DeleteBookingAsync(selectedBooking.Id);
                                    }
                                    catch (ServiceAuthenticationException)
                                    {
                                        // On an authentication failure the token is refreshed and
                                        // the delete retried once. If the refresh fails,
                                        // deletedStatus stays false and the booking is kept.
                                        var refreshTokenOutcome = await m_identityDataService.RefreshTokenAsync();

                                        if (refreshTokenOutcome)
                                        {
                                            deletedStatus = await m_bookingDataService.DeleteBookingAsync(selectedBooking.Id);
                                        }
                                    }

                                    if (deletedStatus)
                                    {
                                        await LocallyDeleteBookingAsync(selectedBooking);
                                    }
                                }
                            }
                            else
                            {
                                await m_dialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert,
                                                                        AppResources.DeletingBookingWhenLoggedInWithNoNetworkConnectionMessageAlert,
                                                                        AppResources.CancelBtnAlert);
                            }
                        }
                    }
                    else
                    {
                        // The manual refresh loop enumerates MyLiveBookings itself, and removing
                        // an item while a foreach walks an ObservableCollection throws
                        // InvalidOperationException. So the delete is refused with an alert
                        // instead.
                        if (!m_isRefreshingManuallyAddedBookings)
                        {
                            await LocallyDeleteBookingAsync(selectedBooking);
                        }
                        else
                        {
                            await m_dialogService.DisplayAlertAsync(AppResources.UnexpectedErrorTitleAlert,
                                                                    AppResources.DeletingBookingWhilstRefreshingManuallyAddedBookingsMessageAlert,
                                                                    AppResources.CancelBtnAlert);
                        }
                    }

                    // Reached on every path inside the Contains block, including the no-network
                    // alert and a failed server delete.
                    IsBusy = false;
                }
            }
        }

        DelegateCommand m_weatherForecastCommand;
        public DelegateCommand WeatherForecastCommand => m_weatherForecastCommand ?? (m_weatherForecastCommand = new DelegateCommand(ExecuteWeatherForecastCommand, CanExecuteWeatherForecastCommand).ObservesProperty(() => IsBusy));
        private bool CanExecuteWeatherForecastCommand()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Passes only the booking's Id under "bookingId"; nothing happens when no booking is
        /// selected.
        /// </summary>
        private async void ExecuteWeatherForecastCommand()
        {
            var selectedBooking = GetSelectedBooking(SelectedPosition);

            if (selectedBooking != null)
            {
                //Tracking on AppCenter
                Analytics.TrackEvent(WeatherForecastMenuButtonTapped, new Dictionary<string, string>
                {
                    { "BookingRef", selectedBooking.ShortRef },
                    { "LoginId", Settings.LoginId.ToString() }
                });

                var navigationParameters = new NavigationParameters();
                navigationParameters.Add("bookingId", selectedBooking.Id);

                await m_navigationService.NavigateAsync("MyWeatherForecastPage", navigationParameters, useModalNavigation: false);
            }
        }

        DelegateCommand m_currencyConverterCommand;
        public DelegateCommand CurrencyConverterCommand => m_currencyConverterCommand ?? (m_currencyConverterCommand = new DelegateCommand(ExecuteCurrencyConverterCommand, CanExecuteCurrencyConverterCommand).ObservesProperty(() => IsBusy));
        private bool CanExecuteCurrencyConverterCommand()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Passes the whole selected booking under "booking".
        /// </summary>
        private async void ExecuteCurrencyConverterCommand()
        {
            var selectedBooking = GetSelectedBooking(SelectedPosition);

            if (selectedBooking != null)
            {
                //Tracking on AppCenter
                Analytics.TrackEvent(CurrencyConverterMenuButtonTapped, new Dictionary<string, string>
                {
                    { "BookingRef", selectedBooking.ShortRef },
                    { "LoginId", Settings.LoginId.ToString() }
                });

                var navigationParameters = new NavigationParameters();
                navigationParameters.Add("booking", selectedBooking);

                await m_navigationService.NavigateAsync("CurrencyRatesPage", navigationParameters, useModalNavigation: false);
            }
        }

        DelegateCommand m_thingsToDoCommand;
        public DelegateCommand ThingsToDoCommand => m_thingsToDoCommand ?? (m_thingsToDoCommand = new DelegateCommand(ExecuteThingsToDoCommand, CanExecuteThingsToDoCommand).ObservesProperty(() => IsBusy));
        private bool CanExecuteThingsToDoCommand()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Builds the page address from the constants, the booking's WebsiteUrl, its URL-encoded
        /// international phone number and its currency. If the contact details or phone number are
        /// missing, UrlEncode gets null and returns null, and concatenation treats that as empty,
        /// leaving "&amp;m_tel=&amp;bcurr=". For example, "+44 1234" encodes to "%2B44+1234".
        /// </summary>
        private async void ExecuteThingsToDoCommand()
        {
            var selectedBooking = GetSelectedBooking(SelectedPosition);

            if (selectedBooking != null)
            {
                var encodedPhoneNumber = WebUtility.UrlEncode(selectedBooking.ContactDetails?.TelephoneNumber?.InternationalFormat);

                var thingsToDoUrl = WebsiteBaseUrl + FlightsVertical + selectedBooking.WebsiteUrl + ThingsToDoFeature +
                    "&m_tel=" + encodedPhoneNumber + "&bcurr=" + selectedBooking.Currency + "#content-top";

                //Tracking on AppCenter
                Analytics.TrackEvent(ThingsToDoMenuButtonTapped, new Dictionary<string, string>
                {
                    { "ThingsToDoUrl", thingsToDoUrl },
                    { "BookingRef", selectedBooking.ShortRef },
                    { "LoginId", Settings.LoginId.ToString() }
                });

                bool   navigated = true;
                try   
                {
                    // Tries the platform's preferred in-app browser first.
                    await Browser.OpenAsync(thingsToDoUrl, BrowserLaunchMode.SystemPreferred);
                }
                catch (Exception e)
                {
                    // Any exception opening the preferred browser falls back to the external
                    // browser, which shows an alert if that fails too.
                    navigated = false;
                    await LaunchThingsToDoUrlWithExternalBrowserAsync(thingsToDoUrl);
                    return;
                }

                if (!navigated)
                {
                    await LaunchThingsToDoUrlWithExternalBrowserAsync(thingsToDoUrl);
                }
            }
        }

        DelegateCommand m_settingsCommand;
        public DelegateCommand SettingsCommand => m_settingsCommand ?? (m_settingsCommand = new DelegateCommand(ExecuteSettingsCommand, CanExecuteSettingsCommand).ObservesProperty(() => IsBusy));
        private bool CanExecuteSettingsCommand()
        {
            return !IsBusy;
        }

        private async void ExecuteSettingsCommand()
        {
            //Tracking on AppCenter
            Analytics.TrackEvent(SettingsMenuButtonTapped, new Dictionary<string, string>
            {
                { "LoginId", Settings.LoginId.ToString() }
            });

            // Navigates with a plain page name, so no parameters reach the settings page.
            await m_navigationService.NavigateAsync("SettingsPage");
        }

        DelegateCommand m_UpdateItineraryCommand;
        public DelegateCommand UpdateItineraryCommand => m_UpdateItineraryCommand ?? (m_UpdateItineraryCommand = new DelegateCommand(ExecuteUpdateItineraryCommand, CanExecuteUpdateItineraryCommand).ObservesProperty(() => IsBusy));
        private bool CanExecuteUpdateItineraryCommand()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Sets both flags first so the commands are disabled and the refresh indicator shows
        /// during the request. With no network the user gets an alert. An unreachable database or
        /// no selection ends without a message. The update outcome is used only to choose the
        /// analytics status, and both flags are reset at the end.
        /// </summary>
        private async void ExecuteUpdateItineraryCommand()
        {
            IsBusy = true;
            IsRefreshing = true;

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var isDatabaseReachable = await m_statusDataService.IsDatabaseReachableAsync();

                if (isDatabaseReachable)
                {
                    var selectedBooking = GetSelectedBooking(SelectedPosition);

                    if (selectedBooking != null)
                    {
                        var bookingUpdateOutcome = await m_bookingDataService.GetUpdatedBookingDetailsAsync(selectedBooking);

                        //Tracking on AppCenter
                        if (bookingUpdateOutcome)
                        {
                            Analytics.TrackEvent(UpdateBookingButtonTapped, new Dictionary<string, string>
                            {
                                { "Status", "Success - Updated booking details retreived from server" },
                                { "BookingRef", selectedBooking.ShortRef },
                                { "LoginId", Settings.LoginId.ToString() }
                            });
                        }
                        else
                        {
                            Analytics.TrackEvent(UpdateBookingButtonTapped, new Dictionary<string, string>
                            {
                                { "Status", "Failed - Updated booking details not retreived from server" },
                                { "BookingRef", selectedBooking.ShortRef },
                                { "LoginId", Settings.LoginId.ToString() }
                            });
                        }
                    }
                }
            }
            else
            {
                await m_dialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert,
                                                        AppResources.NoNetworkConnectionMessageAlert,
                                                        AppResources.CancelBtnAlert);
            }

            IsRefreshing = false;
            IsBusy = false;
        }

        DelegateCommand m_shareBookingCommand;
        public DelegateCommand ShareBookingCommand => m_shareBookingCommand ?? (m_shareBookingCommand = new DelegateCommand(ExecuteShareBookingCommand, CanExecuteShareBookingCommand).ObservesProperty(() => IsBusy));
        private bool CanExecuteShareBookingCommand()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Repeats the IsBusy check, because the method can be called while CanExecute is stale.
        /// Out-of-sync or suspended bookings get an unavailable-documentation alert. Bookings
        /// without a BookingDetails.Summary get a not-shareable alert instead of navigating.
        /// </summary>
        private async void ExecuteShareBookingCommand()
        {
            if (!IsBusy)
            {
                var selectedBooking = GetSelectedBooking(SelectedPosition);

                if (selectedBooking != null)
                {
                    if (selectedBooking.IsOutOfSync || selectedBooking.IsBookingSuspended)
                    {
                        await m_dialogService.DisplayAlertAsync(AppResources.DocumentationUnavailableTitleAlert,
                                                                AppResources.BookingUnavailableShareItineraryMessageLabel,
                                                                AppResources.CancelBtnAlert);
                        return;
                    }

                    var bookingSummary = selectedBooking?.BookingDetails?.Summary;

                    if (bookingSummary != null)
                    {
                        //Tracking on AppCenter
                        Analytics.TrackEvent(ShareBookingMenuButtonTapped, new Dictionary<string, string>
                        {
                            { "BookingRef", selectedBooking.ShortRef },
                            { "LoginId", Settings.LoginId.ToString() }
                        });

                        var navigationParameters = new NavigationParameters();
                        // The key comes from nameof on the local variable, so it is
                        // "bookingSummary"; renaming the variable changes the key the share page
                        // must read.
                        navigationParameters.Add(nameof(bookingSummary), bookingSummary);

                        await m_navigationService.NavigateAsync("ShareBookingPage", navigationParameters, useModalNavigation: false);
                    }
                    else
                    {
                        await m_dialogService.DisplayAlertAsync(AppResources.BookingNotShareableTitleAlert,
                                                                AppResources.BookingNotShareableMessageAlert,
                                                                AppResources.CancelBtnAlert);
                    }
                }
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Registers the device only when there is network access, the database is reachable,
        /// registration was requested, the user is logged in and AppCenter returns an install id.
        /// Otherwise it only toggles IsBusy. The call sends the install id, the stored OS and
        /// device-type codes and the app version, retrying once after a token refresh.
        /// </summary>
        private async Task RegisterDevice(bool shallWeRegister)
        {
            IsBusy = true;

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var isDatabaseReachable = await m_statusDataService.IsDatabaseReachableAsync();

                if (isDatabaseReachable)
                {
                    if (shallWeRegister)
                    {
                        if (Settings.IsLoggedIn)
                        {
                            var installId = await AppCenter.GetInstallIdAsync();
                            if (installId != null)
                            {
                                var installIdString = installId.ToString();
                                var appVersion = m_appDataHelper.GetApplicationVersionName();
                                // Fills whichever of the two stored codes is blank, leaving an
                                // existing value alone; when both are set, the codes saved earlier
                                // are reused.
                                if (string.IsNullOrWhiteSpace(Settings.OperatingSystem) && string.IsNullOrWhiteSpace(Settings.DeviceType))
                                {
                                    GetOperatingSystem();

                                    GetDeviceType();
                                }
                                else if (string.IsNullOrWhiteSpace(Settings.OperatingSystem) && !string.IsNullOrWhiteSpace(Settings.DeviceType))
                                {
                                    GetOperatingSystem();
                                }
                                else if (!string.IsNullOrWhiteSpace(Settings.OperatingSystem) && string.IsNullOrWhiteSpace(Settings.DeviceType))
                                {
                                    GetDeviceType();
                                }

                                var isDeviceRegistered = false;

                                try
                                {
                                    isDeviceRegistered = await m_notificationDataService.RegisterDevice(installIdString, Settings.OperatingSystem, appVersion, Settings.DeviceType);
                                }
                                catch (ServiceAuthenticationException)
                                {
                                    var refreshTokenOutcome = await m_identityDataService.RefreshTokenAsync();

                                    if (refreshTokenOutcome)
                                    {
                                        isDeviceRegistered = await m_notificationDataService.RegisterDevice(installIdString, Settings.OperatingSystem, appVersion, Settings.DeviceType);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// Stores a one-letter platform code in Settings: "A" for Android, "I" for iOS, and "O"
        /// when the platform is neither.
        /// </summary>
        private void GetOperatingSystem()
        {
            var operatingSystem = "O";

            if (Device.RuntimePlatform == Device.Android)
            {
                operatingSystem = "A";
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                operatingSystem = "I";
            }

            Settings.OperatingSystem = operatingSystem;
        }

        /// <summary>
        /// Stores a one-letter idiom code in Settings: "M" for phones, "T" for tablets, and "O" for
        /// any other idiom.
        /// </summary>
        private void GetDeviceType()
        {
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
        }

        /// <summary>
        /// Ticks from the local time service refresh every booking's LocalTime.
        /// </summary>
        private void OnTicked(object sender, EventArgs e)
        {
            CalculateLocalTimeForMyLiveBookings();
        }

        /// <summary>
        /// Sets the added-booking flag for OnNavigatedTo. If the booking is not already in the
        /// list, it also becomes the current dialler contact in Settings and in the
        /// "diallerContactDetails" cache entry. It is remembered in both branches so the back
        /// navigation can select it.
        /// </summary>
        private async void OnAddBookingEvent(Booking booking)
        {
            m_userHasAddedBooking = true;

            if (!MyLiveBookings.Contains(booking))
            {
                Settings.CurrentContactShortBookingRef = booking.ShortRef;

                await BlobCache.UserAccount.InsertObject("diallerContactDetails", booking.ContactDetails);

                m_lastAddedBooking = booking;
            }
            else
            {
                m_lastAddedBooking = booking;
            }
        }

        private void OnLoggedOutEvent()
        {
            m_userHasLoggedOut = true;
        }

        /// <summary>
        /// Reloads at once, and sets the flag so OnNavigatedTo re-raises MyLiveBookings when the
        /// user comes back.
        /// </summary>
        private async void OnUserUpdatedBookingListEvent()
        {
            m_userHasUpdatedBookingList = true;
            await UpdateMyLiveBookingsFromCacheAsync();
        }

        private void OnUserToggledHideCancelledBookingsSettingEvent()
        {
            m_userHasToggledHideCancelledBookingsSetting = true;
        }

        private void OnAllNonAccountBookingsDeletedEvent()
        {
            m_userHasDeletedAllNonAccountBookings = true;
        }

        private void OnUserHasLinkedOrUnlinkedAccount()
        {
            m_userHasLinkedOrUnlinkedAccount = true;
        }

        /// <summary>
        /// Shows busy while it reads the ordered cache, refills the list and then rewrites the
        /// dialler contact for the booking at SelectedPosition. When the cache read gives null, the
        /// list is left as it was.
        /// </summary>
        private async Task UpdateMyLiveBookingsFromCacheAsync()
        {
            IsBusy = true;

            IEnumerable<Booking> latestBookings = await GetOrderedBookingsFromCacheAsync();

            await UpdateMyLiveBookingsAsync(latestBookings);

            await UpdateDiallerContactDetailsBasedOnSelectedBookingAsync();

            IsBusy = false;
        }

        /// <summary>
        /// Returns null when the key is missing or reading fails, because both exceptions are
        /// swallowed; callers treat null as "leave the list unchanged". OrderBy on a bool puts
        /// false first, so untravelled bookings come before travelled ones, each group by ascending
        /// departure. For example, travelled A departing in 1 day and untravelled B in 5 days and C
        /// in 2 days order as C, B, A.
        /// </summary>
        private async Task<IEnumerable<Booking>> GetOrderedBookingsFromCacheAsync()
        {
            IEnumerable<Booking> orderedBookings = null;

            try
            {
                var cachedBookings = await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings");

                // A list of zero or one booking needs no ordering and is returned as it is.
                if (cachedBookings != null && cachedBookings.Count() > 1)
                {
                    orderedBookings = cachedBookings.OrderBy(b => b.IsTravelled).ThenBy(b => b.DepartureDate);
                }
                else if (cachedBookings != null)
                {
                    orderedBookings = cachedBookings;
                }
            }
            catch (KeyNotFoundException) { }
            catch (Exception) { }

            return orderedBookings;
        }

        /// <summary>
        /// Refills the existing collection instead of assigning a new one, so anything holding the
        /// collection sees the change. The scroll arrows are recomputed here because refilling does
        /// not pass through the SelectedPosition setter. SelectedPosition itself is not changed or
        /// clamped. An empty result clears both booking flags in Settings and, when logged out,
        /// leaves for the launch page.
        /// </summary>
        private async Task UpdateMyLiveBookingsAsync(IEnumerable<Booking> latestBookings)
        {
            if (latestBookings != null)
            {
                MyLiveBookings.Clear();

                foreach (var booking in latestBookings)
                {
                    MyLiveBookings.Add(booking);
                }

                // Times are computed after the refill, so newly loaded bookings show a local time
                // without waiting for the next tick.
                CalculateLocalTimeForMyLiveBookings();

                if (MyLiveBookings.Count == 0 || MyLiveBookings.Count == 1)
                {
                    IsScrollLeftButtonVisible = false;
                    IsScrollRightButtonVisible = false;
                }
                else
                {
                    if (SelectedPosition == 0)
                    {
                        IsScrollLeftButtonVisible = false;
                        IsScrollRightButtonVisible = true;
                    }
                    else if (SelectedPosition == MyLiveBookings.Count - 1)
                    {
                        IsScrollLeftButtonVisible = true;
                        IsScrollRightButtonVisible = false;
                    }
                    else
                    {
                        IsScrollLeftButtonVisible = true;
                        IsScrollRightButtonVisible = true;
                    }
                }


                RaisePropertyChanged(nameof(MyLiveBookings));

                if (MyLiveBookings.Count() == 0)
                {
                    Settings.HasManuallyAddedBookings = false;
                    Settings.HasAccountBookings = false;

                    if (!Settings.IsLoggedIn)
                    {
                        // The "../" prefix makes Prism remove this page while navigating to the
                        // launch page.
                        await m_navigationService.NavigateAsync("../LaunchPage");
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the dialler's contact in step with the selection: the ShortRef goes to Settings
        /// and the contact details to the "diallerContactDetails" cache entry. With no valid
        /// selection, nothing is written.
        /// </summary>
        private async Task UpdateDiallerContactDetailsBasedOnSelectedBookingAsync()
        {
            var selectedBooking = GetSelectedBooking(SelectedPosition);

            if (selectedBooking != null)
            {
                Settings.CurrentContactShortBookingRef = selectedBooking.ShortRef;
                await BlobCache.UserAccount.InsertObject("diallerContactDetails", selectedBooking.ContactDetails);
            }
        }

        /// <summary>
        /// Converts the device's current wall-clock time from the local zone into each booking's
        /// zone and stores it as 24-hour "HH:mm", such as 14:05. Blank or blacklisted ids are
        /// skipped. A lookup failure aborts the whole pass; the failing id is blacklisted and the
        /// method runs again from the first booking. Each retry blacklists one more id, so the
        /// retries are bounded by the number of distinct bad ids.
        /// </summary>
        private void CalculateLocalTimeForMyLiveBookings()
        {
            // Holds the id being converted, so the catch block knows which zone to blacklist.
            var timeZoneId = string.Empty;

            try
            {
                // Copies the ticks with Unspecified kind, so ConvertTime reads the value purely as
                // a time in the from zone.
                DateTime localNow = new DateTime(DateTime.Now.Ticks, DateTimeKind.Unspecified);

                TimeZoneInfo from = TimeZoneInfo.Local;

                foreach (var booking in MyLiveBookings)
                {
                    if (!string.IsNullOrWhiteSpace(booking.IanaTimeZoneId) && !m_timeZoneIdSessionBlackList.Contains(booking.IanaTimeZoneId))
                    {
                        timeZoneId = booking.IanaTimeZoneId;

                        TimeZoneInfo to = TimeZoneInfo.FindSystemTimeZoneById(booking.IanaTimeZoneId);

                        DateTime result = TimeZoneInfo.ConvertTime(localNow, from, to);

                        booking.LocalTime = result.ToString("HH:mm").ToUpper();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only these three exception types blacklist and retry; any other exception ends
                // the pass silently, leaving later bookings with their old time.
                if (ex is TimeZoneNotFoundException || ex is SecurityException || ex is InvalidTimeZoneException)
                {
                    // Remove problem Time Zone ReferenceFrom running list of zones
                    if (!string.IsNullOrWhiteSpace(timeZoneId))
                    {
                        m_timeZoneIdSessionBlackList.Add(timeZoneId);

                        // Example: zones X (valid), Y (unresolvable) and Z (valid). The first pass
                        // sets X and throws on Y. Y is blacklisted, and the second pass sets X
                        // again, skips Y and sets Z.
                        CalculateLocalTimeForMyLiveBookings();
                    }
                }
            }
        }

        /// <summary>
        /// Single-booking form of the same conversion. It blacklists a failing id but does not
        /// retry, because there is nothing else to convert.
        /// </summary>
        private void CalculateLocalTimeForBooking(Booking booking)
        {
            var timeZoneId = string.Empty;

            try
            {
                if (!string.IsNullOrWhiteSpace(booking.IanaTimeZoneId) && !m_timeZoneIdSessionBlackList.Contains(booking.IanaTimeZoneId))
                {
                    timeZoneId = booking.IanaTimeZoneId;

                    DateTime localNow = new DateTime(DateTime.Now.Ticks, DateTimeKind.Unspecified);

                    TimeZoneInfo from = TimeZoneInfo.Local;

                    TimeZoneInfo to = TimeZoneInfo.FindSystemTimeZoneById(booking.IanaTimeZoneId);

                    DateTime result = TimeZoneInfo.ConvertTime(localNow, from, to);

                    booking.LocalTime = result.ToString("HH:mm").ToUpper();
                }
            }
            catch (Exception ex)
            {
                if (ex is TimeZoneNotFoundException || ex is SecurityException || ex is InvalidTimeZoneException)
                {
                    // Remove problem Time Zone ReferenceFrom running list of zones
                    if (!string.IsNullOrWhiteSpace(timeZoneId))
                    {
                        m_timeZoneIdSessionBlackList.Add(timeZoneId);
                    }
                }
            }
        }

        /// <summary>
        /// Sets IsRefreshing for the whole call. Online work needs both network access and a
        /// reachable database. Logged in, the account's bookings are fetched in one request; logged
        /// out, each listed booking is refreshed in turn. A non-null result replaces the list with
        /// the position preserved. maskErrors is passed straight to the data service.
        /// </summary>
        private async Task CheckForUpdatesAsync(bool checkForBookingDetails, bool maskErrors = true)
        {
            IsRefreshing = true;

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var isDatabaseReachable = await m_statusDataService.IsDatabaseReachableAsync();

                if (isDatabaseReachable)
                {
                    if (Settings.IsLoggedIn)
                    {
                        var bookings = await RefreshLiveBookingsAsync(checkForBookingDetails, maskErrors);

                        if (bookings != null)
                        {
                            // The alert is skipped for resume-driven refreshes and when the list
                            // has at most one booking. For example, with 1 booking the list
                            // updates silently, and with 3 the user is told first.
                            if (!m_isRefreshingBookingListFromResume && MyLiveBookings.Count > 1)
                            {
                                await m_dialogService.DisplayAlertAsync(AppResources.MyBookingsUpdateNotificationTitleAlert,
                                                                        AppResources.MyBookingsUpdateNotificationMessageAlert,
                                                                        AppResources.CancelBtnAlert);
                            }

                            IsBusy = true;

                            await OnlineUpdateMyLiveBookingsAsync(bookings);

                            IsBusy = false;
                        }
                        else if (!Settings.IsLoggedIn && m_userHasLoggedOut)
                        {
                            m_userHasLoggedOut = false;

                            await UpdateMyLiveBookingsFromCacheAsync();
                        }
                    }
                    else
                    {
                        // Set around the loop so the delete command and OnNavigatedFrom know the
                        // per-booking refresh is running.
                        m_isRefreshingManuallyAddedBookings = true;

                        var updatedBookings = await RefreshManuallyAddedBookingsAsync(MyLiveBookings, checkForBookingDetails);

                        if (updatedBookings != null)
                        {
                            if (!m_isRefreshingBookingListFromResume && MyLiveBookings.Count > 1)
                            {
                                await m_dialogService.DisplayAlertAsync(AppResources.MyBookingsUpdateNotificationTitleAlert,
                                                                        AppResources.MyBookingsUpdateNotificationMessageAlert,
                                                                        AppResources.CancelBtnAlert);
                            }

                            IsBusy = true;

                            await OnlineUpdateMyLiveBookingsAsync(updatedBookings);

                            IsBusy = false;
                        }

                        m_isRefreshingManuallyAddedBookings = false;
                    }
                }
                else
                {
                    // Assigning the current position to itself re-runs the setter. This refreshes
                    // SelectedBooking and the arrows even though no data was fetched.
                    var currentPosition = SelectedPosition;
                    SelectedPosition = currentPosition;
                }
            }
            else
            {
                var currentPosition = SelectedPosition;
                SelectedPosition = currentPosition;
            }

            IsRefreshing = false;
        }

        /// <summary>
        /// Orders the fresh bookings the same way as the cache read, refills the list, then
        /// restores the saved index only if it still fits. For example, a saved position of 2 with
        /// 4 new bookings re-runs the setter and selects the new item at 2. With 2 new bookings the
        /// setter is not re-run.
        /// </summary>
        private async Task OnlineUpdateMyLiveBookingsAsync(IEnumerable<Booking> bookings)
        {
            var savedPos = SelectedPosition;

            var orderedBookings = bookings?.OrderBy(b => b.IsTravelled).ThenBy(b => b.DepartureDate);

            await UpdateMyLiveBookingsAsync(orderedBookings);

            if (savedPos < MyLiveBookings.Count)
            {
                SelectedPosition = savedPos;
            }
        }

        /// <summary>
        /// A new token source is stored in the field before the request so OnNavigatedFrom can
        /// cancel it. On an authentication failure the token is refreshed and the request retried
        /// once with the same source. If the token refresh fails, null is returned. Exceptions
        /// other than ServiceAuthenticationException propagate to the caller.
        /// </summary>
        private async Task<IList<Booking>> RefreshLiveBookingsAsync(bool checkForBookingDetails, bool maskErrors = true)
        {
            IList<Booking> bookings = null;

            m_cancellationTokenSource = new CancellationTokenSource();

            try
            {
                bookings = await m_bookingDataService.GetBookingsAsync(checkForBookingDetails, maskErrors, m_cancellationTokenSource);
                m_cancellationTokenSource?.Dispose();
                m_cancellationTokenSource = null;
            }
            catch (ServiceAuthenticationException)
            {
                var refreshTokenOutcome = await m_identityDataService.RefreshTokenAsync();

                if (refreshTokenOutcome)
                {
                    bookings = await m_bookingDataService.GetBookingsAsync(checkForBookingDetails, maskErrors, m_cancellationTokenSource);
                    m_cancellationTokenSource?.Dispose();
                    m_cancellationTokenSource = null;
                }
            }

            return bookings;
        }

        /// <summary>
        /// Requests each booking by Id, one at a time, each with its own token source. The
        /// responses are used only to count successes. When at least one request succeeds, the
        /// ordered list is re-read from the cache. Null is returned when the input is null or no
        /// request succeeded, and the caller then leaves the list unchanged.
        /// </summary>
        private async Task<IEnumerable<Booking>> RefreshManuallyAddedBookingsAsync(IList<Booking> bookings, bool checkForBookingDetails)
        {
            IEnumerable<Booking> updatedBookings = null;

            if (bookings != null)
            {
                bool atLeastOneRefreshSuccessful = false;

                foreach (var booking in bookings)
                {
                    m_cancellationTokenSource = new CancellationTokenSource();

                    var response = await m_bookingDataService.GetBookingAsync(booking.Id.ToString(), checkForBookingDetails, true, m_cancellationTokenSource);

                    m_cancellationTokenSource?.Dispose();
                    m_cancellationTokenSource = null;

                    // One 200 response is enough. For example, with 3 bookings answering 500, 200
                    // and 404, the result is read from the cache.
                    if (response != null && response.StatusCode == HttpStatusCode.OK)
                    {
                        if (!atLeastOneRefreshSuccessful)
                        {
                            atLeastOneRefreshSuccessful = true;
                        }
                    }

                    // Checked after each request, so a stop asked for by OnNavigatedFrom lets the
                    // current request finish or cancel, then ends the loop. Results from the
                    // requests already done are still used.
                    if (m_cancelRefreshManuallyAddedBookings)
                    {
                        m_cancelRefreshManuallyAddedBookings = false;
                        break;
                    }
                }

                if (atLeastOneRefreshSuccessful)
                {
                    updatedBookings = await GetOrderedBookingsFromCacheAsync();
                }
            }

            return updatedBookings;
        }

        /// <summary>
        /// Bounds-checked lookup. Negative positions, positions at or beyond Count and any position
        /// in an empty list give null.
        /// </summary>
        private Booking GetSelectedBooking(int position)
        {
            if (position >= 0 && position < MyLiveBookings.Count)
            {
                return MyLiveBookings[position];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Fallback that opens the address in the external browser. Any failure, including a
        /// UriFormatException from building the Uri, ends in an alert rather than an exception.
        /// </summary>
        private async Task LaunchThingsToDoUrlWithExternalBrowserAsync(string thingsToDoUrl)
        {
            try
            {
                await Browser.OpenAsync(new Uri(thingsToDoUrl), BrowserLaunchMode.External);
            }
            catch (Exception ex)
            {
                await m_dialogService.DisplayAlertAsync(AppResources.OpenThingsToDoUrlTitleAlert,
                                                        AppResources.OpenThingsToDoUrlMessageAlert,
                                                        AppResources.CancelBtnAlert);
            }
        }

        /// <summary>
        /// Removes the booking from the displayed list first, then from the cached list.
        /// </summary>
        private async Task LocallyDeleteBookingAsync(Booking bookingToDelete)
        {
            MyLiveBookings.Remove(bookingToDelete);

            await UpdateCacheWithDeletedBooking(bookingToDelete);
        }

        /// <summary>
        /// Rewrites the cached "bookings" list without the deleted booking, but only if the cached
        /// list contains it. It then refreshes the dialler contact for the new selection. An empty
        /// cache clears HasManuallyAddedBookings and, when logged out, leaves for the launch page.
        /// A missing key or any other error leaves the cache untouched, although the booking has
        /// already been removed from MyLiveBookings.
        /// </summary>
        private async Task UpdateCacheWithDeletedBooking(Booking deletedBooking)
        {
            try
            {
                var bookingsFromCache = await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings");

                if (bookingsFromCache != null && bookingsFromCache.Contains(deletedBooking))
                {
                    bookingsFromCache.Remove(deletedBooking);

                    await BlobCache.UserAccount.InsertObject("bookings", bookingsFromCache);

                    await UpdateDiallerContactDetailsBasedOnSelectedBookingAsync();

                    if (bookingsFromCache.Count() == 0)
                    {
                        Settings.HasManuallyAddedBookings = false;

                        if (!Settings.IsLoggedIn)
                        {
                            await m_navigationService.NavigateAsync("../LaunchPage");
                        }
                    }
                }
            }
            catch (KeyNotFoundException) { }
            catch (Exception) { }
        }
        #endregion
    }
}
