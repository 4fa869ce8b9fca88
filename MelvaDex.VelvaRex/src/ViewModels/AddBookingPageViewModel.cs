/*
 * Drives the screen where a user adds a booking by entering a reference number, first name and
 * last name. Initialize reads navigation parameters to decide the page titles, whether to show a
 * login hint, and which of three analytics event names the later steps use. Submit validates the
 * fields and checks network and database reachability. It then either reuses a booking already in
 * the local Akavache user-account cache or asks the booking service to add it, retrying once after
 * a token refresh. A found or added booking is published through the event aggregator before the
 * page navigates away. The login and sign-up commands route to the launch page instead.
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
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;

namespace MelvaDex.VelvaRex.ViewModels
{
    public class AddBookingPageViewModel : ViewModelBase
    {
        private const string Tag = "AddBookingPageViewModel - ";

        private const string AddBookingPageEventTag = "AddBookingPage: ";
        /// <summary>
        /// The same three event names are reused for every stage of a submit (validation failed,
        /// passed, added, not added). The stage goes in the "Status" property, and the name only
        /// records which page the user came from.
        /// </summary>
        private const string AddBookingButtonTappedViaLaunchPage = "AddBookingPage: Add booking button tapped via Launch page";
        private const string AddBookingButtonTappedViaNoBookingsPage = "AddBookingPage: Add booking button tapped via No Bookings page";
        private const string AddBookingButtonTappedViaMyBookingsHomePage = "AddBookingPage: Add booking button tapped via My Bookings Home page";
        private const string LoginButtonTapped = "AddBookingPage: Log in button tapped";
        private const string SignUpButtonTapped = "AddBookingPage: Sign up button tapped";

        private readonly IStatusDataService m_statusDataService;
        private readonly IEventAggregator m_eventAggregator;
        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_dialogService;
        private readonly IIdentityDataService m_identityDataService;
        private readonly IBookingDataService m_bookingDataService;
        /// <summary>
        /// Both origin flags are set only in Initialize. When both stay false, the page counts as
        /// opened from the My Bookings Home page, which picks that event name and a plain
        /// GoBackAsync after success.
        /// </summary>
        private bool m_isFromNoBookingsPage;
        private bool m_isFromInitialLoginRegisterPage;

        private string m_referenceNumber;
        private string m_firstName;
        private string m_lastName;
        private bool m_showLoginHint;
        private string m_addBookingTitle;
        private DelegateCommand m_submitCommand;
        private DelegateCommand m_loginCommand;
        private DelegateCommand m_signUpCommand;

        public AddBookingPageViewModel(IStatusDataService statusDataService,
            IEventAggregator eventAggregator,
            INavigationService navigationService,
            IPageDialogService dialogService,
            IIdentityDataService identityDataService,
            IBookingDataService bookingDataService)
            : base(navigationService, dialogService)
        {
            m_statusDataService = statusDataService;
            m_eventAggregator = eventAggregator;
            m_navigationService = navigationService;
            m_dialogService = dialogService;
            m_identityDataService = identityDataService;
            m_bookingDataService = bookingDataService;
        }

        public string ReferenceNumber
        {
            get => m_referenceNumber;
            set => SetProperty(ref m_referenceNumber, value);
        }

        public string FirstName
        {
            get => m_firstName;
            set => SetProperty(ref m_firstName, value);
        }
            
        public string LastName
        {
            get => m_lastName;
            set => SetProperty(ref m_lastName, value);
        }

        public bool ShowLoginHint
        {
            get => m_showLoginHint;
            set => SetProperty(ref m_showLoginHint, value);
        }

        public string AddBookingTitle
        {
            get => m_addBookingTitle;
            set => SetProperty(ref m_addBookingTitle, value);
        }

        /// <summary>
        /// Sets default titles first, so only the launch-page case overrides them; any other or
        /// missing parameters keep the add-booking wording.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.AddBookingTitlePage;
            AddBookingTitle = AppResources.AddBookingTitleLabel;

            // The launch-page key takes precedence: when it is present, the no-bookings key is
            // never read, so m_isFromNoBookingsPage stays false even if both keys were sent.
            if (parameters.ContainsKey("isFromInitialLoginRegisterPage"))
            {
                // The value must be a string holding "True" or "False" in any casing; a non-string
                // value fails the cast and any other text makes bool.Parse throw.
                m_isFromInitialLoginRegisterPage = bool.Parse((string)parameters["isFromInitialLoginRegisterPage"]);
                if (m_isFromInitialLoginRegisterPage)
                {
                    Title = AppResources.ViewYourTravelDetailsTitlePage;
                    AddBookingTitle = AppResources.ViewYourTravelDetailsTitleLabel;
                }
            }
            else if (parameters.ContainsKey("isFromNoBookingsPage"))
            {
                m_isFromNoBookingsPage = bool.Parse((string)parameters["isFromNoBookingsPage"]);
                // The hint appears only when the no-bookings key is present with a false value and
                // the user is signed out; without that key the hint stays hidden.
                if (!m_isFromNoBookingsPage && !Settings.IsLoggedIn)
                {
                    ShowLoginHint = true;
                }
            }

            base.Initialize(parameters);
        }

        /// <summary>
        /// Created lazily on first access; ObservesProperty re-runs CanSubmit whenever IsBusy
        /// changes, so the button is disabled for the duration of a submit.
        /// </summary>
        public DelegateCommand SubmitCommand => m_submitCommand ?? (m_submitCommand = new DelegateCommand(Submit, CanSubmit).ObservesProperty(() => IsBusy));

        private bool CanSubmit() => !IsBusy;

        private async void Submit()
        {
            // ValidateFieldsAsync has already shown the missing-fields alert by the time this
            // branch runs; returning here leaves IsBusy untouched because it has not been set yet.
            if (!await ValidateFieldsAsync())
            {
                if (m_isFromInitialLoginRegisterPage)
                {
                    Analytics.TrackEvent(AddBookingButtonTappedViaLaunchPage,
                        new Dictionary<string, string> { {"Status", "Client side validation failed"} });
                }
                else if (m_isFromNoBookingsPage)
                {
                    Analytics.TrackEvent(AddBookingButtonTappedViaNoBookingsPage,
                        new Dictionary<string, string> { { "Status", "Client side validation failed" }, { "LoginId", Settings.LoginId.ToString() } });
                }
                else
                {
                    Analytics.TrackEvent(AddBookingButtonTappedViaMyBookingsHomePage,
                        new Dictionary<string, string> { { "Status", "Client side validation failed" }, { "LoginId", Settings.LoginId.ToString() } });
                }
                return;
            }

            // Launch-page events never carry a LoginId, in this and every later stage, while the
            // other two origins always add Settings.LoginId.
            if (m_isFromInitialLoginRegisterPage)
            {
                Analytics.TrackEvent(AddBookingButtonTappedViaLaunchPage,
                    new Dictionary<string, string> { { "Status", "Client side validation passed" }, { "BookingRef", ReferenceNumber } });
            }
            else if (m_isFromNoBookingsPage)
            {
                Analytics.TrackEvent(AddBookingButtonTappedViaNoBookingsPage,
                    new Dictionary<string, string> { { "Status", "Client side validation passed" }, { "BookingRef", ReferenceNumber }, { "LoginId", Settings.LoginId.ToString() } });
            }
            else
            {
                Analytics.TrackEvent(AddBookingButtonTappedViaMyBookingsHomePage,
                    new Dictionary<string, string> { { "Status", "Client side validation passed" }, { "BookingRef", ReferenceNumber }, { "LoginId", Settings.LoginId.ToString() } });
            }

            // Setting IsBusy disables Submit and Login through their observed CanExecute. Every
            // path that reaches the end of the method, including offline and unreachable-database
            // paths, clears it again.
            IsBusy = true;

            // Only full internet access proceeds; any other NetworkAccess value just shows the
            // no-connection alert.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Check database against statuses
                var statusResult = await m_statusDataService.IsDatabaseReachableAsync(false);

                // When the status check returns false, no message is shown and no analytics event
                // is sent; control falls through to clearing IsBusy.
                if (statusResult)
                {
                    // A reference already held in the cache skips the service call entirely, so no
                    // "added" or "not added" analytics event is recorded for it.
                    var doesBookingExistInCache = await DoesBookingAlreadyExistInCacheAsync(ReferenceNumber);

                    if (doesBookingExistInCache)
                    {
                        // The cache is read a second time here. If this read finds nothing, no
                        // event is published and the page stays open with IsBusy cleared.
                        var booking = await GetBookingFromCacheAsync(ReferenceNumber);

                        if (booking != null)
                        {
                            m_eventAggregator.GetEvent<AddBookingEvent>().Publish(booking);

                            // The flag guards the event, so HasManuallyAddedBookingsEvent is
                            // published only the first time a booking is added manually.
                            if (!Settings.HasManuallyAddedBookings)
                            {
                                Settings.HasManuallyAddedBookings = true;
                                m_eventAggregator.GetEvent<HasManuallyAddedBookingsEvent>().Publish(true);
                            }

                            // Go back to previous page
                            await m_navigationService.GoBackAsync();
                        }
                    }
                    else
                    {
                        Booking bookingResult = null;
                        
                        try
                        {
                            // The reference and names are sent exactly as typed; validation only
                            // rejects blank values and trims nothing.
                            bookingResult = await m_bookingDataService.AddBookingAsync(ReferenceNumber, FirstName, LastName);
                        }
                        catch (ServiceAuthenticationException)
                        {
                            // An authentication failure earns exactly one retry, and only after a
                            // successful token refresh; any exception from the retry leaves
                            // bookingResult null.
                            var result = await m_identityDataService.RefreshTokenAsync();
                            if (result)
                            {
                                try
                                {
                                    bookingResult = await m_bookingDataService.AddBookingAsync(ReferenceNumber, FirstName, LastName);
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else
                            {
                                // A failed refresh calls Login directly, which navigates to the
                                // sign-in view while this method carries on, recording the "not
                                // added" event and clearing IsBusy.
                                Login();
                            }
                        }
                        catch (Exception)
                        {
                        }
                        

                        // Null here covers three cases: the service returned no booking, the
                        // token refresh failed, or a call to the service threw.
                        if (bookingResult != null)
                        {
                            if (m_isFromInitialLoginRegisterPage)
                            {
                                Analytics.TrackEvent(AddBookingButtonTappedViaLaunchPage,
                                    new Dictionary<string, string> { { "Status", "Success - Booking added" }, { "BookingRef", ReferenceNumber } });
                            }
                            else if (m_isFromNoBookingsPage)
                            {
                                Analytics.TrackEvent(AddBookingButtonTappedViaNoBookingsPage,
                                    new Dictionary<string, string> { { "Status", "Success - Booking added" }, { "BookingRef", ReferenceNumber }, { "LoginId", Settings.LoginId.ToString() } });
                            }
                            else
                            {
                                Analytics.TrackEvent(AddBookingButtonTappedViaMyBookingsHomePage,
                                    new Dictionary<string, string> { { "Status", "Success - Booking added" }, { "BookingRef", ReferenceNumber }, { "LoginId", Settings.LoginId.ToString() } });
                            }

                            m_eventAggregator.GetEvent<AddBookingEvent>().Publish(bookingResult);

                            if (!Settings.HasManuallyAddedBookings)
                            {
                                Settings.HasManuallyAddedBookings = true;
                                m_eventAggregator.GetEvent<HasManuallyAddedBookingsEvent>().Publish(true);
                            }

                            // Both the launch and no-bookings origins use "../../", which in
                            // Prism's relative navigation removes two pages from the stack before
                            // pushing MyBookingsHomePage. Other origins simply pop back one page.
                            if (m_isFromInitialLoginRegisterPage)
                            {
                                await m_navigationService.NavigateAsync("../../MyBookingsHomePage");
                            }
                            else if (m_isFromNoBookingsPage)
                            {
                                await m_navigationService.NavigateAsync("../../MyBookingsHomePage");
                            }
                            else
                            {
                                // Go back to previous page
                                await m_navigationService.GoBackAsync();
                            }
                        }
                        else
                        {
                            // A failed add only records analytics; the user sees no dialog, and
                            // the entered fields stay in place for another attempt.
                            if (m_isFromInitialLoginRegisterPage)
                            {
                                Analytics.TrackEvent(AddBookingButtonTappedViaLaunchPage,
                                    new Dictionary<string, string> { { "Status", "Failed - Booking not added" }, { "BookingRef", ReferenceNumber } });
                            }
                            else if (m_isFromNoBookingsPage)
                            {
                                Analytics.TrackEvent(AddBookingButtonTappedViaNoBookingsPage,
                                    new Dictionary<string, string> { { "Status", "Failed - Booking not added" }, { "BookingRef", ReferenceNumber }, { "LoginId", Settings.LoginId.ToString() } });
                            }
                            else
                            {
                                Analytics.TrackEvent(AddBookingButtonTappedViaMyBookingsHomePage,
                                    new Dictionary<string, string> { { "Status", "Failed - Booking not added" }, { "BookingRef", ReferenceNumber }, { "LoginId", Settings.LoginId.ToString() } });
                            }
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

        /// <summary>
        /// Only IsBusy is observed, so CanLogin is re-evaluated when busy state changes, not when
        /// Settings.IsLoggedIn changes.
        /// </summary>
        public DelegateCommand LoginCommand => m_loginCommand ?? (m_loginCommand = new DelegateCommand(Login, CanLogin).ObservesProperty(() => IsBusy));

        private bool CanLogin() => !Settings.IsLoggedIn && !IsBusy;

        private async void Login()
        {
            Analytics.TrackEvent(LoginButtonTapped);
            // The flag is written before navigation starts, so it is already set when LaunchPage
            // is created.
            Settings.HasLoginFromAddBookingPageViaMyBookingsHomePage = true;
            // The showSignInView=true query parameter is the only difference from the sign-up
            // path, which opens LaunchPage with no parameters.
            await m_navigationService.NavigateAsync("LaunchPage?showSignInView=true");
        }

        public DelegateCommand SignUpCommand => m_signUpCommand ??
                                                (m_signUpCommand = new DelegateCommand(ExecuteSignUpCommand, CanExecuteSignUpCommand));

        private bool CanExecuteSignUpCommand() => !Settings.IsLoggedIn && !IsBusy;

        private async void ExecuteSignUpCommand()
        {
            Analytics.TrackEvent(SignUpButtonTapped);
            Settings.HasLoginFromAddBookingPageViaMyBookingsHomePage = true;
            await m_navigationService.NavigateAsync("LaunchPage");
        }

        /// <summary>
        /// Each of the three fields must contain a non-whitespace character. For example, a
        /// reference of "   " fails and shows the missing-fields alert, while " AB12 " passes
        /// unchanged.
        /// </summary>
        private async Task<bool> ValidateFieldsAsync()
        {
            if (string.IsNullOrWhiteSpace(ReferenceNumber) || string.IsNullOrWhiteSpace(FirstName) || string.IsNullOrWhiteSpace(LastName))
            {
                await m_dialogService.DisplayAlertAsync(AppResources.MissingRequiredFieldsTitleAlert, AppResources.MissingAddingBookingFieldsMessageAlert, AppResources.CancelBtnAlert);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Any failure reading the cache counts as "not cached", so a cache problem sends the
        /// request on to the booking service.
        /// </summary>
        private async Task<bool> DoesBookingAlreadyExistInCacheAsync(string referenceNumber)
        {
            try
            {
                // Reads the whole list stored under the "bookings" key of the user-account cache;
                // Akavache throws KeyNotFoundException when the key has never been written.
                var bookings = await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings");
                if (bookings != null)
                {
                    // Matching uses C# string equality, which is ordinal and case-sensitive:
                    // "ab12" does not match a cached ShortRef of "AB12", and that booking would be
                    // sent to the service instead.
                    var bookingQuery = bookings.Where(b => b.ShortRef == referenceNumber);
                    if (bookingQuery != null && bookingQuery.Count() > 0)
                    {
                        return true;
                    }

                }
            }
            catch (KeyNotFoundException)
            {

            }
            catch (Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// Repeats the lookup of DoesBookingAlreadyExistInCacheAsync but returns the booking. Read
        /// errors and misses both yield null, and Submit treats null as nothing to publish.
        /// </summary>
        private async Task<Booking> GetBookingFromCacheAsync(string referenceNumber)
        {
            try
            {
                var bookings = await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings");
                if (bookings != null)
                {
                    var bookingQuery = bookings.Where(b => b.ShortRef == referenceNumber);
                    if (bookingQuery != null && bookingQuery.Count() > 0)
                    {
                        // If several cached bookings share the same ShortRef, the first one in
                        // stored list order is returned.
                        return bookingQuery.FirstOrDefault();
                    }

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
    }
}
