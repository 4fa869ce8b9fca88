/*
 * Backs the full itinerary page for one booking. It receives the booking through navigation, turns
 * its itinerary products into display view models grouped by start date, and exposes commands that
 * open related pages, show dialogs and record analytics events. Initialize first shows whatever
 * itinerary the booking already holds, then asks the booking data service for newer details. Both
 * that path and the update-now command go through
 * CheckBookingStatusBeforeUpdatingItineraryDataAsync, which rebuilds the product list only when
 * the booking is neither out of sync nor suspended. IsBusy is the shared gate that most commands
 * observe, and a background update check coordinates with the update-now command through two flags
 * and a cancellation token source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using MelvaDex.CommonCode.EventData;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models;
using MelvaDex.CommonCode.Models.MyBookingDetails;
using MelvaDex.CommonCode.Services;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using MelvaDex.VelvaRex.Services;
using MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary;
using Microsoft.AppCenter.Analytics;
using Prism.AppModel;
using Prism.Commands;
using Prism.Common;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelvaDex.VelvaRex.ViewModels
{
    public class MyFullItineraryDetailsPageViewModel : ViewModelBase, IApplicationLifecycleAware
    {
        #region --- Private Constants ---

        /// <summary>
        /// Prefix for names passed to ExceptionHelper.LogException, so a logged failure reads as
        /// the class name, a dash, then the method name, e.g. "MyFullItineraryDetailsPageViewModel
        /// - Initialize".
        /// </summary>
        private const string Tag = nameof(MyFullItineraryDetailsPageViewModel) + " - ";

        /// <summary>
        /// Common start for the analytics event names below. Each constant is this prefix followed
        /// by the action, so every event raised from this page can be found by one prefix.
        /// </summary>
        private const string MyFullItineraryDetailsPageEventTag = "MyFullItineraryDetailsPage: ";

        private const string PriceSummaryMenuButtonTapped = MyFullItineraryDetailsPageEventTag + "Price summary menu button tapped";
        private const string WeatherForecastMenuButtonTapped = MyFullItineraryDetailsPageEventTag + "Weather forecast menu button tapped";
        private const string CurrencyConverterMenuButtonTapped = MyFullItineraryDetailsPageEventTag + "Currency converter menu button tapped";
        private const string TravelAdviceMenuButtonTapped = MyFullItineraryDetailsPageEventTag + "Documents and advice menu button tapped";
        private const string MyNotesMenuButtonTapped = MyFullItineraryDetailsPageEventTag + "My notes menu button tapped";
        private const string ShareBookingMenuButtonTapped = MyFullItineraryDetailsPageEventTag + "Share booking menu button tapped";

        /// <summary>
        /// Event for the update command, always sent with a Status entry that says which outcome
        /// occurred, plus the booking reference and login Id.
        /// </summary>
        private const string RedUpdateNowButtonTapped = MyFullItineraryDetailsPageEventTag + "Red update now button tapped";

        private const string FlightCheckInButtonTapped = MyFullItineraryDetailsPageEventTag + "Flight check in button tapped";
        private const string FlightCheckinProceedButtonTapped = MyFullItineraryDetailsPageEventTag + "Flight check in proceeded";
        private const string FlightCheckinCancelButtonTapped = MyFullItineraryDetailsPageEventTag + "Flight check in cancelled";
        private const string FlightLoyaltyInfoButtonTapped = MyFullItineraryDetailsPageEventTag + "Flight loyalty info button tapped";

        private const string TransferVoucherButtonTapped = MyFullItineraryDetailsPageEventTag + "Transfer voucher button tapped";
        private const string ExcursionVoucherButtonTapped = MyFullItineraryDetailsPageEventTag + "Excursion voucher button tapped";
        private const string GreenFeeVoucherButtonTapped = MyFullItineraryDetailsPageEventTag + "Green fee voucher button tapped";

        private const string TourDetailsButtonTapped = MyFullItineraryDetailsPageEventTag + "Tour details button tapped";
        private const string TourVoucherButtonTapped = MyFullItineraryDetailsPageEventTag + "Tour voucher button tapped";

        private const string HotelDetailsButtonTapped = MyFullItineraryDetailsPageEventTag + "Hotel details button tapped";
        private const string CarHiredDetailsButtonTapped = MyFullItineraryDetailsPageEventTag + "Car hire details button tapped";

        #region -- Analytics constants --

        /// <summary>
        /// Fixed property keys used in the flight check-in event dictionaries, so the airline
        /// locator and airline name appear under the same names in every event.
        /// </summary>
        private const string AirlineLocatorKey = "AirlineLocator";
        private const string AirlineNameKey = "AirlineName";

        #endregion

        private const string CheckInUrlKey = "CheckInUrlKey"; 
        /// <summary>
        /// Base address for the airline check-in link. LaunchCheckInUrlWithExternalBrowserAsync
        /// appends the segment's airline code directly with no separator, so the value has to end
        /// with a slash.
        /// </summary>
        private const string DafCheckInUrl = "https://www.travelagency.example/checkin/";
        /// <summary>
        /// Parsed as a number and compared with DeviceInfo.VersionString in Initialize to set
        /// IsAndroidPAndAbove.
        /// </summary>
        private const string AndroidPVersion = "9";

        #endregion

        #region --- Private Variables ---

        private readonly IStatusDataService m_statusDataService;
        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_dialogService;
        private readonly IBookingDataService m_bookingDataService;
        private readonly IAppDataHelper m_appDataHelper;
        private readonly ILocalNotificationService m_localNotificationService;
        private readonly IItineraryProductsExtractorService m_itineraryProductsExtractorService;

        /// <summary>
        /// Booking passed in under the "myBooking" navigation key. Every loader and command reads
        /// it, and the booking data service is handed this same instance when fetching updates.
        /// </summary>
        private Booking m_myBooking;
        /// <summary>
        /// Holds a value only while CheckForUpdatedItineraryDataAsync awaits the service.
        /// OnNavigatedFrom cancels it and Destroy disposes it.
        /// </summary>
        private CancellationTokenSource m_cancellationTokenSource;

        /// <summary>
        /// The products extractor service fills both lists, and only the sorted one drives the
        /// display. Both are cleared and reused on each reload rather than replaced.
        /// </summary>
        private List<IItineraryProduct> m_itineraryProducts;
        private List<IItineraryProduct> m_sortedItineraryProducts;
        /// <summary>
        /// Ready vouchers gathered while the display list is built, for hotels, tours, cars,
        /// excursions, transfers and green fees. The whole list is handed to the excursion voucher
        /// page.
        /// </summary>
        private List<ItineraryVoucher> m_myItineraryVouchers;

        /// <summary>
        /// Copy of the booking Id taken in SetItineraryMetaDataAsync and passed to the excursion
        /// voucher page. It stays zero until that method has run.
        /// </summary>
        private long m_bookingNodeId;

        /// <summary>
        /// These two flags let the update-now command and the background check share one request.
        /// While the first is true, the command only sets the second and leaves IsBusy on. The
        /// background check clears both when it finishes.
        /// </summary>
        private bool m_isCheckingForUpdatesInBackground;
        private bool m_userTriggeredUpdateDuringBackgroundCheck;

        private bool m_IsAndroidPAndAbove;
        private bool m_IsOnAndroidPlatform;

        private string m_menuItemsGridHeight;

        private ObservableCollection<ItineraryProductViewModelBase> m_orderedItineraryProducts;
        private ObservableCollection<ItineraryProductGroupViewModel> m_orderedItineraryProductGroups;

        private bool m_isBookingOutOfSync = false;
        private bool m_isBookingSuspended = false;
        private bool m_isBookingUnavailable = false;

        private string m_shortBookingRef;
        private string m_bookingImageUri;
        private string m_lastUpdatedDescription;
        private bool m_isItineraryUpToDate;

        private string m_priceSummaryTitle;
        private string m_weatherForecastTitle;
        private string m_currencyConverterTitle;
        private string m_travelAdviceTitle;
        private string m_googleTranslateTitle;
        private string m_myNotesTitle;
        private string m_shareBookingTitle;
        private string m_ContactUsTitle;

        private string m_cachedItineraryOnViewWarningMessage;
        private bool m_showCacheditineraryOnViewWarningMessage;

        private bool m_isScrollingDown;

        #region -- Command variables --

        private DelegateCommand m_UpdateItineraryCommand;
        private DelegateCommand m_weatherForecastCommand;
        private DelegateCommand m_currencyConverterCommand;
        private DelegateCommand m_travelAdviceCommand;
        private DelegateCommand m_myNotesCommand;
        private DelegateCommand m_shareBookingCommand;

        private DelegateCommand<ItineraryProductViewModelBase> m_flightCheckInCommand;
        private DelegateCommand<ItineraryProductViewModelBase> m_flightLoyaltyInfoCommand;

        private DelegateCommand<ItineraryProductViewModelBase> m_hotelDetailsCommand;

        private DelegateCommand<ItineraryProductViewModelBase> m_tourDetailsCommand;
        private DelegateCommand<ItineraryProductViewModelBase> m_excursionVoucherCommand;

        private DelegateCommand<ItineraryProductViewModelBase> m_carHireDetailsCommand;

        #endregion --- Command variables ---

        #endregion

        #region --- Public properties ---

        /// <summary>
        /// Guards Initialize, so a repeated call from navigation does not reload the booking or run
        /// the server update again.
        /// </summary>
        private bool HasInitialized { get; set; }

        /// <summary>
        /// Both stay false outside Android and are set only once, in Initialize.
        /// </summary>
        public bool IsAndroidPAndAbove { get { return m_IsAndroidPAndAbove; } set { SetProperty(ref m_IsAndroidPAndAbove, value); } }
        public bool IsOnAndroidPlatform { get { return m_IsOnAndroidPlatform; } set { SetProperty(ref m_IsOnAndroidPlatform, value); } }

        public string MenuItemsGridHeight { get { return m_menuItemsGridHeight; } set { SetProperty(ref m_menuItemsGridHeight, value); } }

        public ObservableCollection<ItineraryProductViewModelBase> OrderedItineraryProducts { get { return m_orderedItineraryProducts; } set { SetProperty(ref m_orderedItineraryProducts, value); } }
        public ObservableCollection<ItineraryProductGroupViewModel> OrderedItineraryProductGroups { get { return m_orderedItineraryProductGroups; } set { SetProperty(ref m_orderedItineraryProductGroups, value); } }

        public bool IsBookingOutOfSync { get { return m_isBookingOutOfSync; } set { SetProperty(ref m_isBookingOutOfSync, value); } }

        public bool IsBookingSuspended { get { return m_isBookingSuspended; } set { SetProperty(ref m_isBookingSuspended, value); } }

        /// <summary>
        /// Computed from the two flags and has no setter. Code that changes either flag must raise
        /// change notification for this name itself, as Initialize and
        /// CheckBookingStatusBeforeUpdatingItineraryDataAsync do.
        /// </summary>
        public bool IsBookingUnavailable
        {
            get
            {
                m_isBookingUnavailable = IsBookingOutOfSync || IsBookingSuspended;
                return m_isBookingUnavailable;
            }
        }

        public string ShortBookingRef { get { return m_shortBookingRef; } set { SetProperty(ref m_shortBookingRef, value); } }
        public string BookingImageUri { get { return m_bookingImageUri; } set { SetProperty(ref m_bookingImageUri, value); } }
        public string LastUpdatedDescription { get { return m_lastUpdatedDescription; } set { SetProperty(ref m_lastUpdatedDescription, value); } }
        public bool IsItineraryUpToDate { get { return m_isItineraryUpToDate; } set { SetProperty(ref m_isItineraryUpToDate, value); } }

        public string PriceSummaryTitle { get { return m_priceSummaryTitle; } set { SetProperty(ref m_priceSummaryTitle, value); } }
        public string WeatherForecastTitle { get { return m_weatherForecastTitle; } set { SetProperty(ref m_weatherForecastTitle, value); } }
        public string CurrencyConverterTitle { get { return m_currencyConverterTitle; } set { SetProperty(ref m_currencyConverterTitle, value); } }
        public string TravelAdviceTitle { get { return m_travelAdviceTitle; } set { SetProperty(ref m_travelAdviceTitle, value); } }
        public string GoogleTranslateTitle { get { return m_googleTranslateTitle; } set { SetProperty(ref m_googleTranslateTitle, value); } }
        public string MyNotesTitle { get { return m_myNotesTitle; } set { SetProperty(ref m_myNotesTitle, value); } }
        public string ShareBookingTitle { get { return m_shareBookingTitle; } set { SetProperty(ref m_shareBookingTitle, value); } }
        public string ContactUsTitle { get { return m_ContactUsTitle; } set { SetProperty(ref m_ContactUsTitle, value); } }

        public string CachedItineraryOnViewWarningMessage { get { return m_cachedItineraryOnViewWarningMessage; } set { SetProperty(ref m_cachedItineraryOnViewWarningMessage, value); } }
        /// <summary>
        /// True only when there are products to show and the booking is unavailable. An out-of-sync
        /// booking with cached products shows the warning, but a null list does not, because
        /// null?.Count &gt; 0 is false. The value is computed, so it is raised again by hand after
        /// the flags or the product list change.
        /// </summary>
        public bool ShowCacheditineraryOnViewWarningMessage
        {
            get
            {
                m_showCacheditineraryOnViewWarningMessage = (OrderedItineraryProducts?.Count > 0) && IsBookingUnavailable;
                return m_showCacheditineraryOnViewWarningMessage;
            }
        }

        public bool IsScrollingDown { get { return m_isScrollingDown; } set { SetProperty(ref m_isScrollingDown, value); } }

        #endregion

        #region --- Public Constructor ---

        /// <summary>
        /// The product lists and bindable collections are created empty here, so later loads can
        /// Clear and refill them in place. The collections keep their identity, which lets the page
        /// see adds and clears without rebinding.
        /// </summary>
        public MyFullItineraryDetailsPageViewModel(IStatusDataService statusDataService,
                                              INavigationService navigationService,
                                              IPageDialogService dialogService,
                                              IBookingDataService bookingDataService,
                                              IAppDataHelper appDataHelper,
                                              ILocalNotificationService localNotificationService,
                                              IItineraryProductsExtractorService itineraryProductsExtractorService) : base(navigationService, dialogService)
        {
            #region --- Variable Assignments ---

            m_statusDataService = statusDataService;
            m_navigationService = navigationService;
            m_dialogService = dialogService;
            m_bookingDataService = bookingDataService;
            m_appDataHelper = appDataHelper;
            m_localNotificationService = localNotificationService;
            m_itineraryProductsExtractorService = itineraryProductsExtractorService;

            m_itineraryProducts = new List<IItineraryProduct>();
            m_sortedItineraryProducts = new List<IItineraryProduct>();

            m_myItineraryVouchers = new List<ItineraryVoucher>();

            #endregion
            OrderedItineraryProducts = new ObservableCollection<ItineraryProductViewModelBase>();
            OrderedItineraryProductGroups = new ObservableCollection<ItineraryProductGroupViewModel>();

            m_localNotificationService.LocalNotificationTapped += OnLocalNotificationTapped;
        }

        #endregion

        #region --- Public Methods ---

        /// <summary>
        /// Called through IApplicationLifecycleAware when the app returns to the foreground. It
        /// clears the up-to-date flag so the page stops showing the itinerary as current after time
        /// in the background.
        /// </summary>
        public void OnResume()
        {
            IsItineraryUpToDate = false;
        }

        public void OnSleep()
        {
        }

        #endregion

        #region --- Overridden Methods ---

        /// <summary>
        /// Declared async void, so Prism does not await it and navigation continues past the first
        /// await. Exceptions raised after that point do not reach the caller. The order is:
        /// platform flags, menu titles, booking flags, stored itinerary, then a server refresh.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            if (HasInitialized)
                return;

            HasInitialized = true;

            // On Android the device version string is parsed as a number. For example, "10" gives
            // 10 >= 9, which is true. A dotted version such as "8.1.0" cannot be parsed by
            // double.Parse, so the catch treats the device as new enough and logs the exception.
            // Parsing also depends on the current culture's number format.
            if (Device.RuntimePlatform == Device.Android)
            {
                IsOnAndroidPlatform = true;

                try
                {
                    IsAndroidPAndAbove = (double.Parse(DeviceInfo.VersionString) >= double.Parse(AndroidPVersion));
                }
                catch (Exception ex)
                {
                    IsAndroidPAndAbove = true;
                    ExceptionHelper.LogException(Tag + nameof(Initialize), ex);
                }
            }

            // Each menu label is formatted with Environment.NewLine as argument {0}, so any {0} in
            // the resource text becomes a line break in the title.
            WeatherForecastTitle = string.Format(AppResources.WeatherForecastMenuTitleLabel, Environment.NewLine);
            CurrencyConverterTitle = string.Format(AppResources.CurrencyConverterMenuTitleLabel, Environment.NewLine);
            TravelAdviceTitle = string.Format(AppResources.DocumentsAndAdviceMenuTitleLabel, Environment.NewLine);
            GoogleTranslateTitle = string.Format(AppResources.GoogleTranslateMenuTitleLabel, Environment.NewLine);
            ContactUsTitle = string.Format(AppResources.ContactUsMenuTitleLabel, Environment.NewLine);
            CachedItineraryOnViewWarningMessage = string.Format(AppResources.CachedItineraryOnViewWarningMessageLabel, Environment.NewLine);

            // Without a "myBooking" entry, or with a null value, no data is loaded and no server
            // request is made. base.Initialize still runs.
            if (parameters.ContainsKey("myBooking"))
            {
                m_myBooking = (Booking)parameters["myBooking"];

                if (m_myBooking != null)
                {
                    // Setting IsBusy disables the commands that observe it while the stored
                    // itinerary is turned into display items.
                    IsBusy = true;

                    // The flags are copied before any loading, so the unavailable state and the
                    // cached warning reflect the stored booking from the start. The two computed
                    // properties have no setters, so they are raised by hand.
                    IsBookingOutOfSync = m_myBooking.IsOutOfSync;
                    IsBookingSuspended = m_myBooking.IsBookingSuspended;
                    RaisePropertyChanged(nameof(IsBookingUnavailable));

                    RaisePropertyChanged(nameof(ShowCacheditineraryOnViewWarningMessage));

                    // When details exist and are not marked suspended, the stored itinerary
                    // becomes display items. Otherwise only the header data is set and the product
                    // list stays empty.
                    if (m_myBooking.BookingDetails != null && !m_myBooking.BookingDetails.AreNewDetailsSuspended)
                    {
                        await UpdateItineraryDataAsync();
                    }
                    else
                    {
                        await SetItineraryMetaDataAsync();
                    }

                    // Cleared once the stored data is shown. ForegroundUpdateOfBookingDetailsAsync
                    // sets it again for the duration of the server request.
                    IsBusy = false;

                    if (m_myBooking.BookingDetails != null)
                    {
                        string appVersionName = m_appDataHelper.GetApplicationVersionName();

                        if (m_myBooking.BookingDetails.CurrentAppVersion != appVersionName)
                        {
                            await ForegroundUpdateOfBookingDetailsAsync();
                        }
                        else
                        {
                            await ForegroundUpdateOfBookingDetailsAsync();
                        }
                    }
                    else
                    {
                        await ForegroundUpdateOfBookingDetailsAsync();
                    }
                }
            }

            // Runs only after every await above has completed, so the base class is called after
            // the first load and the server refresh are done.
            base.Initialize(parameters);
        }

        /// <summary>
        /// Leaving the page while a background check awaits the server cancels that request through
        /// the shared token source. The null-conditional covers the case where the check has
        /// already disposed and cleared the source.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            if (m_isCheckingForUpdatesInBackground)
            {
                m_cancellationTokenSource?.Cancel();
            }
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Disposes a token source still held by an unfinished background check. When no check is
        /// running the field is null and nothing happens.
        /// </summary>
        public override void Destroy()
        {
            m_cancellationTokenSource?.Dispose();
            base.Destroy();
        }

        #endregion

        #region --- Public Commands ---

        #region -- UpdateItineraryCommand --

        /// <summary>
        /// Created on first access and cached. ObservesProperty re-evaluates CanExecute whenever
        /// IsBusy changes, so the update button is disabled during any load.
        /// </summary>
        public DelegateCommand UpdateItineraryCommand
        {
            get
            {
                return m_UpdateItineraryCommand ??
                    (m_UpdateItineraryCommand = new DelegateCommand(ExecuteUpdateItineraryCommand, CanExecuteUpdateItineraryCommand)).ObservesProperty(() => IsBusy);
            }
        }

        private bool CanExecuteUpdateItineraryCommand()
        {
            return !IsBusy;
        }

        /// <summary>
        /// When offline, shows an alert. When a background check is already running, it only
        /// records the request. Otherwise it asks the booking data service for new details and,
        /// when an update is reported, re-checks the booking status and rebuilds the itinerary. An
        /// unreachable database falls through to clearing IsBusy with no message.
        /// </summary>
        private async void ExecuteUpdateItineraryCommand()
        {
            IsBusy = true;

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (await m_statusDataService.IsDatabaseReachableAsync())
                {
                    // The return skips the IsBusy reset at the end, so commands stay disabled
                    // until CheckForUpdatedItineraryDataAsync finishes. That method clears IsBusy
                    // itself, either after reloading an update or after finding none.
                    if (m_isCheckingForUpdatesInBackground)
                    {
                        m_userTriggeredUpdateDuringBackgroundCheck = true;

                        IsBusy = true;

                        Analytics.TrackEvent(RedUpdateNowButtonTapped, new Dictionary<string, string> { { "Status", "User triggered update during background check" }, { "BookingRef", ShortBookingRef }, { "LoginId", Settings.LoginId.ToString() } });

                        return;
                    }

                    // The service is given the booking object itself, and
                    // CheckBookingStatusBeforeUpdatingItineraryDataAsync then reads the status
                    // flags back from m_myBooking. A false result is recorded as a failure, and
                    // the page keeps what it already shows.
                    bool updateAvailable = await m_bookingDataService.GetUpdatedBookingDetailsAsync(m_myBooking);

                    if (updateAvailable)
                    {
                        await CheckBookingStatusBeforeUpdatingItineraryDataAsync();

                        Analytics.TrackEvent(RedUpdateNowButtonTapped, new Dictionary<string, string> { { "Status", "Success - Updated booking details retreived from server" }, { "BookingRef", ShortBookingRef }, { "LoginId", Settings.LoginId.ToString() } });
                    }
                    else
                    {
                        Analytics.TrackEvent(RedUpdateNowButtonTapped, new Dictionary<string, string> { { "Status", "Failed - Updated booking details not retreived from server" }, { "BookingRef", ShortBookingRef }, { "LoginId", Settings.LoginId.ToString() } });
                    }
                }
            }
            else
            {
                await m_dialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert, AppResources.NoNetworkConnectionMessageAlert, AppResources.CancelBtnAlert);
            }

            IsBusy = false;
        }

        #endregion --- UpdateItineraryCommand ---

        #region -- WeatherForecastCommand --

        /// <summary>
        /// Uses the same lazy pattern as UpdateItineraryCommand. The IsBusy check inside Execute
        /// repeats the CanExecute gate for callers that invoke Execute directly.
        /// </summary>
        public DelegateCommand WeatherForecastCommand
        {
            get
            {
                return m_weatherForecastCommand ??
                    (m_weatherForecastCommand = new DelegateCommand(ExecuteWeatherForecastCommand, CanExecuteWeatherForecastCommand)).ObservesProperty(() => IsBusy);
            }
        }

        private bool CanExecuteWeatherForecastCommand()
        {
            return !IsBusy;
        }

        private async void ExecuteWeatherForecastCommand()
        {
            if (!IsBusy)
            {
                Analytics.TrackEvent(WeatherForecastMenuButtonTapped, new Dictionary<string, string> { { "BookingRef", ShortBookingRef }, { "LoginId", Settings.LoginId.ToString() } });

                NavigationParameters navigationParameters = new NavigationParameters();
                // The weather page gets only the booking Id. The currency, notes and travel advice
                // pages receive the whole Booking under their own keys ("booking" or "myBooking"),
                // and each key must match what the target page reads.
                navigationParameters.Add("bookingId", m_myBooking.Id);

                await m_navigationService.NavigateAsync("MyWeatherForecastPage", navigationParameters);
            }
        }

        #endregion --- WeatherForecastCommand ---

        #region -- CurrencyConverterCommand --

        public DelegateCommand CurrencyConverterCommand
        {
            get
            {
                return m_currencyConverterCommand ??
                    (m_currencyConverterCommand = new DelegateCommand(ExecuteCurrencyConverterCommand, CanExecuteCurrencyConverterCommand)).ObservesProperty(() => IsBusy);
            }
        }

        private bool CanExecuteCurrencyConverterCommand()
        {
            return !IsBusy;
        }

        private async void ExecuteCurrencyConverterCommand()
        {
            if (!IsBusy)
            {
                Analytics.TrackEvent(CurrencyConverterMenuButtonTapped, new Dictionary<string, string> { { "BookingRef", ShortBookingRef }, { "LoginId", Settings.LoginId.ToString() } });

                NavigationParameters navigationParameters = new NavigationParameters();
                navigationParameters.Add("booking", m_myBooking);

                await m_navigationService.NavigateAsync("CurrencyRatesPage", navigationParameters);
            }
        }

        #endregion --- CurrencyConverterCommand ---

        #region -- TravelAdviceCommand --

        public DelegateCommand TravelAdviceCommand
        {
            get
            {
                return m_travelAdviceCommand ??
                    (m_travelAdviceCommand = new DelegateCommand(ExecuteTravelAdviceCommand, CanExecuteTravelAdviceCommand)).ObservesProperty(() => IsBusy);
            }
        }

        private bool CanExecuteTravelAdviceCommand()
        {
            return !IsBusy;
        }

        private async void ExecuteTravelAdviceCommand()
        {
            if (!IsBusy)
            {
                Analytics.TrackEvent(TravelAdviceMenuButtonTapped, new Dictionary<string, string> { { "BookingRef", ShortBookingRef }, { "LoginId", Settings.LoginId.ToString() } });

                NavigationParameters navigationParameters = new NavigationParameters();
                navigationParameters.Add("myBooking", m_myBooking);

                await m_navigationService.NavigateAsync("TravelAdvicePage", navigationParameters);
            }
        }

        #endregion --- TravelAdviceCommand ---

        #region -- MyNotesCommand --

        public DelegateCommand MyNotesCommand
        {
            get
            {
                return m_myNotesCommand ??
                    (m_myNotesCommand = new DelegateCommand(ExecuteMyNotesCommand, CanExecuteMyNotesCommand)).ObservesProperty(() => IsBusy);
            }
        }

        private bool CanExecuteMyNotesCommand()
        {
            return !IsBusy;
        }

        private async void ExecuteMyNotesCommand()
        {
            if (!IsBusy)
            {
                Analytics.TrackEvent(MyNotesMenuButtonTapped, new Dictionary<string, string> { { "BookingRef", ShortBookingRef }, { "LoginId", Settings.LoginId.ToString() } });

                NavigationParameters navigationParameters = new NavigationParameters();
                navigationParameters.Add("booking", m_myBooking);

                await m_navigationService.NavigateAsync("MyNotesPage", navigationParameters);
            }
        }

        #endregion --- MyNotesCommand ---

        #region -- ShareBookingCommand --

        public DelegateCommand ShareBookingCommand
        {
            get
            {
                return m_shareBookingCommand ??
                    (m_shareBookingCommand = new DelegateCommand(ExecuteShareBookingCommand, CanExecuteShareBookingCommand)).ObservesProperty(() => IsBusy);
            }
        }

        private bool CanExecuteShareBookingCommand()
        {
            return !IsBusy;
        }

        /// <summary>
        /// An unavailable booking, out of sync or suspended, is refused before the summary is
        /// looked at. Otherwise the share page opens only when the booking details carry a Summary;
        /// a missing booking, missing details or missing summary all lead to the not-shareable
        /// alert.
        /// </summary>
        private async void ExecuteShareBookingCommand()
        {
            if (!IsBusy)
            {
                if (IsBookingUnavailable)
                {
                    await m_dialogService.DisplayAlertAsync(AppResources.DocumentationUnavailableTitleAlert, AppResources.BookingUnavailableShareItineraryMessageLabel, AppResources.CancelBtnAlert);
                    return;
                }

                Summary bookingSummary = m_myBooking?.BookingDetails?.Summary;

                if (bookingSummary != null)
                {
                    Analytics.TrackEvent(ShareBookingMenuButtonTapped, new Dictionary<string, string> { { "BookingRef", ShortBookingRef }, { "LoginId", Settings.LoginId.ToString() } });

                    NavigationParameters navigationParameters = new NavigationParameters();

                    navigationParameters.Add("bookingSummary", bookingSummary);

                    await m_navigationService.NavigateAsync("ShareBookingPage", navigationParameters);
                }
                else
                {
                    await m_dialogService.DisplayAlertAsync(AppResources.BookingNotShareableTitleAlert, AppResources.BookingNotShareableMessageAlert, AppResources.CancelBtnAlert);
                }
            }
        }

        #endregion --- ShareBookingCommand ---

        #region -- FlightCheckInCommand --

        public DelegateCommand<ItineraryProductViewModelBase> FlightCheckInCommand
        {
            get
            {
                return m_flightCheckInCommand ??
                    (m_flightCheckInCommand = new DelegateCommand<ItineraryProductViewModelBase>(ExecuteFlightCheckInCommand, CanExecuteFlightCheckInCommand)).ObservesProperty(() => IsBusy);
            }
        }

        private bool CanExecuteFlightCheckInCommand(ItineraryProductViewModelBase parameter)
        {
            return !IsBusy;
        }

        /// <summary>
        /// Only FlightInfoViewModel items are handled; any other parameter, including null, does
        /// nothing. The displayed segment decides the outcome. With online check-in allowed and an
        /// airline locator, the check-in page opens. With check-in allowed but no locator, a
        /// pending alert is shown. With check-in not allowed, the airline name and locator are
        /// shown so the traveller can check in with the airline directly.
        /// </summary>
        private async void ExecuteFlightCheckInCommand(ItineraryProductViewModelBase parameter)
        {
            if (parameter is FlightInfoViewModel)
            {
                FlightInfoViewModel currentflightInfoViewModel = parameter as FlightInfoViewModel;
                if (currentflightInfoViewModel.MyDisplaySegment.CanOnlineCheckin)
                {
                    // The status text is chosen separately from the branch below, and only the two
                    // outcomes of the locator test can produce it.
                    string analyticsEventStatus = "Airline reference is pending";

                    if (!string.IsNullOrWhiteSpace(currentflightInfoViewModel.MyDisplaySegment.AirlineLocator))
                    {
                        analyticsEventStatus = "Online check-in is available";
                    }

                    if (string.IsNullOrWhiteSpace(currentflightInfoViewModel.MyDisplaySegment.AirlineLocator))
                    {
                        Analytics.TrackEvent(FlightCheckInButtonTapped, new Dictionary<string, string> { { "Status", analyticsEventStatus }, { "BookingRef", ShortBookingRef }, { "LoginId", Settings.LoginId.ToString() } });

                        string pendingMessage = string.Format(AppResources.OnlineCheckInPendingMessageAlert, currentflightInfoViewModel.MyDisplaySegment.AirlineName);

                        // The intro text, two {0} markers and the pending text are joined first,
                        // then formatted with Environment.NewLine. The result is the intro, a
                        // blank line, then the pending message. The airline name was already
                        // placed into the pending text by the previous Format.
                        string actionErrorMessage = string.Format(AppResources.OnlineCheckInIntroMessageAlert + "{0}{0}" + pendingMessage, Environment.NewLine);

                        await m_dialogService.DisplayAlertAsync(AppResources.OnlineCheckInTitleAlert, actionErrorMessage, AppResources.CancelBtnAlert);
                    }
                    else
                    {
                        Analytics.TrackEvent(FlightCheckInButtonTapped, new Dictionary<string, string> { { "Status", analyticsEventStatus }, { AirlineLocatorKey, currentflightInfoViewModel.MyDisplaySegment.AirlineLocator },
                                                                                                            { AirlineNameKey, currentflightInfoViewModel.MyDisplaySegment.AirlineName }, { "BookingRef", ShortBookingRef }, { "LoginId", Settings.LoginId.ToString() } });

                        NavigationParameters navigationParameters = new NavigationParameters();

                        navigationParameters.Add("flightInfoViewModel", currentflightInfoViewModel);

                        // The third argument asks Prism for modal navigation, unlike the other
                        // pages opened from here.
                        await m_navigationService.NavigateAsync("FlightCheckInPage", navigationParameters, true);
                    }
                }
                else
                {
                    Analytics.TrackEvent(FlightCheckInButtonTapped, new Dictionary<string, string> { { "Status", "Online check-in is not available for the airline" }, { AirlineLocatorKey, currentflightInfoViewModel.MyDisplaySegment.AirlineLocator },
                                                                                                        { AirlineNameKey, currentflightInfoViewModel.MyDisplaySegment.AirlineName }, { "BookingRef", ShortBookingRef }, { "LoginId", Settings.LoginId.ToString() } });

                    // The inner Format places the airline name and locator into the
                    // booking-reference text as {0} and {1}. The outer Format turns the two {0}
                    // markers into line breaks before the no-online-check-in footer.
                    var notApplicableMessage = string.Format(string.Format(AppResources.CheckInAirlineBookingRefMessageAlert, currentflightInfoViewModel.MyDisplaySegment.AirlineName, currentflightInfoViewModel.MyDisplaySegment.AirlineLocator) + "{0}{0}" + AppResources.NoOnlineCheckInFooterMessageAlert, Environment.NewLine);

                    await m_dialogService.DisplayAlertAsync(AppResources.CheckInTitleAlert, notApplicableMessage, AppResources.CancelBtnAlert);
                }
            }
        }

        #endregion --- FlightCheckInCommand ---

        #region -- FlightLoyaltyInfoCommand --

        /// <summary>
        /// Not tied to IsBusy: CanExecute always returns true and nothing is observed, so the
        /// loyalty dialog can open during a load. The tour details and excursion voucher commands
        /// follow the same pattern.
        /// </summary>
        public DelegateCommand<ItineraryProductViewModelBase> FlightLoyaltyInfoCommand
        {
            get
            {
                return m_flightLoyaltyInfoCommand ??
                    (m_flightLoyaltyInfoCommand = new DelegateCommand<ItineraryProductViewModelBase>(ExecuteFlightLoyaltyInfoCommand, CanExecuteFlightLoyaltyInfoCommand));
            }
        }

        private bool CanExecuteFlightLoyaltyInfoCommand(ItineraryProductViewModelBase parameter)
        {
            return true;
        }

        /// <summary>
        /// The item's underlying product must be a FlightInfo. Its LoyaltyCardsInfo text becomes
        /// the alert message.
        /// </summary>
        private async void ExecuteFlightLoyaltyInfoCommand(ItineraryProductViewModelBase parameter)
        {
            if (parameter is FlightInfoViewModel)
            {
                FlightInfo currentFlightInfo = ((parameter as FlightInfoViewModel)?.ItineraryProduct as FlightInfo);
                if (currentFlightInfo != null)
                {
                    Analytics.TrackEvent(FlightLoyaltyInfoButtonTapped, new Dictionary<string, string> { { "BookingRef", ShortBookingRef }, { "LoginId", Settings.LoginId.ToString() } });

                    await m_dialogService.DisplayAlertAsync(AppResources.AirlineLoyaltyCardsTitleAlert, currentFlightInfo.LoyaltyCardsInfo, AppResources.CancelBtnAlert);
                }
            }
        }

        #endregion --- FlightLoyaltyInfoCommand ---

        #region -- HotelDetailsCommand --

        public DelegateCommand<ItineraryProductViewModelBase> HotelDetailsCommand
        {
            get
            {
                return m_hotelDetailsCommand ??
                    (m_hotelDetailsCommand = new DelegateCommand<ItineraryProductViewModelBase>(ExecuteHotelDetailsCommand, CanExecuteHotelDetailsCommand)).ObservesProperty(() => IsBusy);
            }
        }

        private bool CanExecuteHotelDetailsCommand(ItineraryProductViewModelBase parameter)
        {
            return !IsBusy;
        }

        /// <summary>
        /// Passes both the tapped hotel item, which carries the room it displays, and the whole
        /// booking to the hotel details page.
        /// </summary>
        private async void ExecuteHotelDetailsCommand(ItineraryProductViewModelBase parameter)
        {
            if (parameter is HotelStartViewModel)
            {
                Analytics.TrackEvent(HotelDetailsButtonTapped, new Dictionary<string, string> { { "BookingRef", ShortBookingRef }, { "LoginId", Settings.LoginId.ToString() } });


                HotelStartViewModel myHotelStartViewModel = parameter as HotelStartViewModel;
                NavigationParameters navigationParameters = new NavigationParameters();
                navigationParameters.Add("hotelStartViewModel", myHotelStartViewModel);
                navigationParameters.Add("booking", m_myBooking);

                await m_navigationService.NavigateAsync("HotelDetailsPage", navigationParameters);

            }
        }

        #endregion --- HotelDetailsCommand ---

        #region -- TourDetailsCommand --

        public DelegateCommand<ItineraryProductViewModelBase> TourDetailsCommand
        {
            get
            {
                return m_tourDetailsCommand ??
                    (m_tourDetailsCommand = new DelegateCommand<ItineraryProductViewModelBase>(ExecuteTourDetailsCommand, CanExecuteTourDetailsCommand));
            }
        }

        private bool CanExecuteTourDetailsCommand(ItineraryProductViewModelBase parameter)
        {
            return true;
        }

        /// <summary>
        /// Dispatches on the underlying product type rather than the view model type. A null
        /// parameter fails the null-conditional type test and is ignored.
        /// </summary>
        private async void ExecuteTourDetailsCommand(ItineraryProductViewModelBase parameter)
        {
            if (parameter?.ItineraryProduct is TourStart)
            {
                Analytics.TrackEvent(TourDetailsButtonTapped, new Dictionary<string, string> { { "BookingRef", ShortBookingRef }, { "LoginId", Settings.LoginId.ToString() } });

                var myTourStartProduct = parameter.ItineraryProduct as TourStart;
                NavigationParameters navigationParameters = new NavigationParameters();
                navigationParameters.Add("tourStartProduct", myTourStartProduct);
                navigationParameters.Add("booking", m_myBooking);

                await m_navigationService.NavigateAsync("FullTourItineraryPage", navigationParameters);
            }
        }

        #endregion --- TourDetailsCommand ---

        #region -- ExcursionVoucherCommand --

        public DelegateCommand<ItineraryProductViewModelBase> ExcursionVoucherCommand
        {
            get
            {
                return m_excursionVoucherCommand ??
                    (m_excursionVoucherCommand = new DelegateCommand<ItineraryProductViewModelBase>(ExecuteExcursionVoucherCommand, CanExecuteExcursionVoucherCommand));
            }
        }

        private bool CanExecuteExcursionVoucherCommand(ItineraryProductViewModelBase parameter)
        {
            return true;
        }

        /// <summary>
        /// When the voucher is not ready, an alert is shown instead of navigating. If the booking
        /// status has a Vouchers value, it is appended directly to the due-date text; otherwise the
        /// generic not-ready text is used. The chosen text is also sent as the analytics status.
        /// </summary>
        private async void ExecuteExcursionVoucherCommand(ItineraryProductViewModelBase parameter)
        {
            if (parameter?.ItineraryProduct is Excursion)
            {
                Excursion myExcursionProduct = parameter.ItineraryProduct as Excursion;

                if (!myExcursionProduct.VoucherReady)
                {
                    string voucherAvailableMessage = string.Empty;

                    if (!string.IsNullOrWhiteSpace(myExcursionProduct.BookingStatus?.Vouchers))
                    {
                        voucherAvailableMessage = AppResources.VoucherNotReadyDueDateMessageAlert + myExcursionProduct.BookingStatus.Vouchers;
                    }
                    else
                    {
                        voucherAvailableMessage = AppResources.VoucherNotReadyMessageAlert;
                    }

                    Analytics.TrackEvent(ExcursionVoucherButtonTapped, new Dictionary<string, string> { { "Status", "Voucher not ready yet: " + voucherAvailableMessage }, { "BookingRef", ShortBookingRef }, { "LoginId", Settings.LoginId.ToString() } });

                    await m_dialogService.DisplayAlertAsync(AppResources.VoucherNotReadyTitleAlert, voucherAvailableMessage, AppResources.CancelBtnAlert);
                }
                else
                {
                    Analytics.TrackEvent(ExcursionVoucherButtonTapped, new Dictionary<string, string> { { "BookingRef", ShortBookingRef }, { "LoginId", Settings.LoginId.ToString() } });

                    // The voucher page receives the node Id and the full list of ready vouchers
                    // gathered by GetDisplayableOrderedItineraryProducts, not only this
                    // excursion's voucher. It is the same list instance that later reloads clear
                    // and refill.
                    NavigationParameters navigationParameters = new NavigationParameters();
                    navigationParameters.Add("excursionProduct", myExcursionProduct);
                    navigationParameters.Add("bookingNodeId", m_bookingNodeId);
                    navigationParameters.Add("itineraryVouchers", m_myItineraryVouchers);

                    await m_navigationService.NavigateAsync("ExcursionVoucherPage", navigationParameters);
                }
            }
        }

        #endregion --- ExcursionVoucherCommand ---

        #region -- CarHireDetailsCommand --

        public DelegateCommand<ItineraryProductViewModelBase> CarHireDetailsCommand
        {
            get
            {
                return m_carHireDetailsCommand ??
                    (m_carHireDetailsCommand = new DelegateCommand<ItineraryProductViewModelBase>(ExecuteCarHireDetailsCommand, CanExecuteCarHireDetailsCommand)).ObservesProperty(() => IsBusy);
            }
        }

        private bool CanExecuteCarHireDetailsCommand(ItineraryProductViewModelBase parameter)
        {
            return !IsBusy;
        }

        /// <summary>
        /// CarStart items open the car hire details page with the product and the booking; any
        /// other parameter is ignored. Like the hotel command, it is disabled while IsBusy is set.
        /// </summary>
        private async void ExecuteCarHireDetailsCommand(ItineraryProductViewModelBase parameter)
        {
            if (parameter?.ItineraryProduct is CarStart)
            {
                Analytics.TrackEvent(CarHiredDetailsButtonTapped, new Dictionary<string, string> { { "BookingRef", ShortBookingRef }, { "LoginId", Settings.LoginId.ToString() } });

                var myCarStart = parameter.ItineraryProduct as CarStart;
                NavigationParameters navigationParameters = new NavigationParameters();
                navigationParameters.Add("carStart", myCarStart);
                navigationParameters.Add("booking", m_myBooking);

                await m_navigationService.NavigateAsync("CarHireDetailsPage", navigationParameters);
            }
        }
        #endregion --- CarHireDetailsCommand ---


        #endregion --- Public Commands ---

        #region --- Event Handlers ---

        private void OnLocalNotificationTapped(object sender, LocalNotificationTappedEventArgs e)
        {
        }

        #endregion
        #region --- Private Helpers ---

        /// <summary>
        /// Holds IsBusy for the whole request. With no internet or an unreachable database it
        /// returns without a message and leaves the stored itinerary in place. Unlike the
        /// update-now command, it sends no analytics and shows no offline alert.
        /// </summary>
        private async Task ForegroundUpdateOfBookingDetailsAsync()
        {
            IsBusy = true;

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (await m_statusDataService.IsDatabaseReachableAsync())
                {
                    bool updateAvailable = await m_bookingDataService.GetUpdatedBookingDetailsAsync(m_myBooking);

                    if (updateAvailable)
                    {
                        await CheckBookingStatusBeforeUpdatingItineraryDataAsync();
                    }
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// Reads the flags again after a fetch and raises the two computed properties. A usable
        /// booking gets its product list rebuilt and is marked up to date. An out-of-sync or
        /// suspended booking refreshes only the header, so the previous products stay on screen
        /// with the cached-itinerary warning.
        /// </summary>
        private async Task CheckBookingStatusBeforeUpdatingItineraryDataAsync()
        {
            IsBookingOutOfSync = m_myBooking.IsOutOfSync;
            IsBookingSuspended = m_myBooking.IsBookingSuspended;
            RaisePropertyChanged(nameof(IsBookingUnavailable));

            RaisePropertyChanged(nameof(ShowCacheditineraryOnViewWarningMessage));

            if (!IsBookingSuspended && !IsBookingOutOfSync)
            {
                await UpdateItineraryDataAsync();
                IsItineraryUpToDate = true;
            }
            else
            {
                await SetItineraryMetaDataAsync();
            }
        }

        /// <summary>
        /// Products are rebuilt first. SetItineraryMetaDataAsync then sets the header and may mark
        /// the itinerary up to date.
        /// </summary>
        private async Task UpdateItineraryDataAsync()
        {
            await GetItineraryProductsAsync();
            await SetItineraryMetaDataAsync();
        }

        /// <summary>
        /// Sets the header from the booking: node Id, short reference, destination as the page
        /// title, image and last-updated text. LastUpdatedDate is a plain DateTime, since ToString
        /// with a format is called on it below. The null case therefore arises only when
        /// BookingDetails, ItineraryJson or ItineraryDocument is missing, and then the
        /// question-marks label is shown.
        /// </summary>
        private async Task SetItineraryMetaDataAsync()
        {
                m_bookingNodeId = m_myBooking.Id;

                ShortBookingRef = m_myBooking.ShortRef;
                Title = m_myBooking.Destination;
                BookingImageUri = m_myBooking.ImageUri;

                DateTime? lastUpdatedDate = m_myBooking.BookingDetails?.ItineraryJson?.ItineraryDocument?.LastUpdatedDate;

                if (lastUpdatedDate == null)
                {
                    LastUpdatedDescription = AppResources.QuestionMarksLabel;
                }
                else
                {
                    // Formatted with the current culture's month abbreviations, e.g. the fifth of
                    // March gives "05 Mar" followed by the four-digit year in English.
                    LastUpdatedDescription = lastUpdatedDate.Value.ToString("dd MMM yyyy");
                }

                // The same value down to the minute, or null when any link in the chain is
                // missing. The flag is set true only when this matches the current local time to
                // the minute; for example, a document stamped 14:32 counts at 14:32:50 but not at
                // 14:33. Any other value leaves the flag unchanged rather than setting it false.
                string myBookingDetailsLastUpdatedDate = m_myBooking.BookingDetails?.ItineraryJson?.ItineraryDocument?.LastUpdatedDate.ToString("dd MMM yyyy HH:mm");

                if (!string.IsNullOrWhiteSpace(myBookingDetailsLastUpdatedDate))
                {
                    if (myBookingDetailsLastUpdatedDate == (DateTime.Now).ToString("dd MMM yyyy HH:mm"))
                    {
                        IsItineraryUpToDate = true;
                    }
                }

                // The short reference goes into app-wide Settings. The contact details are stored
                // in Akavache's UserAccount cache under "diallerContactDetails" with a null
                // expiry, meaning no expiry, and replace any earlier entry under that key, so both
                // values persist outside this view model.
                Settings.CurrentContactShortBookingRef = ShortBookingRef;

                await BlobCache.UserAccount.InsertObject("diallerContactDetails", m_myBooking.ContactDetails, null);
        }

        /// <summary>
        /// All three lists are cleared first, so a reload does not append to earlier results. The
        /// extractor then fills the unsorted and sorted lists passed in. When the sorted list comes
        /// back empty, the display collections are not touched and whatever was shown before
        /// remains.
        /// </summary>
        private async Task GetItineraryProductsAsync()
        {
            m_itineraryProducts.Clear();
            m_sortedItineraryProducts.Clear();
            m_myItineraryVouchers.Clear();

            await m_itineraryProductsExtractorService.GetItineraryProductsAsync(m_myBooking, m_itineraryProducts, m_sortedItineraryProducts);

            if (m_sortedItineraryProducts != null && m_sortedItineraryProducts.Count > 0)
            {
                GetDisplayableOrderedItineraryProducts();
            }
        }

        /// <summary>
        /// Walks the sorted products once and appends a view model for each, so display order
        /// follows the extractor's order. For every product kind, a status of "Cancelling" (any
        /// case) hides the item, and any other status except "Confirmed" colours it red. A missing
        /// status counts as neither, so the item is shown in red. Ready vouchers are collected into
        /// m_myItineraryVouchers along the way.
        /// </summary>
        private void GetDisplayableOrderedItineraryProducts()
        {
            OrderedItineraryProducts.Clear();
            OrderedItineraryProductGroups.Clear();

            foreach (IItineraryProduct itineraryProduct in m_sortedItineraryProducts)
            {

                if (itineraryProduct is FlightInfo)
                {
                    FlightInfo flightInfo = itineraryProduct as FlightInfo;

                    // For a multi-segment flight, one view model is built per non-cancelled
                    // segment, all wrapping the same FlightInfo. segmentIndex counts only shown
                    // segments, so IsLast reaches the final segment only when none is cancelled.
                    // For example, with three segments and the third cancelling, the count stops
                    // at two and no segment is marked last.
                    if (flightInfo.IsMultiSegmentFlight)
                    {
                        int segmentIndex = 0;

                        foreach (Segment flightSegment in flightInfo.Segments)
                        {
                            FlightInfoViewModel myFlightInfoViewModel = new FlightInfoViewModel(flightInfo);

                            myFlightInfoViewModel.MyDisplaySegment = flightSegment;
                            if (myFlightInfoViewModel.MyDisplaySegment.BookingStatus?.Status?.ToLower() != "Cancelling".ToLower())
                            {
                                if (myFlightInfoViewModel.MyDisplaySegment.BookingStatus?.Status?.ToLower() != "Confirmed".ToLower())
                                {
                                    myFlightInfoViewModel.StatusColor = Color.Red;
                                }

                                // A positive departure delay colours the departure time red. When
                                // Statistics is null, the comparison null > 0 is false and the
                                // colour is left as is.
                                if (myFlightInfoViewModel.MyDisplaySegment.Statistics?.DepartureDelay > 0)
                                {
                                    myFlightInfoViewModel.FlightDepartureStatusColor = Color.Red;
                                }

                                segmentIndex++;
                                if (segmentIndex == flightInfo.Segments.Count && flightInfo.IsLast)
                                {
                                    myFlightInfoViewModel.IsLast = true;
                                }

                                OrderedItineraryProducts.Add(myFlightInfoViewModel);
                            }
                        }
                    }
                    else
                    {
                        // A single-segment flight displays MySegment and copies IsLast from the
                        // flight directly.
                        FlightInfoViewModel myFlightInfoViewModel = new FlightInfoViewModel(flightInfo);

                        myFlightInfoViewModel.MyDisplaySegment = flightInfo.MySegment;

                        if (myFlightInfoViewModel.MyDisplaySegment.BookingStatus?.Status?.ToLower() != "Cancelling".ToLower())
                        {
                            if (myFlightInfoViewModel.MyDisplaySegment.BookingStatus?.Status?.ToLower() != "Confirmed".ToLower())
                            {
                                myFlightInfoViewModel.StatusColor = Color.Red;
                            }

                            if (myFlightInfoViewModel.MyDisplaySegment.Statistics?.DepartureDelay > 0)
                            {
                                myFlightInfoViewModel.FlightDepartureStatusColor = Color.Red;
                            }

                            myFlightInfoViewModel.IsLast = flightInfo.IsLast;

                            OrderedItineraryProducts.Add(myFlightInfoViewModel);
                        }
                    }
                }
                else if (itineraryProduct is HotelStart)
                {
                    HotelStart myHotelStart = itineraryProduct as HotelStart;

                    // Multi-room hotels follow the multi-segment flight pattern: one item per
                    // non-cancelled room, and IsLast only when the counted rooms reach
                    // Rooms.Count. Each ready room adds a Hotel voucher keyed by that room's
                    // ProductId but named after the hotel.
                    if (myHotelStart.IsMultiRoomHotel)
                    {
                        int roomIndex = 0;

                        foreach (Room myHotelRoom in myHotelStart.Rooms)
                        {
                            HotelStartViewModel myHotelStartViewModel = new HotelStartViewModel(myHotelStart);
                            myHotelStartViewModel.MyDisplayRoom = myHotelRoom;
                            if (myHotelStartViewModel.MyDisplayRoom.BookingStatus?.Status?.ToLower() != "Cancelling".ToLower())
                            {
                                if (myHotelStartViewModel.MyDisplayRoom.BookingStatus?.Status?.ToLower() != "Confirmed".ToLower())
                                {
                                    myHotelStartViewModel.StatusColor = Color.Red;
                                }

                                roomIndex++;
                                if (roomIndex == myHotelStart.Rooms.Count && myHotelStart.IsLast)
                                {
                                    myHotelStartViewModel.IsLast = true;
                                }

                                if (myHotelStartViewModel.MyDisplayRoom.VoucherReady)
                                {
                                    m_myItineraryVouchers.Add(new ItineraryVoucher(myHotelStartViewModel.MyDisplayRoom.ProductId.ToString(),
                                                                                        myHotelStart.Name, ItineraryVoucher.VoucherType.Hotel, myHotelStart));
                                }

                                OrderedItineraryProducts.Add(myHotelStartViewModel);
                            }
                        }
                    }
                    else
                    {
                        HotelStartViewModel myHotelStartViewModelRoom = new HotelStartViewModel(myHotelStart);
                        myHotelStartViewModelRoom.MyDisplayRoom = myHotelStart.MyRoom;
                        if (myHotelStartViewModelRoom.MyDisplayRoom.BookingStatus?.Status?.ToLower() != "Cancelling".ToLower())
                        {
                            if (myHotelStartViewModelRoom.MyDisplayRoom.BookingStatus?.Status?.ToLower() != "Confirmed".ToLower())
                            {
                                myHotelStartViewModelRoom.StatusColor = Color.Red;
                            }

                            myHotelStartViewModelRoom.IsLast = myHotelStart.IsLast;

                            if (myHotelStartViewModelRoom.MyDisplayRoom.VoucherReady)
                            {
                                m_myItineraryVouchers.Add(new ItineraryVoucher(myHotelStartViewModelRoom.MyDisplayRoom.ProductId.ToString(),
                                                                                    myHotelStart.Name, ItineraryVoucher.VoucherType.Hotel, myHotelStart));
                            }

                            OrderedItineraryProducts.Add(myHotelStartViewModelRoom);
                        }
                    }
                }
                else if (itineraryProduct is HotelEnd)
                {
                    // A hotel end entry is shown when at least one room is not cancelling. The
                    // single-room test negates an equality, so a missing room or a missing status
                    // also shows the entry. Hotel ends and tour ends get no status colour and no
                    // voucher.
                    HotelEnd myHotelEnd = itineraryProduct as HotelEnd;

                    bool add = false;

                    if (myHotelEnd.IsMultiRoomHotel)
                    {
                        foreach (Room hotelRoom in myHotelEnd.Rooms)
                        {
                            if (hotelRoom.BookingStatus?.Status?.ToLower() != "Cancelling".ToLower())
                            {
                                add = true;
                                break;
                            }
                        }
                    }
                    else if (!(myHotelEnd.MyRoom?.BookingStatus?.Status?.ToLower() == "Cancelling".ToLower()))
                    {
                        add = true;
                    }

                    if (add)
                    {
                        OrderedItineraryProducts.Add(new ItineraryProductViewModelBase(myHotelEnd));
                    }
                }
                else if (itineraryProduct is TourStart)
                {
                    // The view model is built before the status check, so a cancelling tour still
                    // creates one that is simply not added. The car, excursion, transfer and
                    // green-fee branches below work the same way.
                    TourStart myTourStart = itineraryProduct as TourStart;
                    TourStartViewModel myTourStartViewModel = new TourStartViewModel(myTourStart);

                    if (myTourStart.BookingStatus?.Status?.ToLower() != "Cancelling".ToLower())
                    {
                        if (myTourStart.BookingStatus?.Status?.ToLower() != "Confirmed".ToLower())
                        {
                            myTourStartViewModel.StatusColor = Color.Red;
                        }

                        if (myTourStart.VoucherReady)
                        {
                            m_myItineraryVouchers.Add(new ItineraryVoucher(myTourStart.ProductId.ToString(),
                                                                                   myTourStart.Description, ItineraryVoucher.VoucherType.Tour, myTourStart));
                        }

                        OrderedItineraryProducts.Add(myTourStartViewModel);
                    }
                }
                else if (itineraryProduct is TourEnd)
                {
                    TourEnd myTourEnd = itineraryProduct as TourEnd;

                    if (myTourEnd.BookingStatus?.Status?.ToLower() != "Cancelling".ToLower())
                    {
                        OrderedItineraryProducts.Add(new ItineraryProductViewModelBase(myTourEnd));
                    }
                }
                else if (itineraryProduct is CarStart)
                {
                    // Car starts add a Car voucher named by the pickup description. Car ends below
                    // get only the status colour.
                    CarStart myTransferStart = itineraryProduct as CarStart;
                    CarStartViewModel myTransferStartViewModel = new CarStartViewModel(myTransferStart);

                    if (myTransferStart.BookingStatus?.Status?.ToLower() != "Cancelling".ToLower())
                    {
                        if (myTransferStart.BookingStatus?.Status?.ToLower() != "Confirmed".ToLower())
                        {
                            myTransferStartViewModel.StatusColor = Color.Red;
                        }

                        if (myTransferStart.VoucherReady)
                        {
                            m_myItineraryVouchers.Add(new ItineraryVoucher(myTransferStart.ProductId.ToString(),
                                                                                   myTransferStart.PickUpDescription, ItineraryVoucher.VoucherType.Car, myTransferStart));
                        }

                        OrderedItineraryProducts.Add(myTransferStartViewModel);
                    }
                }
                else if (itineraryProduct is CarEnd)
                {
                    CarEnd myTransferEnd = itineraryProduct as CarEnd;
                    CarEndViewModel myTransferEndViewModel = new CarEndViewModel(myTransferEnd);

                    if (myTransferEnd.BookingStatus?.Status?.ToLower() != "Cancelling".ToLower())
                    {
                        if (myTransferEnd.BookingStatus?.Status?.ToLower() != "Confirmed".ToLower())
                        {
                            myTransferEndViewModel.StatusColor = Color.Red;
                        }

                        OrderedItineraryProducts.Add(myTransferEndViewModel);
                    }
                }
                else if (itineraryProduct is Excursion)
                {
                    Excursion myExcursion = itineraryProduct as Excursion;
                    ExcursionViewModel myExcursionViewModel = new ExcursionViewModel(myExcursion);

                    if (myExcursion.BookingStatus?.Status?.ToLower() != "Cancelling".ToLower())
                    {
                        if (myExcursion.BookingStatus?.Status?.ToLower() != "Confirmed".ToLower())
                        {
                            myExcursionViewModel.StatusColor = Color.Red;
                        }

                        if (myExcursion.VoucherReady)
                        {
                            // Every voucher entry stores the product's ProductId as text, a
                            // display name taken from the product, the voucher type and the
                            // product itself.
                            m_myItineraryVouchers.Add(new ItineraryVoucher(myExcursion.ProductId.ToString(),
                                                                                   myExcursion.Description, ItineraryVoucher.VoucherType.Excursion, myExcursion));
                        }

                        OrderedItineraryProducts.Add(myExcursionViewModel);
                    }
                }
                else if (itineraryProduct is TransferStart)
                {
                    // Transfer starts add a Transfer voucher named by the description. Transfer
                    // ends below get only the status colour.
                    TransferStart myTransferStart = itineraryProduct as TransferStart;
                    TransferStartViewModel myTransferStartViewModel = new TransferStartViewModel(myTransferStart);

                    if (myTransferStart.BookingStatus?.Status?.ToLower() != "Cancelling".ToLower())
                    {
                        if (myTransferStart.BookingStatus?.Status?.ToLower() != "Confirmed".ToLower())
                        {
                            myTransferStartViewModel.StatusColor = Color.Red;
                        }

                        if (myTransferStart.VoucherReady)
                        {
                            m_myItineraryVouchers.Add(new ItineraryVoucher(myTransferStart.ProductId.ToString(),
                                                                                   myTransferStart.Description, ItineraryVoucher.VoucherType.Transfer, myTransferStart));
                        }

                        OrderedItineraryProducts.Add(myTransferStartViewModel);
                    }
                }
                else if (itineraryProduct is TransferEnd)
                {
                    TransferEnd myTransferEnd = itineraryProduct as TransferEnd;
                    TransferEndViewModel myTransferEndViewModel = new TransferEndViewModel(myTransferEnd);

                    if (myTransferEnd.BookingStatus?.Status?.ToLower() != "Cancelling".ToLower())
                    {
                        if (myTransferEnd.BookingStatus?.Status?.ToLower() != "Confirmed".ToLower())
                        {
                            myTransferEndViewModel.StatusColor = Color.Red;
                        }

                        OrderedItineraryProducts.Add(myTransferEndViewModel);
                    }
                }
                else if (itineraryProduct is GreenFee)
                {
                    // Green fees follow the tour and excursion pattern, with a GreenFee voucher
                    // when ready.
                    GreenFee myGreenFee = itineraryProduct as GreenFee;
                    GreenFeeViewModel myGreenFeeViewModel = new GreenFeeViewModel(myGreenFee);

                    if (myGreenFee.BookingStatus?.Status?.ToLower() != "Cancelling".ToLower())
                    {
                        if (myGreenFee.BookingStatus?.Status?.ToLower() != "Confirmed".ToLower())
                        {
                            myGreenFeeViewModel.StatusColor = Color.Red;
                        }

                        if (myGreenFee.VoucherReady)
                        {
                            m_myItineraryVouchers.Add(new ItineraryVoucher(myGreenFee.ProductId.ToString(),
                                                                                   myGreenFee.Description, ItineraryVoucher.VoucherType.GreenFee, myGreenFee));
                        }

                        OrderedItineraryProducts.Add(myGreenFeeViewModel);
                    }
                }
                else
                {
                    // Any other product type is wrapped in the base view model without status
                    // filtering, so it is always shown.
                    OrderedItineraryProducts.Add(new ItineraryProductViewModelBase(itineraryProduct));
                }
            }

            // The collection already reports its own adds. Raising the names again refreshes
            // bindings that read the collection as a whole, and re-evaluates the warning, which
            // depends on the product count.
            RaisePropertyChanged(nameof(OrderedItineraryProducts));

            RaisePropertyChanged(nameof(ShowCacheditineraryOnViewWarningMessage));

            // Grouping is queued to the main thread, so it runs after this method returns and
            // after the final property change below has been raised; the groups collection then
            // reports its own adds. Items are grouped by the calendar date of StartDateObj in
            // ascending order, keeping list order within each day, e.g. a flight then a hotel on
            // one day form one group in that order.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    foreach (ItineraryProductGroupViewModel itineraryProductGroup in OrderedItineraryProducts.GroupBy(product => product.ItineraryProduct.StartDateObj.Date).OrderBy(g => g.Key).Select(g => new ItineraryProductGroupViewModel(g.Key, g)))
                    {
                        OrderedItineraryProductGroups.Add(itineraryProductGroup);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelper.LogException(Tag + nameof(GetDisplayableOrderedItineraryProducts), ex);
                }
            });

            RaisePropertyChanged(nameof(OrderedItineraryProductGroups));
        }

        /// <summary>
        /// Opens the base check-in address with the segment's airline code appended, in the
        /// device's external browser. Failures, including a missing segment or an invalid address,
        /// are caught, logged and reported with an alert rather than thrown.
        /// </summary>
        private async Task LaunchCheckInUrlWithExternalBrowserAsync(FlightInfoViewModel flightInfoViewModel)
        {
            try
            {
                await Browser.OpenAsync(new Uri(DafCheckInUrl + flightInfoViewModel.MyDisplaySegment.AirlineCode), BrowserLaunchMode.External);
            }
            catch (Exception ex)
            {
                ExceptionHelper.LogException(Tag + nameof(LaunchCheckInUrlWithExternalBrowserAsync), ex);
                await m_dialogService.DisplayAlertAsync(AppResources.OpenAirlineCheckInUrlTitleAlert, AppResources.OpenAirlineCheckInUrlMessageAlert, AppResources.CancelBtnAlert);
            }
        }

        /// <summary>
        /// new Uri throws for a null, malformed or relative mapUrl. Like a browser launch failure,
        /// this lands in the catch, which logs it and shows the hotel map alert.
        /// </summary>
        private async Task LaunchHotelMapUrlWithExternalBrowserAsync(string mapUrl)
        {
            try
            {
                await Browser.OpenAsync(new Uri(mapUrl), BrowserLaunchMode.External);
            }
            catch (Exception ex)
            {
                ExceptionHelper.LogException(Tag + nameof(LaunchHotelMapUrlWithExternalBrowserAsync), ex);

                await m_dialogService.DisplayAlertAsync(AppResources.OpenHotelMapUrlTitleAlert, AppResources.OpenHotelMapUrlMessageAlert, AppResources.CancelBtnAlert);
            }
        }

        /// <summary>
        /// Quiet update check that runs only with internet, a reachable database (queried with
        /// true) and IsBusy false at that moment. It keeps m_isCheckingForUpdatesInBackground
        /// raised for its whole run, so a tap on the update button waits for this request instead
        /// of starting a second one.
        /// </summary>
        private async Task CheckForUpdatedItineraryDataAsync()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (await m_statusDataService.IsDatabaseReachableAsync(true) && !IsBusy)
                {
                    m_isCheckingForUpdatesInBackground = true;

                    // The source lives in the field so OnNavigatedFrom can cancel it. It is
                    // disposed and cleared right after the call, so later cancels find null.
                    m_cancellationTokenSource = new CancellationTokenSource();

                    bool updateAvailable = await m_bookingDataService.GetUpdatedBookingDetailsAsync(m_myBooking, m_cancellationTokenSource);

                    m_cancellationTokenSource?.Dispose();

                    m_cancellationTokenSource = null;

                    // When the service reports an update, the user is told first, then the
                    // itinerary is reloaded with IsBusy held for the reload.
                    if (updateAvailable)
                    {
                        await m_dialogService.DisplayAlertAsync(AppResources.MyFullItineraryUpdateNotificationTitleAlert, AppResources.MyFullItineraryUpdateNotificationMessageAlert, AppResources.CancelBtnAlert);

                        IsBusy = true;

                        await CheckBookingStatusBeforeUpdatingItineraryDataAsync();

                        IsBusy = false;
                    }

                    // Settles a tap made during the check. With an update, the reload above has
                    // already cleared IsBusy. Without one, the itinerary is marked up to date and
                    // IsBusy is cleared, ending the wait the command began. Both flags are reset
                    // so the next check starts clean.
                    if (m_userTriggeredUpdateDuringBackgroundCheck && updateAvailable)
                    {
                        m_userTriggeredUpdateDuringBackgroundCheck = false;
                    }
                    else if (m_userTriggeredUpdateDuringBackgroundCheck && !updateAvailable)
                    {
                        m_userTriggeredUpdateDuringBackgroundCheck = false;

                        IsItineraryUpToDate = true;
                        IsBusy = false;
                    }

                    m_isCheckingForUpdatesInBackground = false;
                }
            }
        }

        /// <summary>
        /// Same pattern as the other browser launchers: a null or malformed address, or a launch
        /// failure, is logged and reported with the things-to-do alert.
        /// </summary>
        private async Task LaunchThingsToDoUrlWithExternalBrowserAsync(string thingsToDoUrl)
        {
            try
            {
                await Browser.OpenAsync(new Uri(thingsToDoUrl), BrowserLaunchMode.External);
            }
            catch (Exception ex)
            {
                ExceptionHelper.LogException(Tag + nameof(LaunchThingsToDoUrlWithExternalBrowserAsync), ex);

                await m_dialogService.DisplayAlertAsync(AppResources.OpenThingsToDoUrlTitleAlert, AppResources.OpenThingsToDoUrlMessageAlert, AppResources.CancelBtnAlert);
            }
        }

        #endregion
    }
}
