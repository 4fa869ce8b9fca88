/*
 * Drives a page that emails a booking's itinerary to one or more addresses typed by the user, with
 * or without a price summary. Initialize reads the booking summary from the navigation parameters
 * once, then loads the device's contact email addresses so GetEmailSuggestionsAsync can offer
 * prefix matches as the user types. The Emails collection of entry rows starts with one blank row
 * and is grown or shrunk by the add and delete commands. SendItineraryCommand routes to one of two
 * send commands by the IncludePaymentSummary flag. Each send validates the rows, checks
 * connectivity and database reachability, calls the correspondence service, retries once after a
 * token refresh, and reports the outcome by alert and analytics event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelvaDex.CommonCode.Exceptions;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using MelvaDex.VelvaRex.Services;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using NavigationParameters = Prism.Navigation.NavigationParameters;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails
{
    /// <summary>
    /// Holds the booking being shared, the entry rows, the device contact addresses and the
    /// commands bound by the view; IsBusy, inherited from the base class, gates all three send
    /// commands.
    /// </summary>
    public class ShareBookingPageViewModel: ViewModelBase
    {
        #region Private Members
        #region General
        /// <summary>
        /// Prefix for the Debug output written when reading contacts throws.
        /// </summary>
        private const string Tag = "ShareBookingPageViewModel - ";
        private const string ShareBookingPageEventTag = "ShareBookingPage: ";
        
        /// <summary>
        /// Event name passed to Analytics.TrackEvent at every stage of the travel-details-only
        /// send: validation failed or passed, then success or failure.
        /// </summary>
        private const string SendItineraryWithTravelDetailsOnlyButtonTapped = "ShareBookingPage: Send itinerary with travel details only button tapped";
        /// <summary>
        /// Event name for the same four stages of the send that includes the price summary.
        /// </summary>
        private const string SendItineraryWithPriceSummaryButtonTapped = "ShareBookingPage: Send itinerary with price summary button tapped";

        private readonly IStatusDataService m_statusDataService;
        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_dialogService;
        private readonly IIdentityDataService m_identityDataService;
        private readonly ICorrespondenceDataService m_correspondenceDataService;
       
        /// <summary>
        /// Set on the first Initialize call so later calls return at once; without it, contacts
        /// would be appended to m_myDeviceEmails a second time.
        /// </summary>
        private bool HasInitialized { get; set; }

        #endregion

        #region Methods Data Members

        /// <summary>
        /// Every email address of every device contact, filled by GetContactsAsync and searched by
        /// GetEmailSuggestionsAsync; it is only ever appended to.
        /// </summary>
        private List<Email> m_myDeviceEmails;

        #endregion

        #region Properties Data Members

        /// <summary>
        /// Id of the booking from the summary passed in, sent as a string to the correspondence
        /// service; it stays 0 if no bookingSummary parameter was given.
        /// </summary>
        private long m_bookingNodeId;
        
        /// <summary>
        /// Supplies the ids of new blank Email rows through Next(), which returns a non-negative
        /// int.
        /// </summary>
        private Random m_randomIdGenerator;
        
        /// <summary>
        /// Entry rows bound to the page; the first row is the primary address that validation
        /// requires to be filled.
        /// </summary>
        private ObservableCollection<Email> m_emails;
        /// <summary>
        /// Suggestion list, replaced with a new collection on each GetEmailSuggestionsAsync call.
        /// </summary>
        private ObservableCollection<Email> m_myFilteredDeviceEmails;
        
        /// <summary>
        /// Whether the view offers the priced itinerary; Initialize only ever sets it to true.
        /// </summary>
        private bool m_showSendPricedItineraryOption;
        /// <summary>
        /// Set to true by GetContactsAsync when at least one device contact has an email address.
        /// </summary>
        private bool m_hasContactsWithEmailAddresses;
        
        private string m_bookingImageUri;
        private string m_bookingDestination;
        
        private DateTime m_bookingDepartureDate;
        
        /// <summary>
        /// Chooses which send command SendItineraryCommand runs; flipped by
        /// IncludePaymentSummaryCheckboxCommand.
        /// </summary>
        private bool m_includePaymentSummary;
        #endregion

        #region Commands

        /// <summary>
        /// Backing fields for the commands; each command property creates its command on first read
        /// and returns the same instance afterwards.
        /// </summary>
        private DelegateCommand m_sendItineraryCommand;
        private DelegateCommand m_SendItineraryWithTravelDetailsOnlyCommand;
        private DelegateCommand m_sendItineraryWithFullBookingDetailsCommand;
        
        private DelegateCommand m_addEmailAddressCommand;
        private DelegateCommand<string> m_getEmailSuggestionsCommand;
        
        private DelegateCommand<Email> m_deleteEmailCommand;
        
        private DelegateCommand m_includePaymentSummaryCheckboxCommand;

        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// Stores the injected services and seeds Emails with one blank row, so the page opens with
        /// an entry field and validation always has a first row to check.
        /// </summary>
        public ShareBookingPageViewModel(IStatusDataService statusDataService,
            INavigationService navigationService, IPageDialogService dialogService,
            IIdentityDataService identityDataService, ICorrespondenceDataService correspondenceDataService) : base(navigationService, dialogService)
        {
            m_statusDataService = statusDataService;
            m_navigationService = navigationService;
            m_dialogService = dialogService;
            m_identityDataService = identityDataService;
            m_correspondenceDataService = correspondenceDataService;

            Emails = new ObservableCollection<Email>();
            
            m_randomIdGenerator = new Random();
            
            // Add empty email by default
            Emails.Add(new Email(m_randomIdGenerator.Next()));
            
            // Empty until GetContactsAsync fills it during Initialize, so suggestion lookups
            // before then find nothing.
            m_myDeviceEmails = new List<Email>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Replacing the collection raises change notification through SetProperty; adding and
        /// removing rows notify through the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<Email> Emails
        {
            get { return m_emails; }
            set
            {
                SetProperty(ref m_emails, value);
            }
        }

        public ObservableCollection<Email> MyFilteredDeviceEmails
        {
            get { return m_myFilteredDeviceEmails; }
            set { SetProperty(ref m_myFilteredDeviceEmails, value); }
        }
        public bool ShowSendPricedItineraryOption
        {
            get { return m_showSendPricedItineraryOption; }
            set
            {
                SetProperty(ref m_showSendPricedItineraryOption, value);
            }
        }

        public bool HasContactsWithEmailAddresses
        {
            get { return m_hasContactsWithEmailAddresses; }
            set
            {
                SetProperty(ref m_hasContactsWithEmailAddresses, value);
            }
        }
        
        public string BookingImageUri
        {
            get { return m_bookingImageUri; }
            set { SetProperty(ref m_bookingImageUri, value); }
        }

        public string BookingDestination
        {
            get { return m_bookingDestination; }
            set { SetProperty(ref m_bookingDestination, value); }
        }

        public DateTime BookingDepartureDate
        {
            get { return m_bookingDepartureDate; }
            set { SetProperty(ref m_bookingDepartureDate, value);}
        }

        public bool IncludePaymentSummary
        {
            get { return m_includePaymentSummary; }
            set { SetProperty(ref m_includePaymentSummary, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Because it is async void, the navigation framework does not wait for it; base.Initialize
        /// runs only after the contacts have been loaded.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            if (HasInitialized)
            {
                return;
            }

            HasInitialized = true;

            Title = AppResources.ShareBookingTitlePage;

            // Without this parameter the booking fields keep their defaults and m_bookingNodeId
            // stays 0, but contacts are still loaded below.
            if (parameters.ContainsKey("bookingSummary"))
            {
                // Get booking summary details
                var bookingSummary = (CommonCode.Models.MyBookingDetails.Summary) parameters["bookingSummary"];
                
                // Get booking node Id
                m_bookingNodeId = bookingSummary.Id;
                
                BookingImageUri = bookingSummary.ImageUri;
                BookingDestination = bookingSummary.Destination;
                BookingDepartureDate = bookingSummary.DepartureDate;
                // The priced option shows when a logged-in user views an account booking, or
                // whenever shared data is not suppressed. For example, logged out with
                // SuppressSharedData false shows it; logged in on a non-account booking with
                // SuppressSharedData true does not.
                if ((Settings.IsLoggedIn && bookingSummary.IsAccountBooking) || bookingSummary.SuppressSharedData == false)
                {
                    ShowSendPricedItineraryOption = true;
                }
            }

            // The three send commands observe IsBusy, so they stay disabled while contacts load.
            IsBusy = true;
            
            // Get contacts from device
            await GetContactsAsync();
            
            IsBusy = false;

            base.Initialize(parameters);
        }

        #region Commands
        /// <summary>
        /// Sends in whichever form the checkbox chose; disabled while IsBusy is true.
        /// </summary>
        public DelegateCommand SendItineraryCommand => m_sendItineraryCommand ?? (m_sendItineraryCommand = new DelegateCommand(ExecuteSendItineraryCommand, CanExecuteSendItineraryCommand).ObservesProperty(() => IsBusy));
        private bool CanExecuteSendItineraryCommand()
        {
            return !IsBusy;
        }
        private void ExecuteSendItineraryCommand()
        {
            // The chosen command's handler is async void, so this method returns before the send
            // finishes.
            if (IncludePaymentSummary)
            {
                SendItineraryWithFullBookingDetailsCommand.Execute();
            }
            else
            {
                SendItineraryWithTravelDetailsOnlyCommand.Execute();
            }
        }
        
        public DelegateCommand SendItineraryWithTravelDetailsOnlyCommand => m_SendItineraryWithTravelDetailsOnlyCommand ?? (m_SendItineraryWithTravelDetailsOnlyCommand = new DelegateCommand(ExecuteSendItineraryWithTravelDetailsOnlyCommand, CanExecuteSendItineraryWithTravelDetailsOnlyCommand).ObservesProperty(() => IsBusy));
        private bool CanExecuteSendItineraryWithTravelDetailsOnlyCommand()
        {
            return !IsBusy;
        }
        /// <summary>
        /// Validates the rows, logs analytics, sets IsBusy, checks the network and the database,
        /// sends with the flag false, retries once after a token refresh on an authentication
        /// error, then reports success or failure.
        /// </summary>
        private async void ExecuteSendItineraryWithTravelDetailsOnlyCommand()
        {
            // Perform client side validation
            if (! await ValidateEmailAddressAsync())
            {
                Analytics.TrackEvent(SendItineraryWithTravelDetailsOnlyButtonTapped,
                    new Dictionary<string, string>
                    {
                        {"Status", "Client side validation failed"},
                        {"BookingRef", Settings.CurrentContactShortBookingRef},
                        {"LoginId", Settings.LoginId.ToString()}
                    });

                return;
            }
            
            Analytics.TrackEvent(SendItineraryWithTravelDetailsOnlyButtonTapped,
                new Dictionary<string, string>
                {
                    {"Status", "Client side validation passed"},
                    {"BookingRef", Settings.CurrentContactShortBookingRef},
                    {"LoginId", Settings.LoginId.ToString()}
                });

            // Set only after validation, so validation alerts appear without the busy state; it is
            // cleared at the bottom once the network branch finishes.
            IsBusy = true;
            
            // Only full internet access counts; any other network state takes the no-network
            // alert.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Check if we can communicate with the database
                bool referenceDataAvailable = await m_statusDataService.IsDatabaseReachableAsync(false);

                // When the database is unreachable no alert is shown and the method just clears
                // IsBusy.
                if (referenceDataAvailable)
                {
                    bool result = false;
                    
                    // Get all email addresses entered by user
                    List<string> emailAddresses = new List<string>();

                    foreach (var email in Emails)
                    {
                        if (!string.IsNullOrWhiteSpace(email.Address))
                        {
                            emailAddresses.Add(email.Address);
                        }
                    }
                    
                    try
                    {
                        // The false flag is the only difference in this call from the one in the
                        // full-details send.
                        result = 
                            await m_correspondenceDataService.SendItinerary(m_bookingNodeId.ToString(), emailAddresses.ToArray(), false);
                    }
                    catch (ServiceAuthenticationException)
                    {
                        // We need to refresh the token and retry
                        if (await m_identityDataService.RefreshTokenAsync())
                        {
                            // Retried once with the same addresses; if the refresh returns false,
                            // result stays false and the failure alert is shown.
                            result = 
                                await m_correspondenceDataService.SendItinerary(m_bookingNodeId.ToString(), emailAddresses.ToArray(), false);
                        }
                    }

                    // result is false when the service returned false or the token refresh failed.
                    if (result)
                    {
                        Analytics.TrackEvent(SendItineraryWithTravelDetailsOnlyButtonTapped,
                            new Dictionary<string, string>
                            {
                                {"Status", "Success - Itinerary with travel details only sent"}, 
                                {"BookingRef", Settings.CurrentContactShortBookingRef},
                                {"LoginId", Settings.LoginId.ToString()}
                            });

                        await m_dialogService.DisplayAlertAsync(AppResources.SuccessTitleAlert,
                            AppResources.SendItinerarySuccessStatusMessageAlert,
                            AppResources.CancelBtnAlert);
                    }
                    else
                    {
                        Analytics.TrackEvent(SendItineraryWithTravelDetailsOnlyButtonTapped,
                            new Dictionary<string, string>
                            {
                                {"Status", "Failed - Itinerary with travel details only not sent"}, 
                                {"BookingRef", Settings.CurrentContactShortBookingRef},
                                {"LoginId", Settings.LoginId.ToString()}
                            });

                        await m_dialogService.DisplayAlertAsync(AppResources.SendItineraryErrorStatusTitleAlert,
                            AppResources.PleaseTryAgainMessageAlert,
                            AppResources.CancelBtnAlert);
                    }
                }
            }
            else
            {
                // Shown for every network state other than Internet; no analytics event is logged
                // on this path.
                await m_dialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert,
                    AppResources.NoNetworkConnectionMessageAlert,
                    AppResources.CancelBtnAlert);
            }

            IsBusy = false;
        }
        
        /// <summary>
        /// Built like the travel-details command and likewise disabled while IsBusy is true.
        /// </summary>
        public DelegateCommand SendItineraryWithFullBookingDetailsCommand => m_sendItineraryWithFullBookingDetailsCommand ?? (m_sendItineraryWithFullBookingDetailsCommand = new DelegateCommand(ExecuteSendItineraryWithFullBookingDetailsCommand, CanExecuteSendItineraryWithFullBookingDetailsCommand).ObservesProperty(() => IsBusy));
        private bool CanExecuteSendItineraryWithFullBookingDetailsCommand()
        {
            return !IsBusy;
        }
        /// <summary>
        /// Mirrors ExecuteSendItineraryWithTravelDetailsOnlyCommand step for step; only the true
        /// flag passed to SendItinerary and the analytics event name and statuses differ, so a
        /// change to one flow usually belongs in both.
        /// </summary>
        private async void ExecuteSendItineraryWithFullBookingDetailsCommand()
        {
            // Perform client side validation
            if (! await ValidateEmailAddressAsync())
            {
                Analytics.TrackEvent(SendItineraryWithPriceSummaryButtonTapped,
                    new Dictionary<string, string>
                    {
                        {"Status", "Client side validation failed"},
                        {"BookingRef", Settings.CurrentContactShortBookingRef},
                        {"LoginId", Settings.LoginId.ToString()}
                    });

                return;
            }
            
            Analytics.TrackEvent(SendItineraryWithPriceSummaryButtonTapped,
                new Dictionary<string, string>
                {
                    {"Status", "Client side validation passed"},
                    {"BookingRef", Settings.CurrentContactShortBookingRef},
                    {"LoginId", Settings.LoginId.ToString()}
                });

            IsBusy = true;
            
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Check if we can communicate with the database
                bool referenceDataAvailable = await m_statusDataService.IsDatabaseReachableAsync(false);

                if (referenceDataAvailable)
                {
                    bool result = false;
                    
                    // Get all email addresses entered by user
                    List<string> emailAddresses = new List<string>();

                    foreach (var email in Emails)
                    {
                        if (!string.IsNullOrWhiteSpace(email.Address))
                        {
                            emailAddresses.Add(email.Address);
                        }
                    }
                    
                    try
                    {
                        // The true flag is what distinguishes this send from the
                        // travel-details-only one.
                        result = 
                            await m_correspondenceDataService.SendItinerary(m_bookingNodeId.ToString(), emailAddresses.ToArray(), true);
                    }
                    catch (ServiceAuthenticationException)
                    {
                        // We need to refresh the token and retry
                        if (await m_identityDataService.RefreshTokenAsync())
                        {
                            // Single retry after a successful token refresh; a failed refresh
                            // leaves result false.
                            result = 
                                await m_correspondenceDataService.SendItinerary(m_bookingNodeId.ToString(), emailAddresses.ToArray(), true);
                        }
                    }

                    if (result)
                    {
                        Analytics.TrackEvent(SendItineraryWithPriceSummaryButtonTapped,
                            new Dictionary<string, string>
                            {
                                {"Status", "Success - Itinerary with price summary sent"}, 
                                {"BookingRef", Settings.CurrentContactShortBookingRef},
                                {"LoginId", Settings.LoginId.ToString()}
                            });

                        await m_dialogService.DisplayAlertAsync(AppResources.SuccessTitleAlert,
                            AppResources.SendItinerarySuccessStatusMessageAlert,
                            AppResources.CancelBtnAlert);
                    }
                    else
                    {
                        Analytics.TrackEvent(SendItineraryWithPriceSummaryButtonTapped,
                            new Dictionary<string, string>
                            {
                                {"Status", "Failed - Itinerary with price summary not sent"}, 
                                {"BookingRef", Settings.CurrentContactShortBookingRef},
                                {"LoginId", Settings.LoginId.ToString()}
                            });

                        await m_dialogService.DisplayAlertAsync(AppResources.SendItineraryErrorStatusTitleAlert,
                            AppResources.PleaseTryAgainMessageAlert,
                            AppResources.CancelBtnAlert);
                    }
                }
            }
            else
            {
                await m_dialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert,
                    AppResources.NoNetworkConnectionMessageAlert,
                    AppResources.CancelBtnAlert);
            }

            IsBusy = false;
        }

        public DelegateCommand AddEmailAddressCommand => m_addEmailAddressCommand ?? (m_addEmailAddressCommand = new DelegateCommand(ExecuteAddEmailAddressCommand, CanExecuteAddEmailAddressCommand));
        private bool CanExecuteAddEmailAddressCommand()
        {
            return true;
        }
        /// <summary>
        /// A new blank row is added only when the last row has text, so at most one empty row sits
        /// at the end. Last() relies on Emails holding at least one row, which the constructor and
        /// the delete command keep true.
        /// </summary>
        private async void ExecuteAddEmailAddressCommand()
        {
            if (!string.IsNullOrWhiteSpace(Emails?.Last().Address))
            {
                Emails?.Add(new Email(m_randomIdGenerator.Next()));
            }
            else
            {
                await m_dialogService.DisplayAlertAsync(AppResources.MissingEmailAddressTitleAlert,
                    AppResources.MissingEmailAddressMessageAlert,
                    AppResources.CancelBtnAlert);
            }
        }
        
        public DelegateCommand<string> GetEmailSuggestionsCommand => m_getEmailSuggestionsCommand ?? (m_getEmailSuggestionsCommand = new DelegateCommand<string>(ExecuteGetEmailSuggestionsCommand, CanExecuteGetEmailSuggestionsCommand));
        private bool CanExecuteGetEmailSuggestionsCommand(string parameter)
        {
            return true;
        }
        /// <summary>
        /// Passes the text from the command parameter straight to GetEmailSuggestionsAsync.
        /// </summary>
        private async void ExecuteGetEmailSuggestionsCommand(string parameter)
        {
            // Get filtered list
            await GetEmailSuggestionsAsync(parameter);
        }
        
        public DelegateCommand<Email> DeleteEmailCommand => m_deleteEmailCommand ?? (m_deleteEmailCommand = new DelegateCommand<Email>(ExecuteDeleteEmailCommand, CanExecuteDeleteEmailCommand));
        private bool CanExecuteDeleteEmailCommand(Email parameter)
        {
            return true;
        }
        /// <summary>
        /// The row is removed only when more than one row remains. The list therefore never drops
        /// below one row, which validation and add both rely on.
        /// </summary>
        private void ExecuteDeleteEmailCommand(Email parameter)
        {
            // Verify parameter passed in
            if (parameter != null)
            {
                // With only one row left the delete does nothing and shows no alert.
                if (Emails?.Count > 1)
                {
                    if (Emails.Contains(parameter))
                    {
                        Emails.Remove(parameter);
                        
                        // Force observable collection to reload
                        RaisePropertyChanged(nameof(Emails));
                    }
                }
            }
        }
        public DelegateCommand IncludePaymentSummaryCheckboxCommand => m_includePaymentSummaryCheckboxCommand ?? (m_includePaymentSummaryCheckboxCommand = new DelegateCommand(ExecuteIncludePaymentSummaryCheckboxCommand, CanExecuteIncludePaymentSummaryCheckboxCommand));
        private bool CanExecuteIncludePaymentSummaryCheckboxCommand()
        {
            return true;
        }
        /// <summary>
        /// Flips the flag on each tap, so the next send uses the other command.
        /// </summary>
        private void ExecuteIncludePaymentSummaryCheckboxCommand()
        {
            IncludePaymentSummary = !IncludePaymentSummary;
        }

        #endregion
        
        public async Task GetEmailSuggestionsAsync(string text)
        {
            IEnumerable<Email> filteredList;

            // Use Task.Run to offload this onto a background thread
            filteredList = await Task.Run(() => m_myDeviceEmails.Where(x => x.Address.StartsWith(text, StringComparison.InvariantCultureIgnoreCase)));

            // A new collection is assigned rather than the old one cleared, so the binding
            // receives a fresh list each time.
            MyFilteredDeviceEmails = new ObservableCollection<Email>(filteredList);
        }
        
        /// <summary>
        /// Loads every email address of the device contacts into m_myDeviceEmails when
        /// read-contacts permission is granted or can be obtained. On Android, if a rationale
        /// should be shown, the user is asked first and declining ends the load; on iOS, a prior
        /// denial ends it without prompting. Any exception is written to Debug output and
        /// swallowed, leaving the suggestion list empty or partly filled.
        /// </summary>
        private async Task GetContactsAsync()
        {
            try
            {
                var status = await Permissions.CheckStatusAsync<Permissions.ContactsRead>();

                if (status != PermissionStatus.Granted)
                {
                    if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        // Android reports this after the user has denied before; the app's own
                        // alert explains the need and lets the user decline without the system
                        // prompt.
                        if (Permissions.ShouldShowRationale<Permissions.ContactsRead>())
                        {
                            var shouldRequestPermissionAgain =
                                await m_dialogService.DisplayAlertAsync(AppResources.ContactsPermissionRequestTitleAlert,
                                    AppResources.ContactsPermissionRequestMessageAlert,
                                    AppResources.AllowTextBtnAlert,
                                    AppResources.DenyTextBtnAlert);

                            if (!shouldRequestPermissionAgain)
                            {
                                return;
                            }
                        }
                    }
                    else if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        // iOS shows its system prompt only once, so a Denied status means asking
                        // again would not prompt the user.
                        if (status == PermissionStatus.Denied)
                        {
                            // Contacts permission has been denied on this device
                            return;
                        }
                    }

                    // Attempt to request permission to read contacts
                    status = await Permissions.RequestAsync<Permissions.ContactsRead>();
                }

                // Check if permission was granted
                if (status == PermissionStatus.Granted)
                {
                    try
                    {
                        // Contacts are read and copied into a list on a background thread.
                        List<Contact> allDeviceContacts = await Task.Run(async () => (await Contacts.GetAllAsync()).ToList());

                        if (allDeviceContacts == null)
                        {
                            return;
                        }
                        
                        // Filter for contacts that have 1 or more email addresses
                        var contactWithEmailAddresses = allDeviceContacts.Where(x => x.Emails.Count > 0);

                        // Each address of each matching contact is added, so a contact with two
                        // addresses yields two suggestions.
                        if (contactWithEmailAddresses != null && contactWithEmailAddresses.Count() > 0)
                        {
                            // We have contacts with email addresses
                            HasContactsWithEmailAddresses = true;

                            // Add contact email addresses to list
                            foreach (var contactWithEmailAddress in contactWithEmailAddresses)
                            {
                                foreach (var contactEmail in contactWithEmailAddress.Emails)
                                {
                                    m_myDeviceEmails.Add(new Email(contactEmail.EmailAddress));
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.WriteLine(Tag + e.Message);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // Catch all for the moment.
                Debug.WriteLine(Tag + e.Message);
            }
        }

        private async Task<bool> ValidateEmailAddressAsync()
        {
            if (Emails.Count > 0)
            {
                // Check primary email address which is the first one in an item list
                if (string.IsNullOrWhiteSpace(Emails[0].Address))
                {
                    await m_dialogService.DisplayAlertAsync(AppResources.MissingEmailAddressTitleAlert,
                        AppResources.MissingEmailAddressItineraryMessageAlert,
                        AppResources.CancelBtnAlert);

                    return false;
                }
                
                foreach (var email in Emails)
                {
                    // Only validate email addresses that have been entered
                    if (!string.IsNullOrWhiteSpace(email.Address))
                    {
                        // The pattern is matched ignoring case, with a 250 ms match timeout.
                        if (!Regex.IsMatch(email.Address,
                            @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$",
                            RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)))
                        {
                            await m_dialogService.DisplayAlertAsync(AppResources.InvalidEmailAddressTitleAlert,
                                AppResources.InvalidEmailAddressMessageAlert,
                                AppResources.CancelBtnAlert);

                            return false;
                        }
                    }
                }

                return true;
            }

            return false;
        }
        #endregion
    }
}
