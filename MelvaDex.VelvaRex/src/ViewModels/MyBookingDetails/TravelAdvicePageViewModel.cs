/*
 * Builds a travel documents and advice page for one booking by reading an itinerary document and
 * spreading it into bindable collections, flags and display strings. The document comes from a
 * Booking passed under "myBooking" or from a bare document passed under "itineraryDoc". On the
 * booking path, Initialize first fills the page from the cached booking and then asks the booking
 * data service for newer details: in the foreground with IsBusy set, or in the background with a
 * cancellation source that OnNavigatedFrom can cancel. A successful update re-reads the booking
 * status and runs the same fill methods again. Commands log taps to App Center Analytics and
 * navigate to notes, things-to-do and per-product voucher pages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models;
using MelvaDex.CommonCode.Models.MyBookingDetails;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using MelvaDex.VelvaRex.Services;
using MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Booking = MelvaDex.CommonCode.Models.Booking;
using Vaccination = MelvaDex.CommonCode.Models.MyBookingDetails.Vaccination;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails
{
    /// <summary>
    /// IsBusy and Title are not declared here and come from the base type. IsBusy doubles as the
    /// gate for the notes and things-to-do commands and for the background update check, so every
    /// path that sets it to true must also set it back to false.
    /// </summary>
    public class TravelAdvicePageViewModel : ViewModelBase
    {
        /// <summary>
        /// Tag strings for this view model. Each of the expander and voucher names below is passed
        /// to Analytics.TrackEvent as the event name, so editing one of them changes the name under
        /// which later taps are recorded.
        /// </summary>
        private const string Tag = "TravelAdvicePageViewModel - ";
        private const string TravelAdvicePageEventTag = "TravelAdvicePage: ";
        private const string PriceSummaryExpanderTapped = "TravelAdvicePage: Price summary expander tapped";
        private const string MyNotesExpanderTapped = "TravelAdvicePage: My notes expander tapped";
        private const string VouchersExpanderTapped = "TravelAdvicePage: Vouchers expander tapped";
        private const string PassportsAndVisasExpanderTapped = "TravelAdvicePage: Passports & Visas expander tapped";
        private const string ThingsToDoExpanderTapped = "TravelAdvicePage: Things to do expander tapped";
        private const string HealthAndSafetyExpanderTapped = "TravelAdvicePage: Health & Safety expander tapped";
        private const string BookingConditionsExpanderTapped = "TravelAdvicePage: Booking Conditions expander tapped";
        private const string BaggageAllowanceExpanderTapped = "TravelAdvicePage: Baggage Allowance expander tapped";
        private const string HotelVoucherButtonTapped = "TravelAdvicePage: Hotel voucher button tapped";
        private const string TourVoucherButtonTapped = "TravelAdvicePage: Tour voucher button tapped";
        private const string CarHireVoucherButtonTapped = "TravelAdvicePage: Car hire voucher button tapped";
        private const string ExcursionVoucherButtonTapped = "TravelAdvicePage: Excursion voucher button tapped";
        private const string TransferVoucherButtonTapped = "TravelAdvicePage: Transfer voucher button tapped";
        private const string GreenFeeVoucherButtonTapped = "TravelAdvicePage: Green fee voucher button tapped";
        private const string DafBaseUrl = "https://www.travel-agency.example/";
        private const string FlightsVertical = "flights/";
        private const string ThingsToDoFeature = "thingstodo/?localref=mobileapp";
        /// <summary>
        /// Property key for the hotel name in both hotel voucher analytics events, the not-ready
        /// one and the ready one.
        /// </summary>
        private const string HotelNameKey = "HotelNameKey";

        //  Voucher types
        private const string VoucherTypeO = "O";

        //  Currency codes
        private const string GBPCode = "GBP";
        /// <summary>
        /// Compared with BookingInfo.Currency.Code in GetTravelAdviceData. Any code other than GBP
        /// counts as a non-UK booking, including a missing code, and only these three codes also
        /// set a country flag. For example, "CAD" sets IsNonUkBooking and IsCanadianBooking. "JPY"
        /// or a null code sets IsNonUkBooking alone.
        /// </summary>
        private const string CADCode = "CAD";
        private const string USDCode = "USD";
        private const string EireCode = "EUR";

        /// <summary>
        /// Injected services kept for the life of the view model. Navigation, dialogs and the two
        /// data services are used after awaits, so they have to outlive Initialize.
        /// </summary>
        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_dialogService;
        private readonly IStatusDataService m_statusDataService;
        private readonly IBookingDataService m_bookingDataService;
        private readonly IAppDataHelper m_appDataHelper;
        private readonly IItineraryProductsExtractorService m_itineraryProductsExtractorService;
        /// <summary>
        /// The booking received under "myBooking". It stays null when the page is opened with
        /// "itineraryDoc", and on that path no update check runs and the voucher lists stay empty.
        /// </summary>
        private Booking m_myBooking;
        /// <summary>
        /// Exists only while a background update check is running. It is created just before the
        /// data service call, then disposed and reset to null right after it, so OnNavigatedFrom
        /// and Destroy reach it through ?. and do nothing when no check is in flight.
        /// </summary>
        private CancellationTokenSource m_cancellationTokenSource;

        /// <summary>
        /// Working lists that the extractor service fills in GetItineraryVouchersAsync: the raw
        /// products, the same products sorted, and the vouchers derived from the sorted list. They
        /// are cleared and refilled on every refresh rather than replaced. Voucher pages receive
        /// m_myItineraryVouchers itself under "itineraryVouchers".
        /// </summary>
        private List<IItineraryProduct> m_itineraryProducts;
        private List<IItineraryProduct> m_sortedItineraryProducts;
        private List<ItineraryVoucher> m_myItineraryVouchers;

        /// <summary>
        /// Description text that marks the financial protection product. GetPriceSummaryData drops
        /// any miscellaneous item whose description equals this text exactly, by ordinal
        /// comparison, and shows that information through ShowFinancialProtectionInfo instead.
        /// </summary>
        private const string FinanciaProtectionMiscProductDesc = "Your Financial Protection";

        //  Print sizes
        private const long PaperType1 = 1;
        /// <summary>
        /// Compared with BookingInfo.PaperType to pick the ATOL certificate wording. Any other
        /// value, or none, gives only the intro label.
        /// </summary>
        private const long PaperType2 = 2;

        //  To disable checking for updated bookings when navigating away from page
        private bool m_isCheckingForUpdatesInBackground;

        /// <summary>
        /// Stores the services and starts every bound collection empty, so bindings have a non-null
        /// source before Initialize runs. Later fills may replace these collections or set them to
        /// null.
        /// </summary>
        public TravelAdvicePageViewModel(
            INavigationService navigationService,
            IPageDialogService dialogService,
            IStatusDataService statusDataService,
            IIdentityDataService identityDataService,
            IBookingDataService bookingDataService,
            IAppDataHelper appDataHelper,
            IItineraryProductsExtractorService itineraryProductsExtractorService)
            : base(navigationService, dialogService)
        {
            m_navigationService = navigationService;
            m_dialogService = dialogService;
            m_statusDataService = statusDataService;
            m_bookingDataService = bookingDataService;
            m_appDataHelper = appDataHelper;
            m_itineraryProductsExtractorService = itineraryProductsExtractorService;
            m_itineraryProducts = new List<IItineraryProduct>();
            m_sortedItineraryProducts = new List<IItineraryProduct>();
            m_myItineraryVouchers = new List<ItineraryVoucher>();
            // These empty collections are only the starting state. After a fill, a collection left
            // null rather than empty is what tells the view and the section visibility checks that
            // the document had no such data.
            StatusCodes = new ObservableCollection<Status>();
            Passports = new ObservableCollection<Passport>();
            Visas = new ObservableCollection<Passport>();
            Vaccinations = new ObservableCollection<Vaccination>();
            Tickets = new ObservableCollection<Voucher>();
            RailCodes = new ObservableCollection<string>();
            HealthAdviceItems = new ObservableCollection<HealthAdvice>();
            TravelItineraryVouchers = new ObservableCollection<ItineraryVoucher>();
            Payments = new ObservableCollection<Payment>();
            PricingItems = new ObservableCollection<PricingItem>();
            MiscellaneousProducts = new ObservableCollection<Miscellaneous>();
            Cancellations = new ObservableCollection<Cancellation>();
            Amendments = new ObservableCollection<string>();
        }

        private ObservableCollection<Status> m_statusCodes;
        /// <summary>
        /// Set to null by GetTravelAdviceData when the document carries neither a single status
        /// type nor an array of them. That null counts as "no data" in the Passports and Visas
        /// visibility check.
        /// </summary>
        public ObservableCollection<Status> StatusCodes
        {
            get { return m_statusCodes; }
            set { SetProperty(ref m_statusCodes, value); }
        }

        private ObservableCollection<Passport> m_passports;
        /// <summary>
        /// Holds the passport entries from AdditionalInfo.Passport, which arrive either as a single
        /// PassportClass or as a PassportArray.
        /// </summary>
        public ObservableCollection<Passport> Passports
        {
            get { return m_passports; }
            set { SetProperty(ref m_passports, value); }
        }

        private ObservableCollection<Passport> m_visas;
        /// <summary>
        /// Typed as Passport because the document's Visa node has the same shape as the passport
        /// node, with PassportClass and PassportArray members.
        /// </summary>
        public ObservableCollection<Passport> Visas
        {
            get { return m_visas; }
            set { SetProperty(ref m_visas, value); }
        }

        private ObservableCollection<Vaccination> m_vaccinations;
        public ObservableCollection<Vaccination> Vaccinations
        {
            get { return m_vaccinations; }
            set { SetProperty(ref m_vaccinations, value); }
        }

        private bool m_showSecureFlightPassengerData;
        /// <summary>
        /// Copied from BookingInfo.SfpdRequired, but only when BookingInfo exists, so a document
        /// without BookingInfo leaves the previous value. It also counts toward the Passports and
        /// Visas section being shown.
        /// </summary>
        public bool ShowSecureFlightPassengerData
        {
            get { return m_showSecureFlightPassengerData; }
            set { SetProperty(ref m_showSecureFlightPassengerData, value); }
        }

        private ObservableCollection<Voucher> m_tickets;
        /// <summary>
        /// Holds only vouchers whose Type is "O". It becomes null only when the document has
        /// neither the single nor the array form, so a document whose vouchers are all of other
        /// types leaves an empty but non-null collection.
        /// </summary>
        public ObservableCollection<Voucher> Tickets
        {
            get { return m_tickets; }
            set { SetProperty(ref m_tickets, value); }
        }

        private string m_onlineCheckInInfo;
        public string OnlineCheckInInfo
        {
            get { return m_onlineCheckInInfo; }
            set { SetProperty(ref m_onlineCheckInInfo, value); }
        }

        private ObservableCollection<string> m_railCodes;
        public ObservableCollection<string> RailCodes
        {
            get { return m_railCodes; }
            set { SetProperty(ref m_railCodes, value); }
        }

        private string m_vaccinationScript;
        /// <summary>
        /// Taken straight from VaccinationInfo.Script and becomes null when there is no vaccination
        /// info.
        /// </summary>
        public string VaccinationScript
        {
            get { return m_vaccinationScript; }
            set { SetProperty(ref m_vaccinationScript, value); }
        }    

        private string m_vaccinationUrl1;
        /// <summary>
        /// Holds either an HTML anchor built from the raw link or the raw value as it is; see
        /// GetTravelAdviceData. It is left unchanged when the document has no Url1, so a refresh
        /// without Url1 keeps the earlier text.
        /// </summary>
        public string VaccinationUrl1
        {
            get { return m_vaccinationUrl1; }
            set { SetProperty(ref m_vaccinationUrl1, value); }
        }

        private string m_vaccinationUrl2;
        public string VaccinationUrl2
        {
            get { return m_vaccinationUrl2; }
            set { SetProperty(ref m_vaccinationUrl2, value); }
        }

        private ObservableCollection<HealthAdvice> m_healthAdviceItems;
        public ObservableCollection<HealthAdvice> HealthAdviceItems
        {
            get { return m_healthAdviceItems; }
            set { SetProperty(ref m_healthAdviceItems, value); }
        }

        private string m_bookingConditions;
        /// <summary>
        /// Holds either the intro label followed by an anchor, or the raw conditions text. It is
        /// left unchanged when the document has no conditions.
        /// </summary>
        public string BookingConditions
        {
            get { return m_bookingConditions; }
            set { SetProperty(ref m_bookingConditions, value); }
        }

        private string m_atolCertificates;
        /// <summary>
        /// Always set by GetTravelAdviceData to at least the intro label, with the paper-type text
        /// appended for PaperType 1 or 2.
        /// </summary>
        public string AtolCertificates
        {
            get { return m_atolCertificates; }
            set { SetProperty(ref m_atolCertificates, value); }
        }

        private bool m_IsNonUkBooking;
        /// <summary>
        /// Only ever set to true in this class. A later fill does not clear it, and the same holds
        /// for the three country flags below.
        /// </summary>
        public bool IsNonUkBooking
        {
            get { return m_IsNonUkBooking; }
            set { SetProperty(ref m_IsNonUkBooking, value); }
        }

        private bool m_isCanadianBooking;
        public bool IsCanadianBooking
        {
            get { return m_isCanadianBooking; }
            set { SetProperty(ref m_isCanadianBooking, value); }
        }

        private bool m_isUsaBooking;
        public bool IsUsaBooking
        {
            get { return m_isUsaBooking; }
            set { SetProperty(ref m_isUsaBooking, value); }
        }

        private bool m_isEireBooking;
        public bool IsEireBooking
        {
            get { return m_isEireBooking; }
            set { SetProperty(ref m_isEireBooking, value); }
        }

        private bool m_isBookingOutOfSync;
        public bool IsBookingOutOfSync
        {
            get { return m_isBookingOutOfSync; }
            set { SetProperty(ref m_isBookingOutOfSync, value); }
        }

        private bool m_isBookingSuspended;
        public bool IsBookingSuspended
        {
            get { return m_isBookingSuspended; }
            set { SetProperty(ref m_isBookingSuspended, value); }
        }

        private bool m_isBookingUnavailable;
        /// <summary>
        /// Worked out on every read rather than stored, and it has no setter, so it raises no
        /// change of its own. Code that changes IsBookingOutOfSync or IsBookingSuspended must raise
        /// this name explicitly, as Initialize and
        /// CheckBookingStatusBeforeUpdatingDocumentsAndAdviceDataAsync do. For example, out of sync
        /// true and suspended false gives true.
        /// </summary>
        public bool IsBookingUnavailable
        {
            get
            {
                m_isBookingUnavailable = IsBookingOutOfSync || IsBookingSuspended;
                return m_isBookingUnavailable;
            }
        }

        private string m_cachedDocumentsAndAdviceOnViewWarningMessage;
        /// <summary>
        /// Filled once in Initialize from a localized label. Its visibility comes from the computed
        /// property below.
        /// </summary>
        public string CachedDocumentsAndAdviceOnViewWarningMessage
        {
            get { return m_cachedDocumentsAndAdviceOnViewWarningMessage; }
            set { SetProperty(ref m_cachedDocumentsAndAdviceOnViewWarningMessage, value); }
        }

        private bool m_showCachedDocumentsAndAdviceOnViewWarningMessage;
        /// <summary>
        /// True only when the booking has cached AdditionalInfo and is also unavailable. A
        /// suspended booking with no itinerary document gives false, because nothing cached is on
        /// screen to warn about. Like IsBookingUnavailable, it only updates in the view when its
        /// name is raised explicitly.
        /// </summary>
        public bool ShowCachedDocumentsAndAdviceOnViewWarningMessage
        {
            get
            {
                var canShow = m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.AdditionalInfo != null;
                m_showCachedDocumentsAndAdviceOnViewWarningMessage = canShow && IsBookingUnavailable;
                return m_showCachedDocumentsAndAdviceOnViewWarningMessage;
            }
        }

        private string m_cachedPricingSummaryOnViewWarningMessage;
        public string CachedPriceSummaryOnViewWarningMessage
        {
            get { return m_cachedPricingSummaryOnViewWarningMessage; }
            set { SetProperty(ref m_cachedPricingSummaryOnViewWarningMessage, value); }
        }

        private bool m_showCachedPriceSummaryOnViewWarningMessage;
        /// <summary>
        /// Needs both Pricing and Payments in the cached document, plus an unavailable booking. For
        /// example, cached Pricing without Payments gives false even for a suspended booking.
        /// </summary>
        public bool ShowCachedPriceSummaryOnViewWarningMessage
        {
            get
            {
                var canShow = m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Pricing != null
                              && m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Payments != null;
                m_showCachedPriceSummaryOnViewWarningMessage = canShow && IsBookingUnavailable;
                return m_showCachedPriceSummaryOnViewWarningMessage;
            }
        }

        //  ItineraryVouchers
        private ObservableCollection<ItineraryVoucher> m_travelItineraryVouchers;
        /// <summary>
        /// GetItineraryVouchersAsync clears and refills this collection in place and never replaces
        /// it, so the view stays bound to one instance across refreshes.
        /// </summary>
        public ObservableCollection<ItineraryVoucher> TravelItineraryVouchers
        {
            get { return m_travelItineraryVouchers; }
            set { SetProperty(ref m_travelItineraryVouchers, value); }
        }

        private bool m_isVoucherSectionVisible;
        /// <summary>
        /// Set to true once any voucher exists. Nothing here sets it back to false, so the section
        /// stays visible after later refreshes.
        /// </summary>
        public bool IsVouchersSectionVisible
        {
            get { return m_isVoucherSectionVisible; }
            set { SetProperty(ref m_isVoucherSectionVisible, value); }
        }

        private bool m_isPassportsAndVisasSectionVisible;
        /// <summary>
        /// Set to true by GetTravelAdviceData when any of the passenger-document values is present.
        /// It is never set back to false here.
        /// </summary>
        public bool IsPassportsAndVisasSectionVisible
        {
            get { return m_isPassportsAndVisasSectionVisible; }
            set { SetProperty(ref m_isPassportsAndVisasSectionVisible, value); }
        }

        private bool m_isVaccinationsInfoAvailable;
        /// <summary>
        /// Set to true whenever VaccinationInfo exists, even if it holds no vaccinations, script or
        /// links.
        /// </summary>
        public bool IsVaccinationsInfoAvailable
        {
            get { return m_isVaccinationsInfoAvailable; }
            set { SetProperty(ref m_isVaccinationsInfoAvailable, value); }
        }

        private string m_clientRef;
        public string ClientRef
        {
            get { return m_clientRef; }
            set { SetProperty(ref m_clientRef, value); }
        }

        private string m_costCentre;
        public string CostCentre
        {
            get { return m_costCentre; }
            set { SetProperty(ref m_costCentre, value); }
        }

        private string m_currencySymbol;
        /// <summary>
        /// Symbol from BookingInfo.Currency, shown next to the price summary amounts. It becomes
        /// null when the document has no currency.
        /// </summary>
        public string CurrencySymbol
        {
            get { return m_currencySymbol; }
            set { SetProperty(ref m_currencySymbol, value); }
        }

        private ObservableCollection<Payment> m_payments;
        public ObservableCollection<Payment> Payments
        {
            get { return m_payments; }
            set { SetProperty(ref m_payments, value); }
        }

        private ObservableCollection<PricingItem> m_pricingItems;
        public ObservableCollection<PricingItem> PricingItems
        {
            get { return m_pricingItems; }
            set { SetProperty(ref m_pricingItems, value); }
        }

        private decimal m_outstandingBalance;
        /// <summary>
        /// Copied from Pricing.Outstanding. A positive value sets IsOutstandingBalanceAboveZero, a
        /// negative value sets IsRefundDue, and zero sets neither.
        /// </summary>
        public decimal OutstandingBalance
        {
            get { return m_outstandingBalance; }
            set { SetProperty(ref m_outstandingBalance, value); }
        }

        private bool m_isPrivateNotesAvailable = true;
        /// <summary>
        /// Starts as true and is then decided in Initialize: true only for a logged-in user viewing
        /// an account booking. On the itineraryDoc path it stays true.
        /// </summary>
        public bool IsPrivateNotesAvailable
        {
            get { return m_isPrivateNotesAvailable; }
            set { SetProperty(ref m_isPrivateNotesAvailable, value); }
        }

        private bool m_isOutstandingBalanceAboveZero;
        /// <summary>
        /// Only set to true in GetPriceSummaryData, so a later balance of zero does not clear it.
        /// </summary>
        public bool IsOutstandingBalanceAboveZero
        {
            get { return m_isOutstandingBalanceAboveZero; }
            set { SetProperty(ref m_isOutstandingBalanceAboveZero, value); }
        }

        private bool m_isRefundDue;
        /// <summary>
        /// Only set to true, when Pricing.Outstanding is below zero.
        /// </summary>
        public bool IsRefundDue
        {
            get { return m_isRefundDue; }
            set { SetProperty(ref m_isRefundDue, value); }
        }

        private DateTime? m_balanceDueDate;
        /// <summary>
        /// Left at its previous value when the document has no balance due date.
        /// </summary>
        public DateTime? BalanceDueDate
        {
            get { return m_balanceDueDate; }
            set { SetProperty(ref m_balanceDueDate, value); }
        }

        private bool m_showFinancialProtectionInfo;
        /// <summary>
        /// Set to true when the document has an AtolCertificates node. This is how the financial
        /// protection item is shown, since it is filtered out of the miscellaneous list.
        /// </summary>
        public bool ShowFinancialProtectionInfo
        {
            get { return m_showFinancialProtectionInfo; }
            set { SetProperty(ref m_showFinancialProtectionInfo, value); }
        }

        private ObservableCollection<Miscellaneous> m_miscellaneousProducts;
        public ObservableCollection<Miscellaneous> MiscellaneousProducts
        {
            get { return m_miscellaneousProducts; }
            set { SetProperty(ref m_miscellaneousProducts, value); }
        }

        private ObservableCollection<Cancellation> m_cancellations;
        public ObservableCollection<Cancellation> Cancellations
        {
            get { return m_cancellations; }
            set { SetProperty(ref m_cancellations, value); }
        }

        private ObservableCollection<string> m_amendments;
        public ObservableCollection<string> Amendments
        {
            get { return m_amendments; }
            set { SetProperty(ref m_amendments, value); }
        }

        private bool m_isPaymentsLastSection;
        /// <summary>
        /// True when at least one price summary section follows Payments, so the view can draw a
        /// separating border. It is only ever set to true.
        /// </summary>
        public bool IsPaymentsNotLastSection
        {
            get { return m_isPaymentsLastSection; }
            set { SetProperty(ref m_isPaymentsLastSection, value); }
        }

        private bool m_isMiscItemsLastSection;
        /// <summary>
        /// True when at least one section follows the miscellaneous items. Like the payments flag,
        /// it is only ever set to true.
        /// </summary>
        public bool IsMiscItemsNotLastSection
        {
            get { return m_isMiscItemsLastSection; }
            set { SetProperty(ref m_isMiscItemsLastSection, value); }
        }
        
        /// <summary>
        /// Runs the page load. It sets the title and warning texts, takes one of the two input
        /// paths, fills from cached data, then checks for newer booking details. Being async void,
        /// it hands control back to the navigation framework at its first await. base.Initialize
        /// runs only after all the awaited update work has finished.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            //  The Title won't get overwritten when clicking on back button from
            //  subsequent pages because Title is set here, so need to explicitly
            //  set here rather than in Xaml, otherwise Title will be 'My Notes' vm
            Title = AppResources.TravelAdviceTitlePage;

            // Passes Environment.NewLine as the first format argument, so any {0} placeholder in
            // the localized labels becomes a line break.
            CachedDocumentsAndAdviceOnViewWarningMessage = string.Format(AppResources.CachedDocumentsAndAdviceOnViewWarningMessageLabel, Environment.NewLine);
            CachedPriceSummaryOnViewWarningMessage = string.Format(AppResources.CachedPriceSummaryOnViewWarningMessageLabel, Environment.NewLine);

            // Booking path. IsBusy is set at once so the notes and things-to-do commands stay
            // disabled while cached data loads.
            if (parameters.ContainsKey("myBooking"))
            {
                IsBusy = true;
                // A null value under "myBooking" is allowed and skips all loading. A value of any
                // other type would throw InvalidCastException at this cast.
                m_myBooking = (Booking)parameters["myBooking"];

                if (m_myBooking != null)
                {
                    IsBookingOutOfSync = m_myBooking.IsOutOfSync;
                    IsBookingSuspended = m_myBooking.IsBookingSuspended;
                    // Both properties are computed from the flags just set, so their change must
                    // be raised by name for the bound warning views to update.
                    RaisePropertyChanged(nameof(IsBookingUnavailable));
                    RaisePropertyChanged(nameof(ShowCachedDocumentsAndAdviceOnViewWarningMessage));

                    // Private notes need a logged-in user and a booking that belongs to the
                    // account. Anything else hides them.
                    if (Settings.IsLoggedIn && m_myBooking.IsAccountBooking)
                    {
                        IsPrivateNotesAvailable = true;
                    }
                    else
                    {
                        IsPrivateNotesAvailable = false;
                    }

                    // Fills from the cached document first, so the page shows data before any
                    // network call. When the details are missing or marked AreNewDetailsSuspended,
                    // this fill is skipped and the constructor's empty collections remain until an
                    // update succeeds.
                    if (m_myBooking.BookingDetails != null && !m_myBooking.BookingDetails.AreNewDetailsSuspended)
                    {
                        //  Populate travel advice itinerary vouchers
                        await GetItineraryVouchersAsync();
                        //  Populate travel advice data items
                        GetTravelAdviceData(m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument);
                        //  Populate price summary
                        GetPriceSummaryData(m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument);
                    }
                        
                    // IsBusy has to be false before the update step, because
                    // CheckForUpdatedDocumentsAndAdviceDataAsync does nothing while IsBusy is
                    // true.
                    IsBusy = false;

                    if (m_myBooking?.BookingDetails != null)
                    {
                        //  If app was upgraded, we have two alternative with re-download stuff
                        var latestAppVersion = m_appDataHelper.GetApplicationVersionName();
                        // A stored app version that differs from the running one forces a blocking
                        // foreground refresh. A matching version only runs the background check,
                        // which alerts the user if newer details arrive.
                        if (m_myBooking.BookingDetails.CurrentAppVersion != latestAppVersion)
                        {
                            await ForegroundUpdateOfBookingDetailsAsync();
                        }
                        else
                        {
                            await CheckForUpdatedDocumentsAndAdviceDataAsync();
                        }
                    }
                    else
                    {
                        // A booking with no details at all has nothing cached to show, so it goes
                        // straight to the foreground refresh.
                        await ForegroundUpdateOfBookingDetailsAsync();
                    }
                }

                // Clears the busy state on the route where m_myBooking was null and nothing above
                // reset it.
                if (IsBusy)
                {
                    IsBusy = false;
                }
            }
            else if (parameters.ContainsKey("itineraryDoc"))
            {
                // Direct document path: fills synchronously and never checks for updates.
                // m_myBooking stays null, so the things-to-do command does nothing and no vouchers
                // are built.
                IsBusy = true;
                var itineraryDoc = (ItineraryDocument)parameters["itineraryDoc"];
                GetTravelAdviceData(itineraryDoc);
                GetPriceSummaryData(itineraryDoc);
                IsBusy = false;
            }

            base.Initialize(parameters);
        }

        /// <summary>
        /// Cancels the in-flight background update when the user leaves the page. The flag limits
        /// this to the background check, so a foreground refresh is not touched.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            if (m_isCheckingForUpdatesInBackground)
            {
                //  Cancel task if in progress
                m_cancellationTokenSource?.Cancel();
            }

            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Disposes a cancellation source that is still live if the page is destroyed during a
        /// background check. Otherwise the field is already null and nothing happens.
        /// </summary>
        public override void Destroy()
        {
            //  Dispose of cancellation token if not null
            m_cancellationTokenSource?.Dispose();

            base.Destroy();
        }

        #region --- MyNotes Commands ---
        private DelegateCommand<string> m_myNotesExpanderTappedCommand;

        /// <summary>
        /// Created on first access and cached. ObservesProperty makes Prism re-evaluate CanExecute
        /// whenever IsBusy changes, so the bound control enables and disables with the busy state.
        /// </summary>
        public DelegateCommand<string> MyNotesExpanderTappedCommand =>
            m_myNotesExpanderTappedCommand ?? (m_myNotesExpanderTappedCommand = new DelegateCommand<string>(ExecuteMyNotesExpanderTappedCommand, CanExecuteMyNotesExpanderTappedCommand).ObservesProperty(() => IsBusy));

        private bool CanExecuteMyNotesExpanderTappedCommand(string parameter)
        {
            return !IsBusy;
        }

        /// <summary>
        /// Checks IsBusy again because the command can still be invoked directly even when
        /// CanExecute is false. The booking is passed under the key "booking", not "myBooking".
        /// </summary>
        private async void ExecuteMyNotesExpanderTappedCommand(string parameter)
        {
            if (!IsBusy)
            {
                var navigationParams = new NavigationParameters
                {
                    //  Pass booking through to My Notes VM
                    {"booking", m_myBooking}
                };

                await m_navigationService.NavigateAsync("MyNotesPage", navigationParams, useModalNavigation: false);
            }
        }
        #endregion

        #region --- Things To Do Commands ---
        private DelegateCommand<string> m_thingsToDoExpanderTappedCommand;

        public DelegateCommand<string> ThingsToDoExpanderTappedCommand =>
            m_thingsToDoExpanderTappedCommand ?? (m_thingsToDoExpanderTappedCommand = new DelegateCommand<string>(ExecuteThingsToDoExpanderTappedCommand, CanExecuteThingsToDoExpanderTappedCommand).ObservesProperty(() => IsBusy));

        private bool CanExecuteThingsToDoExpanderTappedCommand(string parameter)
        {
            return !IsBusy;
        }

        /// <summary>
        /// Navigates only when a booking is loaded. On the itineraryDoc path the tap does nothing.
        /// </summary>
        private async void ExecuteThingsToDoExpanderTappedCommand(string parameter)
        {
            if (m_myBooking != null)
            {
                var navigationParams = new NavigationParameters
                {
                    //  Pass booking through to destination VM
                    {"myBooking", m_myBooking}
                };

                await m_navigationService.NavigateAsync("ThingsToDoPage", navigationParams, useModalNavigation: false);
            }
        }
        #endregion

        #region --- Expander Tapped Command ---
        private DelegateCommand<string> m_expanderTappedCommand;

        /// <summary>
        /// Never disabled, so expander taps are logged even while IsBusy is true.
        /// </summary>
        public DelegateCommand<string> ExpanderTappedCommand =>
            m_expanderTappedCommand ?? (m_expanderTappedCommand = new DelegateCommand<string>(ExecuteExpanderTappedCommand, CanExecuteExpanderTappedCommand));

        private bool CanExecuteExpanderTappedCommand(string parameter)
        {
            return true;
        }

        /// <summary>
        /// The parameter is compared with the localized header strings, so the view must pass
        /// exactly the same AppResources text. Null, empty or unmatched text logs nothing. Each
        /// event records the short booking ref from Settings and the login id.
        /// </summary>
        private void ExecuteExpanderTappedCommand(string parameter)
        {
            if (!string.IsNullOrEmpty(parameter))
            {
                if (parameter == AppResources.PriceSummaryHeaderExpander)
                {
                    //  Log expand of price summary section
                    Analytics.TrackEvent(PriceSummaryExpanderTapped,
                        new Dictionary<string, string>
                        {
                            { "BookingRef", Settings.CurrentContactShortBookingRef },
                            { "LoginId", Settings.LoginId.ToString() }
                        });
                }
                else if (parameter == AppResources.MyNotesHeaderExpander)
                {
                    //  Log expand of my notes section
                    Analytics.TrackEvent(MyNotesExpanderTapped,
                        new Dictionary<string, string>
                        {
                            { "BookingRef", Settings.CurrentContactShortBookingRef },
                            { "LoginId", Settings.LoginId.ToString() }
                        });
                }
                else if (parameter == AppResources.VouchersHeaderExpander)
                {
                    //  Log expand of vouchers section
                    Analytics.TrackEvent(VouchersExpanderTapped,
                        new Dictionary<string, string>
                        {
                            { "BookingRef", Settings.CurrentContactShortBookingRef },
                            { "LoginId", Settings.LoginId.ToString() }
                        });
                }
                else if (parameter == AppResources.PassportsAndVisasHeaderExpander)
                {
                    //  Log expand of passports and visas section
                    Analytics.TrackEvent(PassportsAndVisasExpanderTapped,
                        new Dictionary<string, string>
                        {
                            { "BookingRef", Settings.CurrentContactShortBookingRef },
                            { "LoginId", Settings.LoginId.ToString() }
                        });
                }
                else if (parameter == AppResources.ThingsToDoHeaderExpander)
                {
                    //  Log expand of things to do section
                    Analytics.TrackEvent(ThingsToDoExpanderTapped,
                        new Dictionary<string, string>
                        {
                            { "BookingRef", Settings.CurrentContactShortBookingRef },
                            { "LoginId", Settings.LoginId.ToString() }
                        });
                }
                else if (parameter == AppResources.HealthAndSafetyHeaderExpander)
                {
                    //  Log expand of health and safety section
                    Analytics.TrackEvent(HealthAndSafetyExpanderTapped,
                        new Dictionary<string, string>
                        {
                            { "BookingRef", Settings.CurrentContactShortBookingRef },
                            { "LoginId", Settings.LoginId.ToString() }
                        });
                }
                else if (parameter == AppResources.BookingConditionsHeaderExpander)
                {
                    //  Log expand of booking conditions section
                    Analytics.TrackEvent(BookingConditionsExpanderTapped,
                        new Dictionary<string, string>
                        {
                            { "BookingRef", Settings.CurrentContactShortBookingRef },
                            { "LoginId", Settings.LoginId.ToString() }
                        });
                }
                else if (parameter == AppResources.BaggageAllowanceHeaderExpander)
                {
                    //  Log expand of baggage allowance section
                    Analytics.TrackEvent(BaggageAllowanceExpanderTapped,
                        new Dictionary<string, string>
                        {
                            { "BookingRef", Settings.CurrentContactShortBookingRef },
                            { "LoginId", Settings.LoginId.ToString() }
                        });
                }
            }
        }
        #endregion

        #region --- Voucher Command ---
        private DelegateCommand<ItineraryVoucher> m_voucherCommand;

        /// <summary>
        /// Never disabled. The tapped ItineraryVoucher is the parameter, and its Type chooses the
        /// branch. A null parameter matches no branch and does nothing.
        /// </summary>
        public DelegateCommand<ItineraryVoucher> VoucherCommand =>
            m_voucherCommand ?? (m_voucherCommand = new DelegateCommand<ItineraryVoucher>(ExecuteVoucherCommand, CanExecuteVoucherCommand));

        private bool CanExecuteVoucherCommand(ItineraryVoucher parameter)
        {
            return true;
        }

        /// <summary>
        /// Each branch follows the same pattern. If the product's voucher is not ready, it logs the
        /// status and shows an alert. Otherwise it logs the tap and navigates to the matching
        /// voucher page with the product, the booking node id and the full voucher list.
        /// </summary>
        private async void ExecuteVoucherCommand(ItineraryVoucher parameter)
        {
            if (parameter?.Type == ItineraryVoucher.VoucherType.Hotel)
            {
                var hotelStart = parameter.ItineraryProduct as HotelStart;
                if (hotelStart != null)
                {
                    // A hotel voucher stands for one room, so the room is looked up by the
                    // voucher's ProductId. If no room matches, the tap is silently ignored.
                    var displayRoom = GetRoomFromHotelProduct(hotelStart, parameter.ProductId);
                    if (displayRoom != null)
                    {
                        if (!displayRoom.VoucherReady)
                        {
                            string msgLbl;
                            // When the room's BookingStatus.Vouchers holds text, it is appended
                            // directly after the due-date label. For example, a value of "in 2
                            // weeks" yields that label followed by "in 2 weeks". Blank or null
                            // text falls back to the plain not-ready message.
                            if (!string.IsNullOrWhiteSpace(displayRoom.BookingStatus.Vouchers))
                            {
                                msgLbl = $"{AppResources.VoucherNotReadyDueDateMessageAlert}{displayRoom.BookingStatus.Vouchers}";
                            }
                            else
                            {
                                msgLbl = AppResources.VoucherNotReadyMessageAlert;
                            }
                            
                            Analytics.TrackEvent(HotelVoucherButtonTapped,
                                new Dictionary<string, string>
                                {
                                    { "Status", $"Voucher not ready yet: {msgLbl}" },
                                    { HotelNameKey, hotelStart.Name },
                                    { "BookingRef", m_myBooking.ShortRef },
                                    { "LoginId", Settings.LoginId.ToString() }
                                });

                            await m_dialogService.DisplayAlertAsync(AppResources.VoucherNotReadyTitleAlert, msgLbl, AppResources.CancelBtnAlert);
                        }
                        else
                        {
                            Analytics.TrackEvent(HotelVoucherButtonTapped,
                                new Dictionary<string, string>
                                {
                                    { HotelNameKey, hotelStart.Name },
                                    { "BookingRef", m_myBooking.ShortRef },
                                    { "LoginId", Settings.LoginId.ToString() }
                                });

                            // Wraps the hotel product for the voucher page and fixes the tapped
                            // room as its display room, so the page shows that room rather than
                            // the hotel's default one.
                            var hotelStartViewModel = new HotelStartViewModel(hotelStart)
                            {
                                //  Assign selected room to view model
                                MyDisplayRoom = displayRoom
                            };
                            // Any status other than the exact string "Confirmed" is shown in red.
                            // For example, "Pending" turns red, while "Confirmed" keeps the
                            // default colour.
                            if (hotelStartViewModel.MyDisplayRoom?.BookingStatus.Status != "Confirmed")
                            {
                                hotelStartViewModel.StatusColor = Color.Red;
                            }
                            hotelStartViewModel.IsLast = hotelStart.IsLast;

                            //  Navigate to Hotel Voucher Page with booking and by-passing xml deserialization
                            var navigationParams = new NavigationParameters
                            {
                                { "hotelStartViewModel", hotelStartViewModel},
                                { "bookingNodeId", m_myBooking.Id },
                                { "itineraryVouchers", m_myItineraryVouchers}
                            };

                            await m_navigationService.NavigateAsync("HotelVoucherPage", navigationParams);
                        }
                    }
                }
            }
            else if (parameter?.Type == ItineraryVoucher.VoucherType.Tour)
            {
                // The not-ready alert appears only when the product casts to TourStart and its
                // voucher is not ready. Otherwise the else branch navigates.
                var tourStart = parameter.ItineraryProduct as TourStart;
                if (tourStart != null && !tourStart.VoucherReady)
                {
                    string msgLbl;
                    if (!string.IsNullOrWhiteSpace(tourStart.BookingStatus.Vouchers))
                    {
                        msgLbl = $"{AppResources.VoucherNotReadyDueDateMessageAlert}{tourStart.BookingStatus.Vouchers}";
                    }
                    else
                    {
                        msgLbl = AppResources.VoucherNotReadyMessageAlert;
                    }
                    
                    Analytics.TrackEvent(TourVoucherButtonTapped,
                        new Dictionary<string, string>
                        {
                            { "Status", $"Voucher not ready yet: {msgLbl}" },
                            { "BookingRef", m_myBooking.ShortRef },
                            { "LoginId", Settings.LoginId.ToString() }
                        });

                    await m_dialogService.DisplayAlertAsync(AppResources.VoucherNotReadyTitleAlert, msgLbl, AppResources.CancelBtnAlert);
                }
                else
                {
                    Analytics.TrackEvent(TourVoucherButtonTapped,
                        new Dictionary<string, string>
                        {
                            { "BookingRef", m_myBooking.ShortRef },
                            { "LoginId", Settings.LoginId.ToString() }
                        });

                    //  Navigate to Tour Voucher Page with booking and by-passing xml deserialization
                    var navigationParams = new NavigationParameters
                    {
                        { "tourStartProduct", tourStart },
                        { "bookingNodeId", m_myBooking.Id },
                        { "itineraryVouchers", m_myItineraryVouchers}
                    };

                    await m_navigationService.NavigateAsync("TourVoucherPage", navigationParams);
                }
            }
            else if (parameter?.Type == ItineraryVoucher.VoucherType.Car)
            {
                // Same pattern for car hire. The ready branch passes the product under
                // "carStartProduct".
                var carStart = parameter.ItineraryProduct as CarStart;
                if (carStart != null && !carStart.VoucherReady)
                {
                    string msgLbl;
                    if (!string.IsNullOrWhiteSpace(carStart.BookingStatus.Vouchers))
                    {
                        msgLbl = $"{AppResources.VoucherNotReadyDueDateMessageAlert}{carStart.BookingStatus.Vouchers}";
                    }
                    else
                    {
                        msgLbl = AppResources.VoucherNotReadyMessageAlert;
                    }

                    Analytics.TrackEvent(CarHireVoucherButtonTapped,
                        new Dictionary<string, string>
                        {
                            { "Status", $"Voucher not ready yet: {msgLbl}" },
                            { "BookingRef", m_myBooking.ShortRef },
                            { "LoginId", Settings.LoginId.ToString() }
                        });

                    await m_dialogService.DisplayAlertAsync(AppResources.VoucherNotReadyTitleAlert, msgLbl, AppResources.CancelBtnAlert);
                }
                else
                {
                    Analytics.TrackEvent(CarHireVoucherButtonTapped,
                        new Dictionary<string, string>
                        {
                            { "BookingRef", m_myBooking.ShortRef },
                            { "LoginId", Settings.LoginId.ToString() }
                        });

                    //  Navigate to Car Hire Voucher Page with booking and by-passing xml deserialization
                    var navigationParams = new NavigationParameters
                    {
                        { "carStartProduct", carStart },
                        { "bookingNodeId", m_myBooking.Id },
                        { "itineraryVouchers", m_myItineraryVouchers}
                    };

                    await m_navigationService.NavigateAsync("CarHireVoucherPage", navigationParams);
                }
            }
            else if (parameter?.Type == ItineraryVoucher.VoucherType.Excursion)
            {
                // Excursions follow the same not-ready or navigate pattern, passing the product
                // under "excursionProduct".
                var excursionProduct = parameter.ItineraryProduct as Excursion;
                if (!excursionProduct.VoucherReady)
                {
                    string msgLbl;
                    if (!string.IsNullOrWhiteSpace(excursionProduct.BookingStatus.Vouchers))
                    {
                        msgLbl = $"{AppResources.VoucherNotReadyDueDateMessageAlert}{excursionProduct.BookingStatus.Vouchers}";
                    }
                    else
                    {
                        msgLbl = AppResources.VoucherNotReadyMessageAlert;
                    }

                    Analytics.TrackEvent(ExcursionVoucherButtonTapped,
                        new Dictionary<string, string>
                        {
                            { "Status", $"Voucher not ready yet: {msgLbl}" },
                            { "BookingRef", m_myBooking.ShortRef },
                            { "LoginId", Settings.LoginId.ToString() }
                        });

                    await m_dialogService.DisplayAlertAsync(AppResources.VoucherNotReadyTitleAlert, msgLbl, AppResources.CancelBtnAlert);
                }
                else
                {
                    Analytics.TrackEvent(ExcursionVoucherButtonTapped,
                        new Dictionary<string, string>
                        {
                            { "BookingRef", m_myBooking.ShortRef },
                            { "LoginId", Settings.LoginId.ToString() }
                        });

                    //  Navigate to Excursion Voucher Page and by-pass xml deserialization
                    var navigationParams = new NavigationParameters
                    {
                        { "excursionProduct", excursionProduct },
                        { "bookingNodeId", m_myBooking.Id },
                        { "itineraryVouchers", m_myItineraryVouchers}
                    };

                    await m_navigationService.NavigateAsync("ExcursionVoucherPage", navigationParams);
                }
            }
            else if (parameter?.Type == ItineraryVoucher.VoucherType.Transfer)
            {
                // Transfers follow the same pattern, passing the product under
                // "transferStartProduct".
                var transferStart = parameter.ItineraryProduct as TransferStart;
                if (transferStart != null && !transferStart.VoucherReady)
                {
                    string msgLbl;
                    if (!string.IsNullOrWhiteSpace(transferStart.BookingStatus.Vouchers))
                    {
                        msgLbl = $"{AppResources.VoucherNotReadyDueDateMessageAlert}{transferStart.BookingStatus.Vouchers}";
                    }
                    else
                    {
                        msgLbl = AppResources.VoucherNotReadyMessageAlert;
                    }

                    Analytics.TrackEvent(TransferVoucherButtonTapped,
                        new Dictionary<string, string>
                        {
                            { "Status", $"Voucher not ready yet: {msgLbl}" },
                            { "BookingRef", m_myBooking.ShortRef },
                            { "LoginId", Settings.LoginId.ToString() }
                        });

                    await m_dialogService.DisplayAlertAsync(AppResources.VoucherNotReadyTitleAlert, msgLbl, AppResources.CancelBtnAlert);
                }
                else
                {
                    Analytics.TrackEvent(TransferVoucherButtonTapped,
                        new Dictionary<string, string>
                        {
                            { "BookingRef", m_myBooking.ShortRef },
                            { "LoginId", Settings.LoginId.ToString() }
                        });

                    //  Navigate to Transfer Voucher Page and by-pass xml deserialization
                    var navigationParams = new NavigationParameters
                    {
                        { "transferStartProduct", transferStart },
                        { "bookingNodeId", m_myBooking.Id },
                        { "itineraryVouchers", m_myItineraryVouchers}
                    };

                    await m_navigationService.NavigateAsync("TransferVoucherPage", navigationParams);
                }
            }
            else if (parameter?.Type == ItineraryVoucher.VoucherType.GreenFee)
            {
                // Green fee products follow the same pattern, passing the product under
                // "greenFeeProduct".
                var greenFeeProduct = parameter.ItineraryProduct as GreenFee;
                if (!greenFeeProduct.VoucherReady)
                {
                    string msgLbl;
                    if (!string.IsNullOrWhiteSpace(greenFeeProduct.BookingStatus.Vouchers))
                    {
                        msgLbl = $"{AppResources.VoucherNotReadyDueDateMessageAlert}{greenFeeProduct.BookingStatus.Vouchers}";
                    }
                    else
                    {
                        msgLbl = AppResources.VoucherNotReadyMessageAlert;
                    }

                    Analytics.TrackEvent(GreenFeeVoucherButtonTapped,
                        new Dictionary<string, string>
                        {
                            { "Status", $"Voucher not ready yet: {msgLbl}" },
                            { "BookingRef", m_myBooking.ShortRef },
                            { "LoginId", Settings.LoginId.ToString() }
                        });

                    await m_dialogService.DisplayAlertAsync(AppResources.VoucherNotReadyTitleAlert, msgLbl, AppResources.CancelBtnAlert);
                }
                else
                {
                    Analytics.TrackEvent(GreenFeeVoucherButtonTapped,
                        new Dictionary<string, string>
                        {
                            { "BookingRef", m_myBooking.ShortRef },
                            { "LoginId", Settings.LoginId.ToString() }
                        });

                    //  Navigate to Green Fee Voucher Page and by-pass xml deserialization
                    var navigationParams = new NavigationParameters
                    {
                        { "greenFeeProduct", greenFeeProduct },
                        { "bookingNodeId", m_myBooking.Id },
                        { "itineraryVouchers", m_myItineraryVouchers}
                    };

                    await m_navigationService.NavigateAsync("GreenFeeVoucherPage", navigationParams);
                }
            }

        }
        #endregion

        #region --- INITIAL PRIVATE HELPER METHODS ---
        /// <summary>
        /// Fills the passenger-document and advice properties from one itinerary document. Each
        /// document node comes either as a single item or as an array. The single form is checked
        /// first and wins, and when neither is present the collection is set to null to mean "no
        /// data". A null document leaves every collection null and marks the booking as non-UK.
        /// </summary>
        private void GetTravelAdviceData(ItineraryDocument itineraryDoc)
        {
            //  Check if we can show all the flight and passenger-specific travel advice data
            if (itineraryDoc?.BookingInfo?.Currency?.Code != GBPCode)
            {
                // A null document or a missing currency also lands here, because null is not equal
                // to "GBP".
                IsNonUkBooking = true;

                if (itineraryDoc?.BookingInfo?.Currency?.Code == CADCode)
                {
                    //   Canadian booking
                    IsCanadianBooking = true;
                }
                else if (itineraryDoc?.BookingInfo?.Currency?.Code == USDCode)
                {
                    //   US booking
                    IsUsaBooking = true;
                }
                else if (itineraryDoc?.BookingInfo?.Currency?.Code == EireCode)
                {
                    //   Eire booking
                    IsEireBooking = true;
                }
            }

            //  Start each advice collection afresh so a refill replaces the items
            StatusCodes = new ObservableCollection<Status>();
            Passports = new ObservableCollection<Passport>();
            Visas = new ObservableCollection<Passport>();
            Tickets = new ObservableCollection<Voucher>();
            RailCodes = new ObservableCollection<string>();
            Vaccinations = new ObservableCollection<Vaccination>();
            HealthAdviceItems = new ObservableCollection<HealthAdvice>();

            //  Check if we have any Passengers
            if (itineraryDoc?.AdditionalInfo?.Status.Type != null)
            {
                //  We have only one passenger
                StatusCodes.Add(itineraryDoc.AdditionalInfo.Status.Type);
            }
            else if (itineraryDoc?.AdditionalInfo?.Status.TypeArray != null)
            {
                //   We have many passengers
                foreach (var thisStatusCode in itineraryDoc.AdditionalInfo.Status.TypeArray)
                {
                    // Each status entry in the array is added in document order.
                    StatusCodes.Add(thisStatusCode);
                }
            }
            else
            {
                // Null rather than empty, so the visibility check at the end treats the section as
                // having no passenger statuses.
                StatusCodes = null;
            }
            RaisePropertyChanged(nameof(StatusCodes));

            //  Passport details
            if (itineraryDoc?.AdditionalInfo?.Passport.PassportClass != null)
            {
                //  We have only one passport
                Passports.Add(itineraryDoc.AdditionalInfo.Passport.PassportClass);
            }
            else if (itineraryDoc?.AdditionalInfo?.Passport.PassportArray != null)
            {
                foreach (var thisPassport in itineraryDoc.AdditionalInfo.Passport.PassportArray)
                {
                    // Passport entries are added in document order.
                    Passports.Add(thisPassport);
                }
            }
            else
            {
                Passports = null;
            }
            RaisePropertyChanged(nameof(Passports));

            //  Visa details
            if (itineraryDoc?.AdditionalInfo?.Visa.PassportClass != null)
            {
                //  Only one visa
                Visas.Add(itineraryDoc.AdditionalInfo.Visa.PassportClass);
            }
            else if (itineraryDoc?.AdditionalInfo?.Visa.PassportArray != null)
            {
                foreach (var thisVisa in itineraryDoc.AdditionalInfo.Visa.PassportArray)
                {
                    // Visa entries are added in document order.
                    Visas.Add(thisVisa);
                }
            }
            else
            {
                Visas = null;
            }
            RaisePropertyChanged(nameof(Visas));

            //  Show secure data section if required
            if (itineraryDoc?.BookingInfo != null)
            {
                // Taken only from BookingInfo. Without BookingInfo the flag keeps whatever value
                // it had before.
                ShowSecureFlightPassengerData = itineraryDoc.BookingInfo.SfpdRequired;
            }

            //  Only show Tickets section if we have an Outward flight
            if (itineraryDoc?.AdditionalInfo?.Voucher.VoucherClass != null)
            {
                //  Show only outward e-ticket documents, as they will be accompanied by return e-ticket documents
                var ticket = itineraryDoc.AdditionalInfo.Voucher.VoucherClass;
                // A single voucher is added only if its Type is "O". Any other type leaves Tickets
                // empty but not null.
                if (ticket.Type == VoucherTypeO)
                {
                    Tickets.Add(ticket);
                }
            }
            else if (itineraryDoc?.AdditionalInfo?.Voucher.VoucherArray != null)
            {
                // From the array, only vouchers of type "O" are kept. For example, types "O", "R",
                // "O" give two tickets.
                foreach (var ticket in itineraryDoc.AdditionalInfo.Voucher.VoucherArray)
                {
                    //  Show only outward e-ticket documents, as they will be accompanied by return e-ticket documents
                    if (ticket.Type == VoucherTypeO)
                    {
                        Tickets.Add(ticket);
                    }
                }
            }
            else
            {
                Tickets = null;
            }
            RaisePropertyChanged(nameof(Tickets));

            //  Online check-in info
            if (itineraryDoc?.AdditionalInfo?.OnlineCheckIn != null)
            {
                // The raw check-in text. A blank but non-null value is stored, but it does not
                // count toward section visibility.
                OnlineCheckInInfo = itineraryDoc.AdditionalInfo.OnlineCheckIn;
            }
            else
            {
                OnlineCheckInInfo = null;
            }

            //  Rail ticket codes
            if (itineraryDoc?.AdditionalInfo?.RailCoding.String != null)
            {
                // Rail codes use the same single-string or string-array shape as the other nodes.
                RailCodes.Add(itineraryDoc.AdditionalInfo.RailCoding.String);
            }
            else if (itineraryDoc?.AdditionalInfo?.RailCoding.StringArray != null)
            {
                foreach (var railCode in itineraryDoc.AdditionalInfo.RailCoding.StringArray)
                {
                    RailCodes.Add(railCode);
                }
            }
            else
            {
                RailCodes = null;
            }
            RaisePropertyChanged(nameof(RailCodes));

            // Set to true as soon as the VaccinationInfo node exists. It is never set to false
            // here.
            if (itineraryDoc?.AdditionalInfo?.VaccinationInfo != null)
            {
                //  Is there any vaccination info available
                IsVaccinationsInfoAvailable = true;
            }
            //  Vaccination script
            VaccinationScript = itineraryDoc?.AdditionalInfo?.VaccinationInfo?.Script;
            //  Vaccination Url 1
            if (itineraryDoc?.AdditionalInfo?.VaccinationInfo?.Url1 != null)
            {
                // Only non-null Url1 values are processed, so a missing Url1 keeps the previous
                // text.
                var url1 = itineraryDoc.AdditionalInfo.VaccinationInfo.Url1;
                if (url1.StartsWith("http"))
                {
                    //  Wrap in href tags so we can append 'target' attribute to open in external browser when tapped
                    VaccinationUrl1 = $@"<a href={url1} target=""_blank"">{url1.Replace(@"http://", "").Replace(@"https://", "")}</a>";
                }
                else
                {
                    VaccinationUrl1 = url1;
                }
            }
            //  Vaccination Url 2
            if (itineraryDoc?.AdditionalInfo?.VaccinationInfo?.Url2 != null)
            {
                // Url2 goes through the same anchor-or-raw rule as Url1.
                var url2 = itineraryDoc?.AdditionalInfo?.VaccinationInfo?.Url2;
                if (url2.StartsWith("http"))
                {
                    //  Wrap in href tags so we can append 'target' attribute to open in external browser when tapped
                    VaccinationUrl2 = $@"<a href={url2} target=""_blank"">{url2.Replace(@"http://", "").Replace(@"https://", "")}</a>";
                }
                else
                {
                    VaccinationUrl2 = url2;
                }
            }
            //  Vaccinations
            if (itineraryDoc?.AdditionalInfo?.VaccinationInfo?.Vaccinations.VaccinationClass != null)
            {
                // A single vaccination entry is added on its own. An array adds every entry in
                // order.
                Vaccinations.Add(itineraryDoc.AdditionalInfo.VaccinationInfo.Vaccinations.VaccinationClass);
            }
            else if (itineraryDoc?.AdditionalInfo?.VaccinationInfo?.Vaccinations.VaccinationArray != null)
            {
                foreach (var vaccination in itineraryDoc.AdditionalInfo.VaccinationInfo.Vaccinations.VaccinationArray)
                {
                    Vaccinations.Add(vaccination);
                }
            }
            else
            {
                Vaccinations = null;
            }
            RaisePropertyChanged(nameof(Vaccinations));

            //  Check if we have any Health and Safety advice
            if (itineraryDoc?.AdditionalInfo?.HealthAdvice.Type != null)
            {
                //  We have only one total advice item type
                HealthAdviceItems.Add(itineraryDoc.AdditionalInfo.HealthAdvice.Type);
            }
            else if (itineraryDoc?.AdditionalInfo?.HealthAdvice.TypeArray != null)
            {
                //   We have many advice item types
                foreach (var thisHealthAdviceItem in itineraryDoc.AdditionalInfo.HealthAdvice.TypeArray)
                {
                    // Health advice items are added in document order.
                    HealthAdviceItems.Add(thisHealthAdviceItem);
                }
            }
            else
            {
                HealthAdviceItems = null;
            }
            RaisePropertyChanged(nameof(HealthAdviceItems));

            //  Booking Conditions
            if (itineraryDoc?.BookingInfo?.Conditions != null)
            {
                var conditions = itineraryDoc?.BookingInfo?.Conditions;
                // For a link, the localized intro label comes first, then the anchor with the
                // scheme prefix stripped from its visible text. Plain text is shown without the
                // intro label.
                if (conditions.StartsWith("http"))
                {
                    //  Wrap links in href tags so we can append 'target' attribute to open in external browser when tapped
                    BookingConditions =
                        $@"{AppResources.BookingConditionsIntroMessageLabel}<a href={conditions} target=""_blank"">{conditions.Replace(@"http://", "").Replace(@"https://", "")}</a>";
                }
                else
                {
                    BookingConditions = conditions;
                }
            }

            //  Atol Certificates
            if (itineraryDoc?.BookingInfo?.PaperType == PaperType1)
            {
                // PaperType 1 or 2 appends its own message after the intro label. For example,
                // PaperType 2 gives the intro label followed by the PaperType2 text.
                AtolCertificates = $"{AppResources.AtolCertificatesIntroMessageLabel}{AppResources.AtolCertificatesPaperType1MessageLabel}";
            }
            else if (itineraryDoc?.BookingInfo?.PaperType == PaperType2)
            {
                AtolCertificates = $"{AppResources.AtolCertificatesIntroMessageLabel}{AppResources.AtolCertificatesPaperType2MessageLabel}";
            }
            else
            {
                AtolCertificates = AppResources.AtolCertificatesIntroMessageLabel;
            }

            //  Passports and Visas section
            if (StatusCodes != null || Passports != null || Visas != null || Tickets != null || ShowSecureFlightPassengerData || !string.IsNullOrWhiteSpace(OnlineCheckInInfo) || RailCodes != null)
            {
                // Any one present value is enough. For example, only non-blank online check-in
                // text shows the section. An empty but non-null Tickets collection also counts,
                // and the flag is never set back to false.
                IsPassportsAndVisasSectionVisible = true;
            }
        }

        /// <summary>
        /// Builds the price summary. Each collection here is
        /// recreated if it was set to null, or cleared otherwise, before it is filled, so a refresh
        /// after an update replaces the items instead of adding to them.
        /// </summary>
        private void GetPriceSummaryData(ItineraryDocument itineraryDoc)
        {
            //  Client Ref
            ClientRef = itineraryDoc?.BookingInfo?.ClientRef;
            //  Cost Centre
            CostCentre = itineraryDoc?.BookingInfo?.CostCentre;
            //  Currency
            CurrencySymbol = itineraryDoc?.BookingInfo?.Currency?.Symbol;
            // The price summary starts by ensuring a collection exists to fill. An earlier fill
            // may have left it null.
            if (Payments == null)
            {
                Payments = new ObservableCollection<Payment>();
            }
            else
            {
                Payments.Clear();
            }
            //  Payments
            if (itineraryDoc?.Payments?.Payment.PaymentClass != null)
            {
                // A single payment is added on its own. An array adds every payment in order.
                Payments.Add(itineraryDoc.Payments.Payment.PaymentClass);
            }
            else if (itineraryDoc?.Payments?.Payment.PaymentArray != null)
            {
                foreach (var payment in itineraryDoc.Payments.Payment.PaymentArray)
                {
                    Payments.Add(payment);
                }
            }
            else
            {
                // Null marks "no payments" for the border flags at the end of this method.
                Payments = null;
            }
            //  Mark the last payment item so we can bind to a dodgy bottom border
            var lastPayment = Payments?.LastOrDefault();
            // Only the final payment is marked. For example, three payments mark just the third,
            // so the view draws its bottom border once.
            if (lastPayment != null)
            {
                lastPayment.IsLast = true;
            }
            RaisePropertyChanged(nameof(Payments));

            if (PricingItems == null)
            {
                PricingItems = new ObservableCollection<PricingItem>();
            }
            else
            {
                PricingItems.Clear();
            }
            //  Pricing Items
            if (itineraryDoc?.Pricing?.PricingItem.PricingItemClass != null)
            {
                //  Only one ItineraryPricing item
                PricingItems.Add(itineraryDoc.Pricing.PricingItem.PricingItemClass);
            }
            else if (itineraryDoc?.Pricing?.PricingItem.PricingItemArray != null)
            {
                // Pricing items are added in document order.
                foreach (var pricingItem in itineraryDoc.Pricing.PricingItem.PricingItemArray)
                {
                    PricingItems.Add(pricingItem);
                }
            }
            else
            {
                PricingItems = null;
            }
            RaisePropertyChanged(nameof(PricingItems));

            //  Now calculate outstanding balance value
            if (itineraryDoc?.Pricing?.Outstanding != null)
            {
                // For example, 120.50 sets the balance flag, -30 sets the refund flag, and 0 sets
                // neither. Flags set by an earlier fill are not cleared.
                OutstandingBalance = itineraryDoc.Pricing.Outstanding;
                if (OutstandingBalance > 0)
                {
                    IsOutstandingBalanceAboveZero = true;
                }
                else if (OutstandingBalance < 0)
                {
                    IsRefundDue = true;
                }
            }

            //  Balance Due Date
            if (itineraryDoc?.Pricing?.BalanceDueDate != null)
            {
                // Only copied when present, so a missing date keeps the earlier value.
                BalanceDueDate = itineraryDoc.Pricing.BalanceDueDate;
            }

            //  Miscellaneous Items
            if (MiscellaneousProducts == null)
            {
                MiscellaneousProducts = new ObservableCollection<Miscellaneous>();
            }
            else
            {
                MiscellaneousProducts.Clear();
            }

            // The single-item form goes through the same financial protection filter as the array
            // form.
            if (itineraryDoc?.Miscellaneous.Type != null)
            {
                //  Only one miscellaneous item
                var miscProduct = itineraryDoc.Miscellaneous.Type;

                //  Never show Financial Protection product in Miscellaneous Items section !
                if (miscProduct?.Description != FinanciaProtectionMiscProductDesc)
                {
                    MiscellaneousProducts.Add(miscProduct);
                }
            }
            else if (itineraryDoc?.Miscellaneous.TypeArray != null)
            {
                // For example, three items where one has the financial protection description
                // leave two items. If every item matches, the collection is empty but not null.
                foreach (var miscProduct in itineraryDoc.Miscellaneous.TypeArray)
                {
                    //  Never show Financial Protection product in Miscellaneous Items section !
                    if (miscProduct?.Description != FinanciaProtectionMiscProductDesc)
                    {
                        MiscellaneousProducts.Add(miscProduct);
                    }
                }
            }
            else
            {
                MiscellaneousProducts = null;
            }
            RaisePropertyChanged(nameof(MiscellaneousProducts));

            //  Show financial protection info separately
            if (itineraryDoc?.AtolCertificates != null)
            {
                // Driven by the AtolCertificates node rather than by the filtered miscellaneous
                // product.
                ShowFinancialProtectionInfo = true;
            }
            
            //  Cancellations
            if (Cancellations == null)
            {
                Cancellations = new ObservableCollection<Cancellation>();
            }
            else
            {
                Cancellations.Clear();
            }

            if (itineraryDoc?.Cancellations?.Cancellation.CancellationClass != null)
            {
                //  Only one cancellation item
                var cancellationProduct = itineraryDoc.Cancellations.Cancellation.CancellationClass;
                // The three helpers write the display fields PassengerName, FormattedDescription
                // and FormattedNotes onto each cancellation before it is added, so the view binds
                // to ready-made strings.
                GetCancellationPassengerName(cancellationProduct);
                GetFormattedCancellationDesc(cancellationProduct);
                GetFormattedCancellationNotes(cancellationProduct);
                Cancellations.Add(cancellationProduct);
            }
            else if (itineraryDoc?.Cancellations?.Cancellation.CancellationArray != null)
            {
                foreach (var cancellationProduct in itineraryDoc.Cancellations.Cancellation.CancellationArray)
                {
                    GetCancellationPassengerName(cancellationProduct);
                    GetFormattedCancellationDesc(cancellationProduct);
                    GetFormattedCancellationNotes(cancellationProduct);
                    Cancellations.Add(cancellationProduct);
                }
            }
            else
            {
                Cancellations = null;
            }
            RaisePropertyChanged(nameof(Cancellations));

            //  Amendments
            if (Amendments == null)
            {
                Amendments = new ObservableCollection<string>();
            }
            else
            {
                Amendments.Clear();
            }

            // Amendments are one string or an array of strings, each shown as its own line.
            if (itineraryDoc?.Amendments?.Amendment.String != null)
            {
                //  Only one line in amendments
                Amendments.Add(itineraryDoc.Amendments.Amendment.String);
            }
            else if (itineraryDoc?.Amendments?.Amendment.StringArray != null)
            {
                foreach (var amendment in itineraryDoc.Amendments.Amendment.StringArray)
                {
                    Amendments.Add(amendment);
                }
            }
            else
            {
                Amendments = null;
            }
            RaisePropertyChanged(nameof(Amendments));

            //  Set light borders around netmerchant stuff
            if (Payments != null
                && (MiscellaneousProducts != null
                || ShowFinancialProtectionInfo == true
                || Cancellations != null
                || Amendments != null))
            {
                // Payments get a border when any later section exists. For example, payments plus
                // amendments gives true, while null payments leave the flag as it was.
                IsPaymentsNotLastSection = true;
            }
            if (MiscellaneousProducts != null
                && (ShowFinancialProtectionInfo == true
                || Cancellations != null
                || Amendments != null))
            {
                // The same rule one section down. Miscellaneous items get a border only when
                // financial protection, cancellations or amendments follow them.
                IsMiscItemsNotLastSection = true;
            }
        }
        #endregion

        #region --- UPDATE BOOKING DETAILS METHODS ---
        /// <summary>
        /// Blocking refresh: IsBusy stays true for the whole call. Without internet or a reachable
        /// database it simply clears IsBusy and keeps the cached page.
        /// </summary>
        private async Task ForegroundUpdateOfBookingDetailsAsync()
        {
            IsBusy = true;
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                //  Check if database is online
                var isDbReachable = await m_statusDataService.IsDatabaseReachableAsync();
                if (isDbReachable == true)
                {
                    // The data service returns whether it updated the booking. The page is
                    // refilled only on true.
                    var didUpdateBooking = await m_bookingDataService.GetUpdatedBookingDetailsAsync(m_myBooking);
                    if (didUpdateBooking)
                    {
                        await CheckBookingStatusBeforeUpdatingDocumentsAndAdviceDataAsync();
                    }
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// Re-reads the status flags from m_myBooking after an update, raises the computed warning
        /// properties, and refills the page only when the booking is neither suspended nor out of
        /// sync. An unavailable booking keeps the cached view and its warnings.
        /// </summary>
        private async Task CheckBookingStatusBeforeUpdatingDocumentsAndAdviceDataAsync()
        {
            IsBookingOutOfSync = m_myBooking.IsOutOfSync;
            IsBookingSuspended = m_myBooking.IsBookingSuspended;
            RaisePropertyChanged(nameof(IsBookingUnavailable));
            RaisePropertyChanged(nameof(ShowCachedDocumentsAndAdviceOnViewWarningMessage));

            if (!IsBookingSuspended && !IsBookingOutOfSync)
            {
                //  This is done so docs and advice data is up-to-date
                await GetItineraryVouchersAsync();
                GetTravelAdviceData(m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument);
                GetPriceSummaryData(m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument);
            }
        }

        /// <summary>
        /// Background check used when the stored version matches the running app. It needs
        /// internet, a reachable database and IsBusy false. It runs with a cancellation source that
        /// OnNavigatedFrom can cancel.
        /// </summary>
        private async Task CheckForUpdatedDocumentsAndAdviceDataAsync()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var dbReachable = await m_statusDataService.IsDatabaseReachableAsync();
                if (dbReachable == true && IsBusy == false)
                {
                    m_isCheckingForUpdatesInBackground = true;
                    // A new source for each check. The flag set just before it lets
                    // OnNavigatedFrom know that cancelling applies.
                    m_cancellationTokenSource = new CancellationTokenSource();
                    var didUpdateBooking = await m_bookingDataService.GetUpdatedBookingDetailsAsync(m_myBooking, m_cancellationTokenSource);
                    // The source is released as soon as the call returns. Setting it to null makes
                    // later ?. calls in OnNavigatedFrom and Destroy do nothing.
                    m_cancellationTokenSource?.Dispose();
                    m_cancellationTokenSource = null;

                    if (didUpdateBooking)
                    {
                        // The user is told about the update before the page is refilled. IsBusy
                        // wraps the refill so the commands stay disabled meanwhile.
                        await m_dialogService.DisplayAlertAsync(AppResources.DocumentsAndAdviceUpdateNotificationTitleAlert, AppResources.DocumentsAndAdviceUpdateNotificationMessageAlert, AppResources.CancelBtnAlert);
                        IsBusy = true;
                        await CheckBookingStatusBeforeUpdatingDocumentsAndAdviceDataAsync();
                        IsBusy = false;
                    }
                    m_isCheckingForUpdatesInBackground = false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the voucher list from the booking. The extractor fills the two product lists
        /// passed to it, vouchers are derived from the sorted list, and the results are copied into
        /// the bound collection in place.
        /// </summary>
        private async Task GetItineraryVouchersAsync()
        {
            // The lists are cleared first because the extractor adds to the lists it is given.
            // Without this step, a second refresh would duplicate every product and voucher.
            m_itineraryProducts.Clear();
            m_sortedItineraryProducts.Clear();
            m_myItineraryVouchers.Clear();

            //  Get itinerary products from ItineraryJson
            await m_itineraryProductsExtractorService.GetItineraryProductsAsync(m_myBooking, m_itineraryProducts, m_sortedItineraryProducts);
            //  Get itinerary vouchers list from sorted itinerary products
            if (m_sortedItineraryProducts != null && m_sortedItineraryProducts.Count > 0)
            {
                // Vouchers are derived only when sorting produced at least one product. Otherwise
                // m_myItineraryVouchers stays empty.
                m_itineraryProductsExtractorService.GetItineraryVouchers(m_sortedItineraryProducts, m_myItineraryVouchers);
            }

            // The bound collection is cleared and refilled rather than replaced, so the view's
            // binding keeps the same instance.
            TravelItineraryVouchers.Clear();
            foreach (ItineraryVoucher vendorWithVoucher in m_myItineraryVouchers)
            {
                //  Populate the prime travel advice list
                TravelItineraryVouchers.Add(vendorWithVoucher);
            }

            if (TravelItineraryVouchers != null && TravelItineraryVouchers.Count > 0)
            {
                IsVouchersSectionVisible = true;
            }
        }

        /// <summary>
        /// Finds the room a hotel voucher refers to. For a multi-room hotel it returns the first
        /// room whose ProductId as text equals productId. Otherwise it checks only MyRoom. It
        /// returns null when nothing matches. For example, productId "1234" matches a room whose
        /// ProductId prints as 1234.
        /// </summary>
        private Room GetRoomFromHotelProduct(HotelStart hotelStart, string productId)
        {
            if (hotelStart.IsMultiRoomHotel)
            {
                //  Loop through rooms and compare productIds to see if we have a match
                foreach (Room thisRoom in hotelStart.Rooms)
                {
                    if (thisRoom.ProductId.ToString() == productId)
                    {
                        return thisRoom;
                    }
                }
            }
            else if (hotelStart.MyRoom.ProductId.ToString() == productId)
            {
                return hotelStart.MyRoom;
            }

            //  We don't have a match !
            return null;
        }

        /// <summary>
        /// Opens the given link in the device's external browser. Any exception, such as no browser
        /// being available, is turned into a localized alert instead of propagating.
        /// </summary>
        private async Task LaunchThingsToDoUrlWithExternalBrowserAsync(string thingsToDoUrl)
        {
            try
            {
                //  launch with external browser
                await Browser.OpenAsync(new Uri(thingsToDoUrl), BrowserLaunchMode.External);
            }
            catch (Exception ex)
            {
                //  An unexpected error occured. No browser may be installed on the device.
                await m_dialogService.DisplayAlertAsync(AppResources.OpenThingsToDoUrlTitleAlert, AppResources.OpenThingsToDoUrlMessageAlert, AppResources.CancelBtnAlert);
            }
        }

        /// <summary>
        /// Builds PassengerName from the cancellation's single passenger or passenger array. An
        /// age, when present, is appended in brackets after the aged label. For example, a
        /// passenger aged 7 followed by one without an age gives "Name1 (&lt;aged label&gt;7),
        /// Name2". An empty array or no passengers gives null.
        /// </summary>
        private void GetCancellationPassengerName(Cancellation cancellation)
        {
            if (cancellation.Passenger.PassengerClass != null)
            {
                var passenger = cancellation.Passenger.PassengerClass;
                if (passenger.Age != null)
                {
                    cancellation.PassengerName = $"{passenger.Name} ({AppResources.AgedLabel}{passenger.Age})";
                }
                else
                {
                    cancellation.PassengerName = passenger.Name;
                }
            }
            else if (cancellation.Passenger.PassengerArray != null && cancellation.Passenger.PassengerArray.Count > 0)
            {
                var array = new List<string>();
                foreach (var passenger in cancellation.Passenger.PassengerArray)
                {
                    if (passenger.Age != null)
                    {
                        array.Add($"{passenger.Name} ({AppResources.AgedLabel}{passenger.Age})");
                    }
                    else
                    {
                        array.Add($"{passenger.Name}");
                    }
                }

                cancellation.PassengerName = string.Join(", ", array);
            }
            else
            {
                cancellation.PassengerName = null;
            }
        }

        /// <summary>
        /// A single description string is used as it is. An array is joined with the placeholder
        /// {0} and then formatted with a newline, so the strings "a", "b", "c" become three lines.
        /// With neither form, FormattedDescription keeps whatever value it already had.
        /// </summary>
        private void GetFormattedCancellationDesc(Cancellation cancellation)
        {
            if (cancellation?.Description.String != null)
            {
                cancellation.FormattedDescription = cancellation.Description.String;
            }
            else if (cancellation?.Description.StringArray != null && cancellation.Description.StringArray.Count > 0)
            {
                var array = string.Join("{0}", cancellation.Description.StringArray);
                cancellation.FormattedDescription = string.Format(array, Environment.NewLine);
            }
        }

        /// <summary>
        /// Same joining rule as the description, applied to the notes. Unlike the description,
        /// missing notes set FormattedNotes to null.
        /// </summary>
        private void GetFormattedCancellationNotes(Cancellation cancellation)
        {
            if (cancellation?.Notes?.Note.String != null)
            {
                cancellation.FormattedNotes = cancellation.Notes.Note.String;
            }
            else if (cancellation?.Notes?.Note.StringArray != null && cancellation?.Notes?.Note.StringArray.Count > 0)
            {
                var array = string.Join("{0}", cancellation.Notes.Note.StringArray);
                cancellation.FormattedNotes = string.Format(array, Environment.NewLine);
            }
            else
            {
                cancellation.FormattedNotes = null;
            }
        }
    }
}
