/*
 * Fills a price summary page from an itinerary document: client reference, cost centre, currency,
 * payments, pricing items, balance, miscellaneous products, cancellations and amendments.
 * Initialization takes either a saved Booking or an itinerary document passed in directly. A saved
 * booking's stored itinerary is shown at once and then refreshed. The refresh runs in the
 * foreground when the stored app version differs; otherwise it runs as a cancellable background
 * check that alerts the user before repopulating. Suspended or out-of-sync bookings are not
 * repopulated, and when they hold stored pricing and payments they show a warning about that
 * stored data. Leaving the page cancels a running background check, and Destroy disposes the token
 * source.
 */
using MelvaDex.CommonCode.Models;
using MelvaDex.CommonCode.Models.MyBookingDetails;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using MelvaDex.VelvaRex.Services;
using MelvaDex.VelvaRex.Views.MyBookingDetails;
using Prism.Common;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails
{
    public class PriceSummaryPageViewModel : ViewModelBase
    {
        private const string Tag = "PriceSummaryPageViewModel - ";
        /// <summary>
        /// Miscellaneous products whose description equals this text exactly, with an ordinal,
        /// case-sensitive comparison, are kept out of MiscellaneousProducts.
        /// </summary>
        private const string FinanciaProtectionMiscProductDesc = "Your Financial Protection";

        private readonly IPageDialogService m_dialogService;
        private readonly IStatusDataService m_statusDataService;
        private readonly IBookingDataService m_bookingDataService;
        private readonly IAppDataHelper m_appDataHelper;

        private Booking m_myBooking;
        /// <summary>
        /// Non-null only while a background update is running; it is created in
        /// CheckForUpdatedPriceSummaryDataAsync, then disposed and reset to null as soon as the
        /// fetch returns.
        /// </summary>
        private CancellationTokenSource m_cancellationTokenSource;

        /// <summary>
        /// Set for the duration of a background check, so that OnNavigatedFrom cancels only when
        /// there is a request to cancel.
        /// </summary>
        private bool m_isCheckingForUpdatesInBackground;

        private string m_clientRef;
        private string m_costCentre;
        private string m_currencySymbol;
        private ObservableCollection<Payment> m_payments;
        private ObservableCollection<PricingItem> m_pricingItems;
        private decimal m_outstandingBalance;
        private bool m_isOutstandingBalanceAboveZero;
        private bool m_isRefundDue;
        private DateTime? m_balanceDueDate;
        private bool m_showFinancialProtectionInfo;
        private ObservableCollection<Miscellaneous> m_miscellaneousProducts;
        private ObservableCollection<Cancellation> m_cancellations;
        private ObservableCollection<string> m_amendments;
        private bool m_isBookingOutOfSync;
        private bool m_isBookingSuspended;
        private bool m_isBookingUnavailable;
        private string m_cachedPricingSummaryOnViewWarningMessage;
        private bool m_showCachedPriceSummaryOnViewWarningMessage;
        private bool m_isPaymentsLastSection;
        private bool m_isMiscItemsLastSection;

        public PriceSummaryPageViewModel(
            INavigationService navigationService,
            IPageDialogService dialogService,
            IStatusDataService statusDataService,
            IBookingDataService bookingDataService,
            IAppDataHelper appDataHelper)
            : base(navigationService, dialogService)
        {
            m_dialogService = dialogService;
            m_statusDataService = statusDataService;
            m_bookingDataService = bookingDataService;
            m_appDataHelper = appDataHelper;

            // The collections start empty so bindings don't see null before data arrives;
            // GetPriceSummaryData may later set any of them to null when its section is absent.
            Payments = new ObservableCollection<Payment>();
            PricingItems = new ObservableCollection<PricingItem>();
            MiscellaneousProducts = new ObservableCollection<Miscellaneous>();
            Cancellations = new ObservableCollection<Cancellation>();
            Amendments = new ObservableCollection<string>();
        }

        #region Properties

        public string ClientRef
        {
            get => m_clientRef;
            set => SetProperty(ref m_clientRef, value);
        }

        public string CostCentre
        {
            get => m_costCentre;
            set => SetProperty(ref m_costCentre, value);
        }

        public string CurrencySymbol
        {
            get => m_currencySymbol;
            set => SetProperty(ref m_currencySymbol, value);
        }

        public ObservableCollection<Payment> Payments
        {
            get => m_payments;
            set => SetProperty(ref m_payments, value);
        }

        public ObservableCollection<PricingItem> PricingItems
        {
            get => m_pricingItems;
            set => SetProperty(ref m_pricingItems, value);
        }

        public decimal OutstandingBalance
        {
            get => m_outstandingBalance;
            set => SetProperty(ref m_outstandingBalance, value);
        }

        public bool IsOutstandingBalanceAboveZero
        {
            get => m_isOutstandingBalanceAboveZero;
            set => SetProperty(ref m_isOutstandingBalanceAboveZero, value);
        }

        public bool IsRefundDue
        {
            get => m_isRefundDue;
            set => SetProperty(ref m_isRefundDue, value);
        }

        public DateTime? BalanceDueDate
        {
            get => m_balanceDueDate;
            set => SetProperty(ref m_balanceDueDate, value);
        }

        public bool ShowFinancialProtectionInfo
        {
            get => m_showFinancialProtectionInfo;
            set => SetProperty(ref m_showFinancialProtectionInfo, value);
        }

        public ObservableCollection<Miscellaneous> MiscellaneousProducts
        {
            get => m_miscellaneousProducts;
            set => SetProperty(ref m_miscellaneousProducts, value);
        }

        public ObservableCollection<Cancellation> Cancellations
        {
            get => m_cancellations;
            set => SetProperty(ref m_cancellations, value);
        }

        public ObservableCollection<string> Amendments
        {
            get => m_amendments;
            set => SetProperty(ref m_amendments, value);
        }

        public bool IsBookingOutOfSync
        {
            get => m_isBookingOutOfSync;
            set => SetProperty(ref m_isBookingOutOfSync, value);
        }

        public bool IsBookingSuspended
        {
            get => m_isBookingSuspended;
            set => SetProperty(ref m_isBookingSuspended, value);
        }

        /// <summary>
        /// Computed from the two status flags on every read and has no setter, so code that changes
        /// either flag must raise this property's notification itself.
        /// </summary>
        public bool IsBookingUnavailable
        {
            get
            {
                m_isBookingUnavailable = IsBookingOutOfSync || IsBookingSuspended;
                return m_isBookingUnavailable;             
            }
        }

        public string CachedPriceSummaryOnViewWarningMessage
        {
            get => m_cachedPricingSummaryOnViewWarningMessage;
            set => SetProperty(ref m_cachedPricingSummaryOnViewWarningMessage, value);
        }

        /// <summary>
        /// True only when the booking's stored itinerary holds both pricing and payments and the
        /// booking is out of sync or suspended. It is recomputed on every read, so its notification
        /// must be raised again whenever the booking or its status changes.
        /// </summary>
        public bool ShowCachedPriceSummaryOnViewWarningMessage
        {
            get
            {
                bool containsPrevSuccessfulPricingSummaryData = m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Pricing != null &&
                    m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Payments != null;

                m_showCachedPriceSummaryOnViewWarningMessage = containsPrevSuccessfulPricingSummaryData && IsBookingUnavailable;
                return m_showCachedPriceSummaryOnViewWarningMessage;
            }
        }

        /// <summary>
        /// Set true by GetPriceSummaryData when payments exist and miscellaneous products or
        /// financial protection info also exist; nothing in this class sets it back to false.
        /// </summary>
        public bool IsPaymentsNotLastSection
        {
            get => m_isPaymentsLastSection;
            set => SetProperty(ref m_isPaymentsLastSection, value);
        }

        /// <summary>
        /// Set true only when miscellaneous products exist and financial protection info is shown
        /// as well; like the payments flag, it is never reset here.
        /// </summary>
        public bool IsMiscItemsNotLastSection
        {
            get => m_isMiscItemsLastSection;
            set => SetProperty(ref m_isMiscItemsLastSection, value);
        }

        #endregion

        #region Navigation Methods

        /// <summary>
        /// Initialize is an override and can't return a Task, so it is async void. The navigation
        /// caller does not wait for it, and base.Initialize runs only after the whole load, network
        /// checks included, has finished.
        /// </summary>
        public async override void Initialize(INavigationParameters parameters)
        {
            await DoInitializeAsync(parameters);
            base.Initialize(parameters);
        }

        /// <summary>
        /// The "myBooking" parameter takes priority over "itineraryDoc". With neither key present,
        /// only the title and the warning text are set.
        /// </summary>
        public async Task DoInitializeAsync(INavigationParameters parameters)
        {
            Title = AppResources.PriceSummaryTitlePage;
            // Any {0} format item in the resource text is replaced with a line break.
            CachedPriceSummaryOnViewWarningMessage = string.Format(AppResources.CachedPriceSummaryOnViewWarningMessageLabel, Environment.NewLine);

            if (parameters.ContainsKey("myBooking"))
            {
                IsBusy = true;

                // A direct cast: a value of another type under this key throws
                // InvalidCastException, while a null value skips the loading block below.
                m_myBooking = (Booking)parameters["myBooking"];

                if (m_myBooking != null)
                {
                    IsBookingOutOfSync = m_myBooking.IsOutOfSync;
                    IsBookingSuspended = m_myBooking.IsBookingSuspended;
                    // Both computed properties depend on the flags just set, so their
                    // notifications are raised by hand.
                    RaisePropertyChanged(nameof(IsBookingUnavailable));
                    RaisePropertyChanged(nameof(ShowCachedPriceSummaryOnViewWarningMessage));

                    // Get updated price summary details
                    if (m_myBooking.BookingDetails != null && !m_myBooking.BookingDetails.AreNewDetailsSuspended)
                        GetPriceSummaryData(m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument);

                    // The stored data has already been shown at this point, unless the details are
                    // flagged as suspended. IsBusy is cleared before the slower network refresh
                    // below.
                    IsBusy = false;

                    if (m_myBooking?.BookingDetails != null)
                    {
                        // A stored version that differs from the running one triggers a full
                        // foreground refetch instead of the background comparison.
                        string currentAppVersion = m_appDataHelper.GetApplicationVersionName();

                        // Check that correct setting have been applied
                        if (m_myBooking.BookingDetails.CurrentAppVersion != currentAppVersion)
                        {
                            await ForegroundUpdateOfBookingDetailsAsync();
                        }
                        // If so go ahead and check for a new itinerary doc price summary
                        else
                        {
                            await CheckForUpdatedPriceSummaryDataAsync();
                        }
                    }
                    // The database may have been reachable when the user attempts to save the booking
                    // but now might be unavailable so just check booking details in the foreground 
                    else await ForegroundUpdateOfBookingDetailsAsync();
                }

                // Covers paths that left IsBusy set; for example, a null booking skips the block
                // above and would otherwise stay busy from the assignment before it.
                if (IsBusy)
                {
                    IsBusy = false;
                }
            }
            // Coming from confirmation of my booking page
            else if (parameters.ContainsKey("itineraryDoc"))
            {
                IsBusy = true;
                var itineraryDoc = (ItineraryDocument)parameters["itineraryDoc"];
                // A document passed in directly is shown as is, with no status check or network
                // refresh.
                GetPriceSummaryData(itineraryDoc);
                IsBusy = false;
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Only cancel if there actually were background updates to cancel, not if
            // an error was raised for eg when selecting booking from map page
            if(m_isCheckingForUpdatesInBackground)
            {
                m_cancellationTokenSource?.Cancel();
            }

            base.OnNavigatedFrom(parameters);
        }

        public override void Destroy()
        {
            // Disposes a token source that is still held if the page is destroyed during a check;
            // after a completed check the field is already null.
            m_cancellationTokenSource?.Dispose();
            base.Destroy();
        }

        #endregion

        #region Misc / Helper Methods

        /// <summary>
        /// Rebuilds every bound section from the document. A null document clears the text fields
        /// and sets each collection to null, but keeps the previous OutstandingBalance and
        /// BalanceDueDate. Each collection source may be a single object or a list, and the single
        /// form is checked first. A section with neither form becomes null rather than empty, and
        /// the last-section flags at the end rely on that.
        /// </summary>
        private void GetPriceSummaryData(ItineraryDocument itineraryDoc)
        {
            ClientRef = itineraryDoc?.BookingInfo?.ClientRef;
            CostCentre = itineraryDoc?.BookingInfo?.CostCentre;
            CurrencySymbol = itineraryDoc?.BookingInfo?.Currency?.Symbol;

            // Payments
            if (Payments == null)
            {
                // An earlier call may have set the collection to null, so it is recreated before
                // items are added.
                Payments = new ObservableCollection<Payment>();
            }
            else Payments.Clear();

            if (itineraryDoc?.Payments?.Payment.PaymentClass is Payment payment)
            {
                Payments.Add(payment);
            }
            else if (itineraryDoc?.Payments?.Payment.PaymentArray is List<Payment> payments)
            {
                foreach (var pay in payments)
                {
                    Payments.Add(pay);
                }
            }
            else Payments = null;

            // Indicate last payment to help toggle separator
            Payment paym = Payments?.LastOrDefault();
            // Only the final payment is flagged; with three payments, just the third. An empty
            // list or a null collection flags nothing.
            if (paym != null) paym.IsLast = true;

            // Raised in every case so bindings re-read the property, whether the collection was
            // cleared, refilled, recreated or set to null.
            RaisePropertyChanged(nameof(Payments));

            // Pricing network breakdown
            if (PricingItems == null)
            {
                PricingItems = new ObservableCollection<PricingItem>();
            }
            else PricingItems.Clear();

            if (itineraryDoc?.Pricing?.PricingItem.PricingItemClass is PricingItem pricingItem)
            {
                PricingItems.Add(pricingItem);
            }
            else if (itineraryDoc?.Pricing?.PricingItem.PricingItemArray is List<PricingItem> pricingItems)
            {
                foreach (var pricItem in pricingItems)
                {
                    PricingItems.Add(pricItem);
                }
            }
            else PricingItems = null;

            RaisePropertyChanged(nameof(PricingItems));

            // Pricing details
            IsOutstandingBalanceAboveZero = false;
            IsRefundDue = false;
            // The match succeeds whenever the document and its pricing section exist. The sign
            // then picks the flag: 120.50 sets IsOutstandingBalanceAboveZero, -30 sets
            // IsRefundDue, and 0 leaves both false.
            if (itineraryDoc?.Pricing?.Outstanding is decimal outstandingValue)
            {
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

            // Overwritten only when a date is present; a missing date keeps whatever an earlier
            // load set.
            if (itineraryDoc?.Pricing?.BalanceDueDate != null)
            {
                BalanceDueDate = itineraryDoc.Pricing.BalanceDueDate;
            }

            // Miscellaneous
            if (MiscellaneousProducts == null)
            {
                MiscellaneousProducts = new ObservableCollection<Miscellaneous>();
            }
            else MiscellaneousProducts.Clear();

            // A lone product with the excluded description leaves the collection empty rather than
            // null, so it still counts as present for the last-section flags.
            if (itineraryDoc?.Miscellaneous.Type is Miscellaneous miscellaneous)
            {
                // Don't show Atol FP here
                if (miscellaneous?.Description != FinanciaProtectionMiscProductDesc)
                {
                    MiscellaneousProducts.Add(miscellaneous);
                }
            }
            else if (itineraryDoc?.Miscellaneous.TypeArray is List<Miscellaneous> miscellaneousArray)
            {
                foreach (var misc in miscellaneousArray)
                {
                    // Don't show Atol FP here
                    if (misc?.Description != FinanciaProtectionMiscProductDesc)
                    {
                        MiscellaneousProducts.Add(misc);
                    }
                }
            }
            else MiscellaneousProducts = null;

            RaisePropertyChanged(nameof(MiscellaneousProducts));

            // Check if FP is to be shown
            if (itineraryDoc?.AtolCertificates != null)
            {
                ShowFinancialProtectionInfo = true;
            }

            // Cancellations
            if (Cancellations == null)
            {
                Cancellations = new ObservableCollection<Cancellation>();
            }
            else Cancellations.Clear();

            // Each cancellation is changed in place, getting a passenger name, description and
            // notes, before it is added.
            if (itineraryDoc?.Cancellations?.Cancellation.CancellationClass is Cancellation cancellation)
            {
                // Construct passenger name here
                GetCancellationPassengerName(cancellation);

                // For the description
                GetFormattedCancellationDesc(cancellation);

                // For the notes
                GetFormattedCancellationNotes(cancellation);

                Cancellations.Add(cancellation);
            }
            else if (itineraryDoc?.Cancellations?.Cancellation.CancellationArray is Cancellation[] cancellationArray)
            {
                foreach (var cancel in cancellationArray)
                {
                    // Construct passenger name here
                    GetCancellationPassengerName(cancel);

                    // For the description
                    GetFormattedCancellationDesc(cancel);

                    // For the notes
                    GetFormattedCancellationNotes(cancel);

                    Cancellations.Add(cancel);
                }
            }
            else Cancellations = null;

            RaisePropertyChanged(nameof(Cancellations));

            // Amendments
            if (Amendments == null)
            {
                Amendments = new ObservableCollection<string>();
            }
            else Amendments.Clear();

            if (itineraryDoc?.Amendments?.Amendment.String is string amendment)
            {
                Amendments.Add(amendment);
            }
            else if (itineraryDoc?.Amendments?.Amendment.StringArray is List<string> amendments)
            {
                foreach (var amendm in amendments)
                {
                    Amendments.Add(amendm);
                }
            }
            else Amendments = null;

            RaisePropertyChanged(nameof(Amendments));

            // Payments count as not the last section when miscellaneous products or financial
            // protection info also exist; payments plus certificates with no miscellaneous section
            // is enough.
            if (Payments != null)
            {
                if (MiscellaneousProducts != null || ShowFinancialProtectionInfo)
                {
                    IsPaymentsNotLastSection = true;
                }
            }

            // Miscellaneous items count as not the last section only when financial protection
            // info is shown as well.
            if (MiscellaneousProducts != null && ShowFinancialProtectionInfo)
            {
                IsMiscItemsNotLastSection = true;
            }
        }

        /// <summary>
        /// The checks short-circuit in order: with no internet, the database is not queried, and
        /// when the database is unreachable, no fetch is made. The fetch's result decides whether
        /// status and data are refreshed, and IsBusy stays true throughout.
        /// </summary>
        private async Task ForegroundUpdateOfBookingDetailsAsync()
        {
            IsBusy = true;

            if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                await m_statusDataService.IsDatabaseReachableAsync(maskErrors: true) &&  
                await m_bookingDataService.GetUpdatedBookingDetailsAsync(m_myBooking))
            {
                CheckBookingStatusBeforeUpdatingPriceSummaryData();
            }

            IsBusy = false;
        }

        /// <summary>
        /// Re-reads status from the booking after a fetch. The page data is replaced only when the
        /// booking is neither suspended nor out of sync, so an unavailable booking keeps showing
        /// the earlier data alongside the warning.
        /// </summary>
        private void CheckBookingStatusBeforeUpdatingPriceSummaryData()
        {
            IsBookingOutOfSync = m_myBooking.IsOutOfSync;
            IsBookingSuspended = m_myBooking.IsBookingSuspended;
            RaisePropertyChanged(nameof(IsBookingUnavailable));
            RaisePropertyChanged(nameof(ShowCachedPriceSummaryOnViewWarningMessage));

            // Proceed if booking is not out of sync and not suspended
            if (!IsBookingSuspended && !IsBookingOutOfSync)
            {
                GetPriceSummaryData(m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument);
            }
        }

        /// <summary>
        /// Skipped when offline, when the database is unreachable, or when IsBusy is already set.
        /// The fetch gets the token source so that leaving the page can cancel it, and the user is
        /// alerted before the page is repopulated.
        /// </summary>
        private async Task CheckForUpdatedPriceSummaryDataAsync()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                await m_statusDataService.IsDatabaseReachableAsync(maskErrors: true) &&
                !IsBusy)  
            {
                m_isCheckingForUpdatesInBackground = true;
                m_cancellationTokenSource = new CancellationTokenSource();

                bool isInfoUpdated = await m_bookingDataService.GetUpdatedBookingDetailsAsync(m_myBooking,
                    m_cancellationTokenSource);

                // Cleared right after disposal so that OnNavigatedFrom and Destroy never touch a
                // disposed source.
                m_cancellationTokenSource?.Dispose();
                m_cancellationTokenSource = null;

                if (isInfoUpdated)
                {
                    await m_dialogService.DisplayAlertAsync( AppResources.PriceSummaryUpdateNotificationTitleAlert,
                        AppResources.PriceSummaryUpdateNotificationMessageAlert, AppResources.CancelBtnAlert);

                    IsBusy = true;
                    CheckBookingStatusBeforeUpdatingPriceSummaryData();
                    IsBusy = false;
                }

                m_isCheckingForUpdatesInBackground = false;
            }
        }

        /// <summary>
        /// Builds the display name and adds the age in parentheses when it is known. For example,
        /// passengers X aged 34 and Y with no age give "X (" + AgedLabel + "34), Y". With no
        /// passengers, the name is set to null.
        /// </summary>
        private void GetCancellationPassengerName(Cancellation cancellation)
        {
            if(cancellation.Passenger.PassengerClass is Passenger passenger)
            {
                if (passenger.Age != null)
                {
                    cancellation.PassengerName = passenger.Name + " (" + AppResources.AgedLabel + passenger.Age + ")";
                }
                else cancellation.PassengerName = passenger.Name;
            }
            else if(cancellation.Passenger.PassengerArray is List<Passenger> passengers && passengers.Count > 0)
            {
                List<string> passgrNames = new List<string>();

                foreach (Passenger passgr in passengers)
                {
                    if (passgr.Age != null)
                    {
                        passgrNames.Add(passgr.Name + " (" + AppResources.AgedLabel + passgr.Age + ")");
                    }
                    else passgrNames.Add(passgr.Name);
                }

                cancellation.PassengerName = string.Join(", ", passgrNames);
            }
            else cancellation.PassengerName = null;
        }

        /// <summary>
        /// Joins the description lines with a {0} marker, then Format replaces each marker with a
        /// line break, so the lines "a" and "b" become "a", a newline, "b". With neither form
        /// present, FormattedDescription keeps its previous value.
        /// </summary>
        private void GetFormattedCancellationDesc(Cancellation cancellation)
        {
            if(cancellation?.Description.String is string desc)
            {
                cancellation.FormattedDescription = cancellation.Description.String;
            }
            else if(cancellation?.Description.StringArray is List<string> descl && descl.Count > 0)
            {
                string splitDescStr = string.Join("{0}", cancellation.Description.StringArray);
                cancellation.FormattedDescription = string.Format(splitDescStr, Environment.NewLine);
            }
        }

        /// <summary>
        /// Uses the same join-and-format approach as the description. A single note is copied as
        /// is, while missing notes or an empty list set FormattedNotes to null.
        /// </summary>
        private void GetFormattedCancellationNotes(Cancellation cancellation)
        {
            if(cancellation?.Notes?.Note.String is string note)
            {
                cancellation.FormattedNotes = cancellation.Notes.Note.String;
            }
            else if(cancellation?.Notes?.Note.StringArray is List<string> notel && notel.Count > 0)
            {
                string splitNotes = string.Join("{0}", cancellation.Notes.Note.StringArray);
                cancellation.FormattedNotes = string.Format(splitNotes, Environment.NewLine);
            }
            else cancellation.FormattedNotes = null;
        }

        #endregion
    }
}
