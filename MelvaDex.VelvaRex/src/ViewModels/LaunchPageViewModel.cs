/*
 * Runs the launch page, where the user enters a booking reference and name. NextAsync identifies
 * the user and then either adds a leisure booking directly or moves on to sign-up or sign-in.
 * SignUpAsync and SignInAsync create or log into an account, sync bookings and navigate to
 * MyBookingsHomePage. Each networked command sets IsBusy, checks Xamarin.Essentials connectivity
 * and asks IStatusDataService whether the database is reachable before calling a data service.
 * Every command except CheckUsernameCommand is disabled while IsBusy is true. The flags
 * IsUserRegistered and HasUserSkippedToSignInView are shared between commands and decide which
 * dialog the forgot-password, forgot-login-details and invalid-credentials paths open.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;

using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using MelvaDex.VelvaRex.Services;
using MelvaDex.CommonCode.Exceptions;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models;
using MelvaDex.CommonCode.Events;

namespace MelvaDex.VelvaRex.ViewModels
{
    public class LaunchPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Prefix for the console lines written when a Prism dialog returns an exception.
        /// </summary>
        private const string Tag = "LaunchPageViewModel - ";
        private const string LaunchPageEventTag = "LaunchPage: ";
        /// <summary>
        /// Each of these names is passed to Analytics.TrackEvent as the event name, and the shared
        /// prefix groups them under the launch page; the "Status" dictionary entries passed with
        /// them tell the outcomes apart.
        /// </summary>
        private const string NextButtonTapped = LaunchPageEventTag + "Next button tapped";
        private const string LoginLinkButtonTapped = LaunchPageEventTag + "Log in link button tapped";
        private const string RegisterLinkTapped = LaunchPageEventTag + "Register link tapped";
        private const string SignUpButtonTapped = LaunchPageEventTag + "Sign up button tapped";
        private const string SignInButtonTapped = LaunchPageEventTag + "Sign in button tapped";
        private const string SkipAndSeeBookingButtonTapped = LaunchPageEventTag + "Skip and see the booking button tapped";
        private const string ForgotPasswordButtonTapped = LaunchPageEventTag + "Forgot password button tapped";
        private const string RequestResetPasswordValue = " - Request to reset password";

        #region Private Members

        private readonly IStatusDataService m_statusDataService;
        private readonly IEventAggregator m_eventAggregator;
        private readonly INavigationService m_navigationService;
        private readonly IAppDataHelper m_appDataHelper;
        private readonly IPageDialogService m_pageDialogService;
        private readonly IAccountDataService m_accountDataService;
        private readonly IIdentityDataService m_identityDataService;
        private readonly IBookingDataService m_bookingDataService;
        private readonly INotificationDataService m_notificationDataService;
        private readonly IDialogService m_dialogService;

        /// <summary>
        /// Written by TryGetValue in Initialize; it only matters while Initialize decides whether
        /// to open straight into the sign-in state.
        /// </summary>
        private bool m_showSignInView;
        
        private string m_appVersion;
        private string m_ContactUsTitle;
        private string m_referenceNumber;
        private string m_firstName;
        private string m_lastName;
        private string m_username;
        private string m_password;

        /// <summary>
        /// Set by NextAsync, LoginLinkAsync, NotRegistered and Initialize; IsUserRegistered also
        /// picks the branch taken by ForgotPasswordAsync.
        /// </summary>
        private bool m_isUserIdentified;
        private bool m_isUserRegistered;
        private bool m_isUsernameReadonly;

        private bool m_isBusy;

        /// <summary>
        /// Set when the user reaches sign-in without running NextAsync (LoginLinkAsync or the
        /// showSignInView parameter) and cleared by NotRegistered. While true, every path that
        /// builds a registration flag for a dialog forces it to false, whatever IsUserRegistered
        /// holds.
        /// </summary>
        private bool m_hasUserSkippedToSignInView;

        /// <summary>
        /// Set by NextAsync when the identified user has ClientPaxId 0 and TravellerType 2; it
        /// sends NextAsync down the add-booking branch instead of the account flow.
        /// </summary>
        private bool m_isLeisurePassenger;
        private bool m_isBookingRefOverTravelled;
        private bool m_isUsernameValid;

        private bool m_isAppleTabletInLandscapeMode;

        #endregion

        #region Properties

        /// <summary>
        /// Backing fields for the command getters below, each created on first access and then
        /// reused, so the ObservesProperty hook is attached only once.
        /// </summary>
        private DelegateCommand m_nextCommand;
        private DelegateCommand m_loginLinkCommand;
        private DelegateCommand m_forgotUsernameCommand;
        private DelegateCommand m_forgotPasswordCommand;
        private DelegateCommand m_forgotLoginDetailsCommand;
        private DelegateCommand m_notRegisteredCommand;
        private DelegateCommand m_checkUsernameCommand;
        private DelegateCommand m_signUpCommand;
        private DelegateCommand m_signInCommand;
        private DelegateCommand m_skipAndSeeBookingCommand;

        #endregion

        #region Constructors

        /// <summary>
        /// Stores the injected services, creates the email list and subscribes to
        /// InvalidCredentialsEvent; Destroy removes that subscription.
        /// </summary>
        public LaunchPageViewModel(IStatusDataService statusDataService,
                                   IEventAggregator eventAggregator,
                                   INavigationService navigationService,
                                   IPageDialogService pageDialogService,
                                   IAccountDataService accountDataService,
                                   IIdentityDataService identityDataService,
                                   IBookingDataService bookingDataService,
                                   INotificationDataService notificationDataService,
                                   IAppDataHelper appDataHelper,
                                   IDialogService dialogService) : base(navigationService, pageDialogService)
        {
            m_statusDataService = statusDataService;
            m_eventAggregator = eventAggregator;
            m_navigationService = navigationService;
            m_pageDialogService = pageDialogService;
            m_accountDataService = accountDataService;
            m_identityDataService = identityDataService;
            m_bookingDataService = bookingDataService;
            m_notificationDataService = notificationDataService;
            m_appDataHelper = appDataHelper;
            m_dialogService = dialogService;

            // The list must exist before NextAsync appends to it and before CheckUsernameAsync
            // reads Count, since both assume it is non-null.
            m_identifiedUserEmailAddresses = new List<string>();

            // Subscribe certain events
            m_eventAggregator.GetEvent<InvalidCredentialsEvent>().Subscribe(OnInvalidCredentialsEvent, ThreadOption.UIThread);

        }

        #endregion

        #region Getters/Setters

        /// <summary>
        /// Holds the email addresses returned by IdentifyUserAsync in NextAsync; CheckUsernameAsync
        /// compares Username against them. Nothing in this class removes entries, and lookups use
        /// Contains, so a repeated address does not change any check.
        /// </summary>
        public List<string> m_identifiedUserEmailAddresses { get; set; }

        public string AppVersion
        {
            get { return m_appVersion; }
            set { SetProperty(ref m_appVersion, value); }
        }

        public string ContactUsTitle
        {
            get { return m_ContactUsTitle; }
            set { SetProperty(ref m_ContactUsTitle, value); }
        }

        public string ReferenceNumber
        {
            get { return m_referenceNumber; }
            set { SetProperty(ref m_referenceNumber, value); }
        }

        public string FirstName
        {
            get { return m_firstName; }
            set { SetProperty(ref m_firstName, value); }
        }

        public string LastName
        {
            get { return m_lastName; }
            set { SetProperty(ref m_lastName, value); }
        }

        public string Username
        {
            get { return m_username; }
            set { SetProperty(ref m_username, value); }
        }

        public string Password
        {
            get { return m_password; }
            set { SetProperty(ref m_password, value); }
        }

        public bool IsUserIdentified
        {
            get { return m_isUserIdentified; }
            set { SetProperty(ref m_isUserIdentified, value); }
        }

        public bool IsUserRegistered
        {
            get { return m_isUserRegistered; }
            set { SetProperty(ref m_isUserRegistered, value); }
        }

        public bool IsUsernameReadonly
        {
            get { return m_isUsernameReadonly; }
            set
            {
                SetProperty(ref m_isUsernameReadonly, value);
                // IsUsernameEnabled is computed and has no setter of its own, so its change notice
                // has to be raised here whenever one of its inputs changes.
                RaisePropertyChanged("IsUsernameEnabled");
            }
        }

        public bool IsUsernameEnabled
        {
            // True when either IsUsernameReadonly or IsBusy is true; the setters of both raise
            // this property's change notice.
            get { return IsUsernameReadonly || IsBusy; }
        }

        public bool IsBusy
        {
            get { return m_isBusy; }
            set
            {
                SetProperty(ref m_isBusy, value);
                // Also feeds IsUsernameEnabled. Because of ObservesProperty, each change here
                // makes the commands re-evaluate their CanExecute.
                RaisePropertyChanged("IsUsernameEnabled");
            }
        }

        public bool HasUserSkippedToSignInView
        {
            get { return m_hasUserSkippedToSignInView; }
            set { SetProperty(ref m_hasUserSkippedToSignInView, value); }
        }

        public bool IsLeisurePassenger
        {
            get { return m_isLeisurePassenger; }
            set { SetProperty(ref m_isLeisurePassenger, value); }
        }

        public bool IsBookingRefOverTravelled
        {
            get { return m_isBookingRefOverTravelled; }
            set { SetProperty(ref m_isBookingRefOverTravelled, value); }
        }

        public bool IsUsernameValid
        {
            get { return m_isUsernameValid; }
            set { SetProperty(ref m_isUsernameValid, value); }
        }

        public bool IsAppleTabletInLandscapeMode
        {
            get { return m_isAppleTabletInLandscapeMode; }
            set { SetProperty(ref m_isAppleTabletInLandscapeMode, value); }
        }

        #endregion

        #region Prism

        /// <summary>
        /// Runs once when the page is first navigated to: it reads the app version, optionally
        /// switches into the sign-in state and formats the contact title.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            AppVersion = m_appDataHelper.GetApplicationVersionName();

            // ContainsKey guards the lookup, TryGetValue stores the value in m_showSignInView, and
            // the last test needs it to be true. A missing key or false leaves all four flags at
            // their default false.
            if (parameters.ContainsKey("showSignInView") && parameters.TryGetValue("showSignInView", out m_showSignInView) && m_showSignInView)
            {
                // The same four flags LoginLinkAsync sets, so opening with showSignInView=true
                // behaves like tapping the log-in link.
                IsUserIdentified = true;
                IsUserRegistered = true;
                IsBookingRefOverTravelled = true;
                HasUserSkippedToSignInView = true;
            }

            // Environment.NewLine is the format argument, so a placeholder in the resource text
            // becomes a line break in the title.
            ContactUsTitle = string.Format(AppResources.ContactUsMenuTitleLabel, Environment.NewLine);

            base.Initialize(parameters);
        }

        public override void Destroy()
        {
            // Matches the Subscribe in the constructor, so the aggregator stops calling
            // OnInvalidCredentialsEvent on a view model that has been destroyed.
            m_eventAggregator.GetEvent<InvalidCredentialsEvent>().Unsubscribe(OnInvalidCredentialsEvent);

            base.Destroy();
        }

        #endregion

        #region Commands

        /// <summary>
        /// ObservesProperty re-runs CanNext whenever IsBusy changes, so the button greys out while
        /// a request is in flight.
        /// </summary>
        public DelegateCommand NextCommand => m_nextCommand ?? (m_nextCommand = new DelegateCommand(NextAsync, CanNext).ObservesProperty(() => IsBusy));

        private bool CanNext() => !IsBusy;

        /// <summary>
        /// DelegateCommand takes a void-returning delegate, so this is async void. The flow is:
        /// validate the three launch fields, check the network and database, then identify the
        /// user. After that it either adds a booking (leisure passenger) or marks the user
        /// identified and publishes NextButtonSuccessEvent.
        /// </summary>
        private async void NextAsync()
        {
            // Clears the outcome of a previous attempt so a second tap with different details does
            // not keep stale flags. IsUserIdentified and HasUserSkippedToSignInView are not reset
            // here.
            ResetFlags();

            // Validation
            bool fieldsValidated = await ValidateLaunchFieldsAsync();
            if (!fieldsValidated)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(NextButtonTapped, new Dictionary<string, string>() { { "Status", "Client side validation failed" } });
                return;
            }

            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(NextButtonTapped, new Dictionary<string, string>() { { "Status", "Client side validation passed" } });

            // Set only after validation passes, so the early return above never leaves the
            // commands disabled.
            IsBusy = true;
            
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                bool isDatabaseReachable = await m_statusDataService.IsDatabaseReachableAsync();
                // When the database is unreachable nothing else in this block runs, no alert is
                // shown, and control falls through to clear IsBusy.
                if (isDatabaseReachable)
                {
                    User identifyUser = await m_accountDataService.IdentifyUserAsync(ReferenceNumber, FirstName, LastName);

                    if (identifyUser != null)
                    {
                        // A LoginId above zero is treated as an existing login, which marks the
                        // user registered. A LoginId of 0 leaves the flag false from ResetFlags.
                        if (identifyUser.LoginId > 0)
                        {
                            IsUserRegistered = true;
                        }

                        // Both conditions must hold. For example, ClientPaxId 0 with TravellerType
                        // 1 leaves IsLeisurePassenger false, and the user goes on to the account
                        // flow.
                        if (identifyUser.ClientPaxId == 0 &&
                            identifyUser.TravellerType == 2)
                        {
                            IsLeisurePassenger = true;
                        }

                        if (identifyUser.IsOverTravelled)
                        {
                            IsBookingRefOverTravelled = true;
                        }

                        // The addresses are kept so CheckUsernameAsync can later require the
                        // chosen username to be one of them.
                        if (identifyUser.EmailAddresses != null &&
                            identifyUser.EmailAddresses.Count > 0)
                        {
                            foreach (var email in identifyUser.EmailAddresses)
                            {
                                m_identifiedUserEmailAddresses.Add(email);
                            }
                        }
                    }
                    else
                    {
                        // A null identification result clears IsBusy itself and returns, because
                        // the final IsBusy = false below is skipped.
                        IsBusy = false;
                        return;
                    }

                    // A leisure passenger gets the booking added straight away with the same
                    // reference and names, with no account created.
                    if (IsLeisurePassenger)
                    {
                        Booking  addLeisureBooking = null;
                        addLeisureBooking = await m_bookingDataService.AddBookingAsync(ReferenceNumber, FirstName, LastName);

                        if (addLeisureBooking != null)
                        {
                            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(
                            NextButtonTapped, new Dictionary<string, string>() { { "Status", "Success - Booking added" }, { "BookingRef", ReferenceNumber } });

                            m_eventAggregator.GetEvent<AddBookingEvent>().Publish(addLeisureBooking);

                            // Only the first manually added booking flips the setting, publishes
                            // HasManuallyAddedBookingsEvent and navigates. A later add only
                            // publishes AddBookingEvent, and the page stays where it is.
                            if (!Settings.HasManuallyAddedBookings)
                            {
                                Settings.HasManuallyAddedBookings = true;

                                m_eventAggregator.GetEvent<HasManuallyAddedBookingsEvent>().Publish(true);

                                // The Prism relative URI "../" removes the current page as it
                                // navigates to MyBookingsHomePage.
                                await m_navigationService.NavigateAsync("../MyBookingsHomePage");
                            }
                        }
                        else
                        {
                            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(
                            NextButtonTapped, new Dictionary<string, string>() { { "Status", "Failed - Booking not added" }, { "BookingRef", ReferenceNumber } });
                        }
                    }
                    else
                    {
                        // For a non-leisure user the page only records identification and
                        // publishes NextButtonSuccessEvent with no payload, leaving sign-up or
                        // sign-in to later commands.
                        IsUserIdentified = true;

                        m_eventAggregator.GetEvent<NextButtonSuccessEvent>().Publish();
                    }
                }
            }
            else
            {
                await m_pageDialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert,
                                                            AppResources.NoNetworkConnectionMessageAlert,
                                                            AppResources.CancelBtnAlert);
            }

            // Reached by every path that set IsBusy except the null-identification return, which
            // clears it itself.
            IsBusy = false;
        }

        /// <summary>
        /// Resets the outcome flags that NextAsync derives from the identification result.
        /// </summary>
        private void ResetFlags()
        {
            IsUserRegistered = false;
            IsLeisurePassenger = false;
            IsBookingRefOverTravelled = false;

            // Going through the property setter also raises IsUsernameEnabled.
            IsUsernameReadonly = false;
        }

        public DelegateCommand LoginLinkCommand => m_loginLinkCommand ?? (m_loginLinkCommand = new DelegateCommand(LoginLinkAsync, CanLoginLink).ObservesProperty(() => IsBusy));

        private bool CanLoginLink() => !IsBusy;

        /// <summary>
        /// Runs synchronously. It sets the same state as the showSignInView parameter and publishes
        /// NextButtonSuccessEvent without identifying the user first.
        /// </summary>
        private void LoginLinkAsync()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(LoginLinkButtonTapped);

            IsUserIdentified = true;
            IsUserRegistered = true; 
            IsBookingRefOverTravelled = true;
            HasUserSkippedToSignInView = true;

            m_eventAggregator.GetEvent<NextButtonSuccessEvent>().Publish();
        }

        public DelegateCommand ForgotUsernameCommand => m_forgotUsernameCommand ?? (m_forgotUsernameCommand = new DelegateCommand(ForgotUsernameAsync, CanforgotUsername).ObservesProperty(() => IsBusy));

        private bool CanforgotUsername() => !IsBusy;

        private void ForgotUsernameAsync()
        {

        }

        public DelegateCommand ForgotPasswordCommand => m_forgotPasswordCommand ?? (m_forgotPasswordCommand = new DelegateCommand(ForgotPasswordAsync, CanForgotPassword).ObservesProperty(() => IsBusy));

        private bool CanForgotPassword() => !IsBusy;

        /// <summary>
        /// Chooses between two paths. A registered user who came through NextAsync gets a
        /// server-side reset request built from the reference and names. Anyone else, including a
        /// user who skipped to sign-in, sees GetUserDetailsDialog.
        /// </summary>
        private async void ForgotPasswordAsync()
        {
            // default to the views state of the registration
            bool registrationFlag = IsUserRegistered;

            // Skipping to sign-in bypasses NextAsync, so the reference and names have not passed
            // ValidateLaunchFieldsAsync; forcing the flag false sends the user to the dialog
            // instead. Example: after LoginLinkAsync, IsUserRegistered is true but the dialog
            // branch still runs.
            if (HasUserSkippedToSignInView)
            {
                registrationFlag = false;
            }

            if (registrationFlag)
            {
                IsBusy = true;
                if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                {
                    bool isDatabaseReachable = await m_statusDataService.IsDatabaseReachableAsync();
                    if (isDatabaseReachable)
                    {
                        // The request's outcome is only recorded in analytics; this method shows
                        // no alert for success or failure.
                        bool isResetPasswordRequested = await m_accountDataService.RequestResetPasswordAsync(ReferenceNumber, FirstName, LastName);
                        if (isResetPasswordRequested)
                        {
                            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(
                            ForgotPasswordButtonTapped, new Dictionary<string, string>() { { "Status", "Success - Request to reset password" } });
                        }
                        else
                        {
                            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(
                            ForgotPasswordButtonTapped, new Dictionary<string, string>() { { "Status", "Failed - Request to reset password" } });
                        }
                    }
                }
                else
                {
                    await m_pageDialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert,
                                                                AppResources.NoNetworkConnectionMessageAlert,
                                                                AppResources.CancelBtnAlert);
                }

                // Shared by the success, failure, unreachable-database and offline paths of the
                // registered branch.
                IsBusy = false;
            }
            else
            {
                IsBusy = true;
                // IsBusy is held while the dialog is open, so the other commands stay disabled
                // until it closes. The dialog's returned parameters are not read here.
                var result = await m_dialogService.ShowDialogAsync("GetUserDetailsDialog");

                if (result.Exception != null)
                {
                    var allMessages = result.Exception.InnerException ?? result.Exception;
                    Console.WriteLine(Tag + "Dialog failed. " + allMessages.Message);
                    IsBusy = false;
                }
                // Runs whether or not the dialog reported an exception, so the page is never left
                // busy by this branch.
                IsBusy = false;
            }
        }

        public DelegateCommand ForgotLoginDetailsCommand => m_forgotLoginDetailsCommand ?? (m_forgotLoginDetailsCommand = new DelegateCommand(ForgotLoginDetailsAsync, CanForgotLoginDetails).ObservesProperty(() => IsBusy));

        private bool CanForgotLoginDetails() => !IsBusy;

        /// <summary>
        /// Opens InvalidCredentialsDialog with the same parameters OnInvalidCredentialsEvent
        /// builds, plus isForgotLoginDetailsRequest = true. It does not touch IsBusy.
        /// </summary>
        private async void ForgotLoginDetailsAsync()
        {
            // default to the views state of the registration
            bool registrationFlag = IsUserRegistered;

            if (HasUserSkippedToSignInView)
            {
                registrationFlag = false;
            }

            // The keys passed here must match what the dialog reads. ReferenceNumber, FirstName
            // and LastName may be null if the user skipped straight to sign-in.
            DialogParameters dialogParams = new DialogParameters
            {
                { "isUserRegistered", registrationFlag },
                { "referenceNumber", ReferenceNumber },
                { "firstName", FirstName },
                { "lastName", LastName },
                { "isForgotLoginDetailsRequest", true }
            };

            var requestResult = await m_dialogService.ShowDialogAsync("InvalidCredentialsDialog", dialogParams);

            if (requestResult.Exception != null)
            {
                var allMessages = requestResult.Exception.InnerException ?? requestResult.Exception;
                Console.WriteLine(Tag + "Dialog failed. " + allMessages.Message);
            }
        }

        public DelegateCommand NotRegisteredCommand => m_notRegisteredCommand ?? (m_notRegisteredCommand = new DelegateCommand(NotRegistered, CanNotRegistered).ObservesProperty(() => IsBusy));

        private bool CanNotRegistered() => !IsBusy;

        /// <summary>
        /// The reverse of LoginLinkAsync: clears the four view-state flags and the typed
        /// credentials, then publishes the same NextButtonSuccessEvent.
        /// </summary>
        private void NotRegistered()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(RegisterLinkTapped);

            IsUserIdentified = false;
            IsUserRegistered = false;
            IsBookingRefOverTravelled = false;
            HasUserSkippedToSignInView = false;

            Username = string.Empty;
            Password = string.Empty;

            m_eventAggregator.GetEvent<NextButtonSuccessEvent>().Publish();
        }

        /// <summary>
        /// This command does not observe IsBusy, and CanCheckUsername always returns true, so a
        /// check can run while another request is in flight.
        /// </summary>
        public DelegateCommand CheckUsernameCommand => m_checkUsernameCommand ?? (m_checkUsernameCommand = new DelegateCommand(CheckUsernameAsync, CanCheckUsername));

        private bool CanCheckUsername() => true;

        /// <summary>
        /// Sets IsUsernameValid by the first matching case: blank username gives false; username in
        /// the identified list gives true; non-empty list without the username shows an alert and
        /// gives false; otherwise the server availability check decides.
        /// </summary>
        private async void CheckUsernameAsync()
        {
            if (string.IsNullOrWhiteSpace(Username))
            {
                IsUsernameValid = false;
            }
            else if (m_identifiedUserEmailAddresses.Count > 0 &&
                m_identifiedUserEmailAddresses.Contains(Username))
            {
                IsUsernameValid = true;
            }
            else if (m_identifiedUserEmailAddresses.Count > 0 &&
                !m_identifiedUserEmailAddresses.Contains(Username))
            {
                await m_pageDialogService.DisplayAlertAsync(AppResources.DataServiceErrorTitleAlert,
                                                            AppResources.InvalidAztecEmailMessageAlert,
                                                            AppResources.CancelBtnAlert);
                IsUsernameValid = false;
            }
            else
            {
                // Only reached when NextAsync stored no addresses, for example after skipping to
                // sign-in, so the server answer is the only check.
                IsUsernameValid = await m_accountDataService.IsUsernameAvailableAsync(Username);
            }
        }

        public DelegateCommand SignUpCommand => m_signUpCommand ?? (m_signUpCommand = new DelegateCommand(SignUpAsync, CanSignUp).ObservesProperty(() => IsBusy));

        private bool CanSignUp() => !IsBusy;

        /// <summary>
        /// Validates username and password, creates the account and syncs bookings, then opens
        /// VerifyAccountDialog. Navigation happens only if the dialog reports verification.
        /// </summary>
        private async void SignUpAsync()
        {
            // Validation
            bool fieldsValidated = await ValidateSignUpFieldsAsync();
            if (!fieldsValidated)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(
                    SignUpButtonTapped, new Dictionary<string, string>() { { "Status", "Client side validation failed" } });
                return;
            }

            // Logged before IsBusy is set, so a validation failure above leaves the page
            // interactive.
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(
                    SignUpButtonTapped, new Dictionary<string, string>() { { "Status", "Client side validation passed" }, { "BookingRef", ReferenceNumber } });

            IsBusy = true;
            
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                bool isDatabaseReachable = await m_statusDataService.IsDatabaseReachableAsync();
                if (isDatabaseReachable)
                {
                    bool hasAccountBeenCreated = await m_accountDataService.CreateAccountAsync(ReferenceNumber, FirstName, LastName, Username, Password);
                    if (hasAccountBeenCreated)
                    {
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent(
                            SignUpButtonTapped, new Dictionary<string, string>() { { "Status", "Success - Account created" }, { "BookingRef", ReferenceNumber } });
                        
                        // A sync failure is shown to the user but does not stop the flow;
                        // verification still follows.
                        bool areBookingsSynced = await m_bookingDataService.SyncAllBookingsAsync();
                        if (!areBookingsSynced)
                        {
                            await m_pageDialogService.DisplayAlertAsync(AppResources.BookingsSyncErrorTitleAlert,
                                                        AppResources.BookingsSyncErrorMessageAlert,
                                                        AppResources.CancelBtnAlert);
                        }

                        var result = await m_dialogService.ShowDialogAsync("VerifyAccountDialog");

                        if (result.Exception != null)
                        {
                            var allMessages = result.Exception.InnerException ?? result.Exception;
                            Console.WriteLine(Tag + "Dialog failed. " + allMessages.Message);
                            // IsBusy must be cleared here because the early return skips the one
                            // at the end of the method.
                            IsBusy = false;
                            return;
                        }
                        // When the dialog does not report isVerified = true, this returns without
                        // navigating, and the page is unlocked below.
                        await HandleVerifyDialogResult(result);
                    }
                    else
                    {
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent(
                            SignUpButtonTapped, new Dictionary<string, string>() { { "Status", "Failed - Account not created" }, { "BookingRef", ReferenceNumber } });
                    }
                }
            }
            else
            {
                await m_pageDialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert,
                                                            AppResources.NoNetworkConnectionMessageAlert,
                                                            AppResources.CancelBtnAlert);
            }

            IsBusy = false;
        }

        public DelegateCommand SignInCommand => m_signInCommand ?? (m_signInCommand = new DelegateCommand(SignInAsync, CanSignIn).ObservesProperty(() => IsBusy));

        private bool CanSignIn() => !IsBusy;

        /// <summary>
        /// Validates credentials, then logs in, loads the account and syncs bookings. A verified
        /// account is marked logged in, the device is registered and the app navigates; an
        /// unverified one gets VerifyAccountDialog.
        /// </summary>
        private async void SignInAsync()
        {
            // Validation
            bool fieldsValidated = await ValidateSignInFieldsAsync();
            if (!fieldsValidated)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(
                    SignInButtonTapped, new Dictionary<string, string>() { { "Status", "Client side validation failed" } });
                return;
            }

            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(
                    SignInButtonTapped, new Dictionary<string, string>() { { "Status", "Client side validation passed" } });
            
            IsBusy = true;
            
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                bool isDatabaseReachable = await m_statusDataService.IsDatabaseReachableAsync();
                if (isDatabaseReachable)
                {
                    bool hasLoggedIn = await m_identityDataService.LoginAsync(Username, Password);
                    if (hasLoggedIn)
                    {
                        // Stored as soon as the login succeeds, before the account fetch that may
                        // still fail.
                        Settings.Username = Username;

                        try
                        {
                            // On ServiceAuthenticationException the token is refreshed and the
                            // fetch retried once. If the refresh fails, the stored login state is
                            // cleared and sign-in stops.
                            await m_accountDataService.GetAccountAsync();
                        }
                        catch (ServiceAuthenticationException)
                        {
                            bool isTokenRefreshed = await m_identityDataService.RefreshTokenAsync();
                            if (isTokenRefreshed)
                            {
                                await m_accountDataService.GetAccountAsync();
                            }
                            else
                            {
                                // Wipes every stored credential field and the verified flag so
                                // later code does not act on a half-finished login. IsBusy is
                                // cleared here because of the early return.
                                Settings.LoginId = 0;
                                Settings.AccessToken = string.Empty;
                                Settings.TokenType = string.Empty;
                                Settings.RefreshToken = string.Empty;
                                Settings.IsVerified = false;
                                IsBusy = false;

                                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(
                                    SignInButtonTapped, new Dictionary<string, string>() { { "Status", "Failed - Error in getting account info" } });
                                return;
                            }
                        }

                        bool areBookingsSynced = await m_bookingDataService.SyncAllBookingsAsync();
                        if (!areBookingsSynced)
                        {
                            await m_pageDialogService.DisplayAlertAsync(AppResources.BookingsSyncErrorTitleAlert,
                                                        AppResources.BookingsSyncErrorMessageAlert,
                                                        AppResources.CancelBtnAlert);
                        }

                        // Decided from the stored verification flag as it stands after the account
                        // fetch and booking sync.
                        if (Settings.IsVerified)
                        {
                            Settings.IsLoggedIn = true;

                            m_eventAggregator.GetEvent<LoggedInEvent>().Publish();

                            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(
                                SignInButtonTapped, new Dictionary<string, string>() { { "Status", "Success - Account verified" } });
                            
                            // Awaited before navigation, so device registration finishes before
                            // the page moves on.
                            await RegisterDevice();


                            // The two "ViaMyBookingsHomePage" flags are each cleared when used and
                            // pop three pages. Otherwise "../" replaces this page and passes
                            // checkForBookingDetails and registerDevice as query parameters.
                            // HandleVerifyDialogResult repeats this branching.
                            if (Settings.HasLoginFromAddBookingPageViaMyBookingsHomePage)
                            {
                                Settings.HasLoginFromAddBookingPageViaMyBookingsHomePage = false;
                                await m_navigationService.NavigateAsync("../../../MyBookingsHomePage");
                            }
                            else if (Settings.HasLoginFromSettingsPageViaMyBookingsHomePage)
                            {
                                Settings.HasLoginFromSettingsPageViaMyBookingsHomePage = false;
                                await m_navigationService.NavigateAsync("../../../MyBookingsHomePage");
                            }
                            else
                            {
                                await m_navigationService.NavigateAsync("../MyBookingsHomePage?checkForBookingDetails=true&registerDevice=true");
                            } 
                        }
                        else
                        {
                            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(
                                SignInButtonTapped, new Dictionary<string, string>() { { "Status", "Failed - Account unverified" } });

                            // An unverified account goes through the same dialog and result
                            // handling as SignUpAsync.
                            var result = await m_dialogService.ShowDialogAsync("VerifyAccountDialog");

                            if (result.Exception != null)
                            {
                                var allMessages = result.Exception.InnerException ?? result.Exception;
                                Console.WriteLine(Tag + "Dialog failed. " + allMessages.Message);
                                IsBusy = false;
                                return;
                            }
                            await HandleVerifyDialogResult(result);
                        }
                    }
                    else
                    {
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent(
                            SignInButtonTapped, new Dictionary<string, string>() { { "Status", "Failed - Log in server side" } });
                    }
                }
            }
            else
            {
                await m_pageDialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert,
                                                            AppResources.NoNetworkConnectionMessageAlert,
                                                            AppResources.CancelBtnAlert);
            }

            // Clears IsBusy for every path that did not return early.
            IsBusy = false;
            return;
        }

        public DelegateCommand SkipAndSeeBookingCommand => m_skipAndSeeBookingCommand ?? (m_skipAndSeeBookingCommand = new DelegateCommand(SkipAndSeeBookingAsync, CanSkipAndSeeBooking).ObservesProperty(() => IsBusy));

        private bool CanSkipAndSeeBooking() => !IsBusy;

        /// <summary>
        /// Adds a booking from the entered reference and names without creating an account; these
        /// fields are not validated here. When the database is unreachable the no-network alert is
        /// shown, but with no internet the method only clears IsBusy.
        /// </summary>
        private async void SkipAndSeeBookingAsync()
        {
            IsBusy = true;
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                bool isDatabaseReachable = await m_statusDataService.IsDatabaseReachableAsync();
                if (isDatabaseReachable)
                {
                    Booking addGuestBooking = null;
                    addGuestBooking = await m_bookingDataService.AddBookingAsync(ReferenceNumber, FirstName, LastName);
                    if (addGuestBooking != null)
                    {
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent(SkipAndSeeBookingButtonTapped, new Dictionary<string, string>() { { "Status", "Success - Booking added" }, { "BookingRef", ReferenceNumber } });

                        m_eventAggregator.GetEvent<AddBookingEvent>().Publish(addGuestBooking);

                        // Both branches navigate to MyBookingsHomePage. Only the first manual add
                        // also flips the setting and publishes HasManuallyAddedBookingsEvent.
                        if (!Settings.HasManuallyAddedBookings)
                        {
                            Settings.HasManuallyAddedBookings = true;

                            m_eventAggregator.GetEvent<HasManuallyAddedBookingsEvent>().Publish(true);
                            
                            await m_navigationService.NavigateAsync("../MyBookingsHomePage");
                        }
                        else
                        {
                            await m_navigationService.NavigateAsync("../MyBookingsHomePage");
                        }
                    }
                    else
                    {
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent(
                            SkipAndSeeBookingButtonTapped, new Dictionary<string, string>() { { "Status", "Failed - Booking not added" }, { "BookingRef", ReferenceNumber } });
                    }
                }
                else
                {
                    await m_pageDialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert,
                                                                AppResources.NoNetworkConnectionMessageAlert,
                                                                AppResources.CancelBtnAlert);
                }
            }
            IsBusy = false;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Requires all three launch fields to be non-blank. Whitespace-only input such as "  "
        /// counts as missing; one alert covers any missing field.
        /// </summary>
        private async Task<bool> ValidateLaunchFieldsAsync()
        {
            if (string.IsNullOrWhiteSpace(ReferenceNumber) ||
                 string.IsNullOrWhiteSpace(FirstName) ||
                 string.IsNullOrWhiteSpace(LastName))
            {
                await m_pageDialogService.DisplayAlertAsync(AppResources.MissingRequiredFieldsTitleAlert,
                                                            AppResources.MissingLaunchFieldsMessageAlert,
                                                            AppResources.CancelBtnAlert);
                return false;
            }
            return true;
        }

        /// <summary>
        /// First both fields must be non-blank, then the password must pass the complexity pattern.
        /// Each failure shows its own alert and returns false.
        /// </summary>
        private async Task<bool> ValidateSignUpFieldsAsync()
        {
            if (string.IsNullOrWhiteSpace(Username) ||
                string.IsNullOrWhiteSpace(Password))
            {
                await m_pageDialogService.DisplayAlertAsync(AppResources.MissingRequiredFieldsTitleAlert,
                                                            AppResources.MissingCreateAccountFieldsMessageAlert,
                                                            AppResources.CancelBtnAlert);
                return false;
            }

            // https://stackoverflow.com/questions/30838557/does-iigy4-mx-meet-my-password-complexity-requirements
            //  (?=.*\d)		#     must contains one digit from 0-9
            //  (?=.*[a-z])		#     must contains one lowercase characters
            //  (?=.*[A-Z])		#     must contains one uppercase characters
            //  .{8,}		    #     at least 8 characters
            var regex = new System.Text.RegularExpressions.Regex("^(?=.*\\d)(?=.*[A-Z])(?=.*[a-z])([^\\s]){8,}$",
                System.Text.RegularExpressions.RegexOptions.None, TimeSpan.FromMilliseconds(250));

            if (!regex.IsMatch(Password))
            {
                await m_pageDialogService.DisplayAlertAsync(AppResources.PasswordRequirmentsTitleAlert,
                                                            AppResources.PasswordRequirementMessageAlert,
                                                            AppResources.CancelBtnAlert);
                return false;
            }

            return true;
        }

        private async Task<bool> ValidateSignInFieldsAsync()
        {
            if (string.IsNullOrWhiteSpace(Username) &&
                string.IsNullOrWhiteSpace(Password))
            {
                await m_pageDialogService.DisplayAlertAsync(AppResources.MissingRequiredFieldsTitleAlert,
                                                            AppResources.MissingLoginFieldsMessageAlert,
                                                            AppResources.CancelBtnAlert);
                return false;
            }
            else
            {
                if (string.IsNullOrWhiteSpace(Username))
                {
                    await m_pageDialogService.DisplayAlertAsync(AppResources.MissingRequiredFieldsTitleAlert,
                                                            AppResources.MissingUsernameFieldMessageAlert,
                                                            AppResources.CancelBtnAlert);
                    return false;
                }
                else if (string.IsNullOrWhiteSpace(Password))
                {
                    await m_pageDialogService.DisplayAlertAsync(AppResources.MissingRequiredFieldsTitleAlert,
                                                            AppResources.MissingPasswordFieldMessageAlert,
                                                            AppResources.CancelBtnAlert);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Navigates only when the dialog returned the isVerified parameter with value true. A
        /// missing key or false leaves the page in place, and the caller clears IsBusy.
        /// </summary>
        private async Task HandleVerifyDialogResult(IDialogResult dialogResult)
        {
            if (dialogResult.Parameters.ContainsKey("isVerified") &&
                    dialogResult.Parameters.GetValue<bool>("isVerified"))
            {
                if (Settings.HasLoginFromAddBookingPageViaMyBookingsHomePage)
                {
                    Settings.HasLoginFromAddBookingPageViaMyBookingsHomePage = false;
                    await m_navigationService.NavigateAsync("../../../MyBookingsHomePage");
                }
                else if (Settings.HasLoginFromSettingsPageViaMyBookingsHomePage)
                {
                    Settings.HasLoginFromSettingsPageViaMyBookingsHomePage = false;
                    await m_navigationService.NavigateAsync("../../../MyBookingsHomePage");
                }
                else
                {
                    await m_navigationService.NavigateAsync("../MyBookingsHomePage?checkForBookingDetails=true&registerDevice=true");
                }
            }
        }

        /// <summary>
        /// Registers this install with the notification service using the install ID from App
        /// Center. If no ID is available, nothing is stored or sent.
        /// </summary>
        private async Task RegisterDevice()
        {
            Guid? installId = await Microsoft.AppCenter.AppCenter.GetInstallIdAsync();

            if (installId != null)
            {
                string installIdString = installId.Value.ToString();

                // Android maps to "A" and iOS to "I"; any other runtime platform keeps "O". The
                // code is also stored in Settings.
                string os = "O";
                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                {
                    os = "A";
                }
                else if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                {
                    os = "I";
                }
                Settings.OperatingSystem = os;

                string appVersion = m_appDataHelper.GetApplicationVersionName();

                // Phone maps to "M" and Tablet to "T"; any other idiom, such as desktop, keeps
                // "O".
                string deviceType = "O";
                if (Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Phone)
                {
                    deviceType = "M";
                }
                else if (Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Tablet)
                {
                    deviceType = "T";
                }
                Settings.DeviceType = deviceType;

                bool isDeviceRegistered = false;

                try
                {
                    // On ServiceAuthenticationException the token is refreshed and registration
                    // retried once; when the refresh fails, registration is skipped silently.
                    isDeviceRegistered = await m_notificationDataService.RegisterDevice(installIdString, os, appVersion, deviceType);
                }
                catch (ServiceAuthenticationException)
                {
                    bool isTokenRefreshed = await m_identityDataService.RefreshTokenAsync();
                    if (isTokenRefreshed)
                    {
                        isDeviceRegistered = await m_notificationDataService.RegisterDevice(installIdString, os, appVersion, deviceType);
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs on the UI thread for each InvalidCredentialsEvent. It opens
        /// InvalidCredentialsDialog with the same registration rule as ForgotLoginDetailsAsync, but
        /// without the isForgotLoginDetailsRequest flag; the message argument is not used here.
        /// </summary>
        private async void OnInvalidCredentialsEvent(string message)
        {
            // default to the views state of the registration
            bool registrationFlag = IsUserRegistered;

            if (HasUserSkippedToSignInView)
            {
                registrationFlag = false;
            }

            DialogParameters dialogParams = new DialogParameters
            {
                { "isUserRegistered", registrationFlag },
                { "referenceNumber", ReferenceNumber },
                { "firstName", FirstName },
                { "lastName", LastName }
            };

            var invalidCredentialsResult = await m_dialogService.ShowDialogAsync("InvalidCredentialsDialog", dialogParams);

            if (invalidCredentialsResult.Exception != null)
            {
                var allMessages = invalidCredentialsResult.Exception.InnerException ?? invalidCredentialsResult.Exception;
                Console.WriteLine(Tag + "Dialog failed. " + allMessages.Message);
            }
        }

        #endregion
    }
}
