/*
 * Drives a page that lists excursion offers for one booking and lets the user phone a travel
 * manager to book one. Initialize reads the booking passed in navigation parameters and, when it
 * has excursions, loads offers through GetLocationExcursionOffers. That method prefers offers from
 * the marketing service when the device is online and the database is reachable, falls back to the
 * offers stored on the booking, and otherwise alerts and navigates back. The telephone number
 * saved in Initialize is later used by the call-to-book command, which logs an analytics event and
 * dials it through DialPhoneNumberAsync.
 */
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails
{
    public class ThingsToDoPageViewModel : ViewModelBase
    {
        #region constants

        private const string Tag = "ThingsToDoPageViewModel - ";
        private const string ThingsToDoPageEventTag = "ThingsToDoPage: ";
        /// <summary>
        /// Composed at compile time from the page tag, so the tracked event name reads
        /// "ThingsToDoPage: Call to book button tapped".
        /// </summary>
        private const string ThingsToDoPageButtonTapped = ThingsToDoPageEventTag + "Call to book button tapped";

        #endregion

        #region Fields

        private readonly IStatusDataService m_statusDataService;
        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_dialogService;
        private readonly IMarketingDataService m_marketingDataService;

        /// <summary>
        /// Holds the offers the page binds to; the constructor sets it once, and later loads
        /// replace its contents rather than the instance.
        /// </summary>
        private ObservableCollection<ExcursionOffer> m_locationExcursionOffers;

        private bool m_hasLocationGotExcursions;

        private DelegateCommand m_callToBookCommand;

        #endregion

        #region Constructor

        public ThingsToDoPageViewModel(IStatusDataService statusDataService,
            INavigationService navigationService,
            IPageDialogService dialogService,
            IMarketingDataService marketingDataService)
            : base(navigationService, dialogService)
        {
            m_statusDataService = statusDataService;
            m_navigationService = navigationService;
            m_dialogService = dialogService;
            m_marketingDataService = marketingDataService;
            LocationExcursionOffers = new ObservableCollection<ExcursionOffer>();
        }

        #endregion

        #region Properties

        public ObservableCollection<ExcursionOffer> LocationExcursionOffers
        {
            get { return m_locationExcursionOffers; }
            set { SetProperty(ref m_locationExcursionOffers, value); }
        }

        public bool HasLocationGotExcursions
        {
            get { return m_hasLocationGotExcursions; }
            set { SetProperty(ref m_hasLocationGotExcursions, value); }
        }

        /// <summary>
        /// Plain auto-property with no change notification; set during Initialize and read only
        /// when the call-to-book command runs.
        /// </summary>
        public string TravelManagerTelephoneNumber { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Declared async void, so the caller does not wait: base.Initialize runs only after any
        /// alerts, navigation and loading awaited here have finished.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.ThingsToDoTitlePage;

            if (parameters.ContainsKey("myBooking"))
            {
                // IsBusy stays true for the whole load, including any alert or back navigation,
                // and is reset below whichever branch ran.
                IsBusy = true;

                var myBooking = (Booking)parameters["myBooking"];

                if (myBooking.HasExcursions)
                {
                    // Set before loading starts, so the page shows the excursions section even
                    // while offers are still being fetched.
                    HasLocationGotExcursions = true;

                    var websiteLocationNodeId = myBooking.WebsiteLocationNodeId.ToString();
                    var currency = myBooking.Currency;
                    // A blank node id or currency gives no fetch at all; the user gets an error
                    // alert and is sent back.
                    if (!string.IsNullOrWhiteSpace(websiteLocationNodeId) && !string.IsNullOrWhiteSpace(currency))
                    {
                        await GetLocationExcursionOffers(myBooking);
                    }
                    else
                    {
                        //Advise the customer there has been an error and cannot be show offers
                        await m_dialogService.DisplayAlertAsync(AppResources.UnexpectedErrorTitleAlert,
                            AppResources.UnknownThingsToDoUnavailablityMessageAlert,
                            AppResources.CancelBtnAlert);

                        await m_navigationService.GoBackAsync();
                    }

                    // Runs even after a branch above has navigated back, so the number is stored
                    // in every case where the booking has excursions.
                    TravelManagerTelephoneNumber = myBooking.ContactDetails.TelephoneNumber.NodeText;
                }
                else
                {
                    HasLocationGotExcursions = false;
                }

                IsBusy = false;
            }

            base.Initialize(parameters);
        }

        #region Events

        /// <summary>
        /// Created lazily on first read and then reused, so every binding shares one command
        /// instance.
        /// </summary>
        public DelegateCommand CallToBookCommand =>
            m_callToBookCommand ?? (m_callToBookCommand = new DelegateCommand(ExecuteCallToBookCommand, CanExecuteCallToBookCommand));

        /// <summary>
        /// Always returns true, so the button stays enabled even when no telephone number has been
        /// stored.
        /// </summary>
        private bool CanExecuteCallToBookCommand()
        {
            return true;
        }

        private async void ExecuteCallToBookCommand()
        {
            // Log Things To Do Page event
            Analytics.TrackEvent(ThingsToDoPageButtonTapped, new Dictionary<string, string> {
                {"BookingRef", Settings.CurrentContactShortBookingRef},
                {"LoginId", Settings.LoginId.ToString()}
            });

            //Call the travel manager to make the booking
            await DialPhoneNumberAsync(TravelManagerTelephoneNumber);
        }

        #endregion

        /// <summary>
        /// Three outcomes: service offers when online and reachable, the booking's own offers as a
        /// fallback, or an alert followed by back navigation. With internet but an unreachable
        /// database, a no-network alert is shown and control then falls through to the same booking
        /// fallback used when there is no internet.
        /// </summary>
        private async Task GetLocationExcursionOffers(Booking booking)
        {
            // Check internet connectivity
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                //Check if the service is reachable
                var result = await m_statusDataService.IsDatabaseReachableAsync(false);
                if (result)
                {
                    // get a list of excursion offers from the data service
                    var excursionOffers = await m_marketingDataService.GetExcursionOffers(booking);
                    // A null or empty service result is treated like a failure, so the booking's
                    // stored offers are tried next.
                    if (excursionOffers != null && excursionOffers.Count > 0)
                    {
                        UpdateLocationExcursionOffers(excursionOffers);
                    }
                    else if (booking.ExcursionOffers != null && booking.ExcursionOffers.Count > 0)
                    {
                        UpdateLocationExcursionOffers(booking.ExcursionOffers);
                    }
                    else
                    {
                        //display alert there has been a problem
                        await m_dialogService.DisplayAlertAsync(AppResources.UnexpectedErrorTitleAlert,
                            AppResources.PleaseTryAgainMessageAlert,
                            AppResources.CancelBtnAlert);

                        await m_navigationService.GoBackAsync();
                    }

                    // Returning here keeps the online path from reaching the offline fallback
                    // below and showing a second alert.
                    return;
                }

                // Prompt the user to check internet connectivity and retry
                await m_dialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert,
                    AppResources.NoNetworkConnectionMessageAlert,
                    AppResources.CancelBtnAlert);
            }

            // Reached when there is no internet, or after the unreachable-database alert above.
            if (booking.ExcursionOffers != null && booking.ExcursionOffers.Count > 0)
            {
                UpdateLocationExcursionOffers(booking.ExcursionOffers);
            }
            else
            {
                await m_dialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert,
                    AppResources.ThingsToDoUnavailabilityMessageAlert,
                    AppResources.CancelBtnAlert);

                await m_navigationService.GoBackAsync();
            }
        }

        /// <summary>
        /// Fills the existing collection in place rather than assigning a new one, so bindings to
        /// LocationExcursionOffers keep their instance. Callers check that the list is non-null
        /// before passing it.
        /// </summary>
        private void UpdateLocationExcursionOffers(IList<ExcursionOffer> excursionOffers)
        {
            LocationExcursionOffers.Clear();

            foreach (var offer in excursionOffers)
            { LocationExcursionOffers.Add(offer); }

            // Flags only the final item, for example the third of three offers, so the view can
            // style the end of the list; the count check guards Last() on an empty input.
            if (LocationExcursionOffers.Count > 0)
                LocationExcursionOffers.Last().IsLast = true;

            // Raised even though the collection instance is unchanged, so bindings on the property
            // itself re-read it as well as handling the collection's own add and clear events.
            RaisePropertyChanged(nameof(LocationExcursionOffers));
        }

        /// <summary>
        /// Any failure ends in an alert or a silent no-op and is never rethrown, so the command
        /// cannot fault because of dialing.
        /// </summary>
        private async Task DialPhoneNumberAsync(string phoneNumber)
        {
            try
            {
                // Xamarin.Essentials throws ArgumentNullException here for a null or empty number
                // and FeatureNotSupportedException when the device cannot place calls.
                PhoneDialer.Open(phoneNumber);
            }
            catch (ArgumentNullException)
            {
                await m_dialogService.DisplayAlertAsync(AppResources.UnexpectedErrorTitleAlert,
                    AppResources.NoMobileNetworkMessageAert,
                    AppResources.CancelBtnAlert);
            }
            catch (FeatureNotSupportedException)
            {
                // On tablets the call is retried as a tel: URI through the Launcher, and any error
                // there is swallowed; other devices get a no-mobile-network alert.
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    try
                    {
                        // Tablets use the Launcher
                        await Launcher.OpenAsync(new Uri("tel:" + phoneNumber));
                    }
                    catch (Exception)
                    {
                        // No handler on the tablet
                    }
                }
                else
                    await m_dialogService.DisplayAlertAsync(AppResources.NoMobileNetworkTitleAlert,
                        AppResources.NoMobileNetworkMessageAert,
                        AppResources.CancelBtnAlert);
            }
            catch (Exception)
            {
                // Other error has occurred.
                await m_dialogService.DisplayAlertAsync(AppResources.UnexpectedErrorTitleAlert,
                    AppResources.NoMobileNetworkMessageAert,
                    AppResources.CancelBtnAlert);
            }
        }
        #endregion
    }
}
