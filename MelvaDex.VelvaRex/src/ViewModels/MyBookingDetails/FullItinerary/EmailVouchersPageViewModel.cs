/*
 * Lets the user email one or more vouchers from a booking's itinerary to a list of addresses typed
 * into rows, with suggestions taken from the device's contacts. Initialize does its work once per
 * instance. It reads the booking, the vouchers and the preselected product from the navigation
 * parameters, ticks that voucher, then loads contact addresses into m_myDeviceEmails while IsBusy
 * keeps SendCommand disabled. GetEmailSuggestionsAsync filters those addresses by prefix into
 * MyFilteredDeviceEmails. SendCommand validates the rows, checks that a voucher is ticked, and
 * checks the network and the database before Send posts all addresses and ticked product IDs in
 * one call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelvaDex.CommonCode.Exceptions;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using MelvaDex.CommonCode.Helpers;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary
{
    public class EmailVouchersPageViewModel : ViewModelBase
    {
        private const string Tag = "EmailVouchersPageViewModel - ";
        private const string EmailVouchersPageEventTag = "EmailVouchersPage: ";
        /// <summary>
        /// Event name shared by every analytics event raised from SendCommand; each event's
        /// "Status" value carries the outcome.
        /// </summary>
        private const string SendButtonTapped = EmailVouchersPageEventTag + "Send button tapped";
        /// <summary>
        /// Set only from the "bookingNodeId" parameter and passed unchanged to the correspondence
        /// service in Send.
        /// </summary>
        private string BookingNodeId { get; set; }
        private readonly IStatusDataService m_statusDataService;
        private readonly IPageDialogService m_dialogService;
        private readonly IIdentityDataService m_identityDataService;
        private readonly ICorrespondenceDataService m_correspondenceDataService;

        /// <summary>
        /// The collection is built from the list passed in by navigation and holds the same voucher
        /// objects, so IsChecked changes made here change those objects.
        /// </summary>
        private ObservableCollection<ItineraryVoucher> m_myItineraryVouchers;
        public ObservableCollection<ItineraryVoucher> MyItineraryVouchers
        {
            get { return m_myItineraryVouchers; }
            set { SetProperty(ref m_myItineraryVouchers, value); }
        }

        /// <summary>
        /// Compared with each voucher's ProductId in Initialize to tick the voucher the user came
        /// from.
        /// </summary>
        private string SelectedItineraryVoucherProductId { get; set; }

        /// <summary>
        /// Guards Initialize so that contacts are appended to m_myDeviceEmails at most once.
        /// </summary>
        private bool HasInitialized { get; set; } = false;

        /// <summary>
        /// One entry per recipient row. The constructor adds the first row, and
        /// ExecuteDeleteEmailCommand never removes the last one.
        /// </summary>
        private ObservableCollection<Email> m_emails;
        public ObservableCollection<Email> Emails
        {
            get { return m_emails; }
            set { SetProperty(ref m_emails, value); }
        }

        /// <summary>
        /// Every address of every device contact that has one, filled by GetContactsAsync and read
        /// only by GetEmailSuggestionsAsync.
        /// </summary>
        private List<Email> m_myDeviceEmails;

        private ObservableCollection<Email> m_myFilteredDeviceEmails;
        public ObservableCollection<Email> MyFilteredDeviceEmails
        {
            get { return m_myFilteredDeviceEmails; }
            set { SetProperty(ref m_myFilteredDeviceEmails, value); }
        }

        /// <summary>
        /// Supplies the number passed to each new Email row.
        /// </summary>
        private readonly Random m_randomIdGenerator;
        /// <summary>
        /// Set to true only when contacts were read and at least one has an address; nothing here
        /// sets it back to false.
        /// </summary>
        private bool m_hasContactsWithEmailAddresses;
        public bool HasContactsWithEmailAddresses
        {
            get { return m_hasContactsWithEmailAddresses; }
            set { SetProperty(ref m_hasContactsWithEmailAddresses, value); }
        }

        public EmailVouchersPageViewModel(IStatusDataService statusDataService,
            INavigationService navigationService,
            IPageDialogService dialogService,
            IIdentityDataService identityDataService,
            ICorrespondenceDataService correspondenceDataService) : base(navigationService, dialogService)
        {
            m_statusDataService = statusDataService;
            m_dialogService = dialogService;
            m_identityDataService = identityDataService;
            m_correspondenceDataService = correspondenceDataService;
            Emails = new ObservableCollection<Email>();
            m_randomIdGenerator = new Random();
            // Adds the first recipient row so the page opens with one field.
            Emails.Add(new Email(m_randomIdGenerator.Next()));
            m_myDeviceEmails = new List<Email>();
        }

        public override async void Initialize(INavigationParameters parameters)
        {
            // A second call returns here, so vouchers are not re-ticked and device addresses are
            // not added twice.
            if(HasInitialized)
            {
                return;
            }

            HasInitialized = true;

            Title = AppResources.EmailVouchersTitlePage;

            if (parameters.ContainsKey("bookingNodeId"))
            {
                BookingNodeId = (string) parameters["bookingNodeId"];
            }

            if (parameters.ContainsKey("itineraryVouchers"))
            {
                var itineraryVouchers = (List<ItineraryVoucher>) parameters["itineraryVouchers"];
                MyItineraryVouchers = new ObservableCollection<ItineraryVoucher>(itineraryVouchers);
                RaisePropertyChanged(nameof(MyItineraryVouchers));
            }

            if (parameters.ContainsKey("bookingNodeId"))
            {
                SelectedItineraryVoucherProductId = (string)parameters["selectedItineraryVoucherProductId"];
            }

            // SendCommand observes IsBusy, so sending stays disabled until the contact load
            // finishes or gives up.
            IsBusy = true;
            
            //show the previously selected voucher as checked
            foreach (var voucher in MyItineraryVouchers)
            {
                if (voucher.ProductId == SelectedItineraryVoucherProductId)
                {
                    voucher.IsChecked = true;
                }
            }

            await GetContactsAsync();
            IsBusy = false;

            base.Initialize(parameters);
        }

        /// <summary>
        /// Unticks every voucher on leaving, so the shared voucher objects do not carry this page's
        /// choices into the next visit.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            foreach (var voucher in MyItineraryVouchers)
            {
                voucher.IsChecked = false;
            }

            base.OnNavigatedFrom(parameters);
        }

        private DelegateCommand m_addEmailAddressCommand;
        public DelegateCommand AddEmailAddressCommand
        {
            // Created on first use. CanExecute always returns true, so adding rows is never
            // disabled.
            get { return m_addEmailAddressCommand ?? (m_addEmailAddressCommand = new DelegateCommand(ExecuteAddEmailAddressCommand, CanExecuteAddEmailAddressCommand)); }
        }

        private bool CanExecuteAddEmailAddressCommand()
        {
            return true;
        }

        private void ExecuteAddEmailAddressCommand()
        {
            // Each new row gets its own draw from m_randomIdGenerator.
            Emails?.Add(new Email(m_randomIdGenerator.Next()));
        }

        private DelegateCommand<Email> m_deleteEmailCommand;
        public DelegateCommand<Email> DeleteEmailCommand
        {
            get { return m_deleteEmailCommand ?? (m_deleteEmailCommand = new DelegateCommand<Email>(ExecuteDeleteEmailCommand, CanExecuteDeleteEmailCommand)); }
        }

        private bool CanExecuteDeleteEmailCommand(Email parameter)
        {
            return true;
        }

        private void ExecuteDeleteEmailCommand(Email parameter)
        {
            // A row is removed only while more than one row remains, so the list never becomes
            // empty. A null parameter does nothing.
            if (parameter is { })
            {
                if (Emails?.Count > 1 && Emails.Contains(parameter))
                {
                    Emails.Remove(parameter);
                    RaisePropertyChanged(nameof(Emails));
                }
            }
        }

        private DelegateCommand m_sendCommand;
        public DelegateCommand SendCommand
        {
            // ObservesProperty re-evaluates CanExecuteSendCommand whenever IsBusy changes, so the
            // command is disabled while contacts load and while a send runs.
            get { return m_sendCommand ?? (m_sendCommand = new DelegateCommand(ExecuteSendCommand, CanExecuteSendCommand).ObservesProperty(() => IsBusy)); }
        }

        private bool CanExecuteSendCommand()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Each check stops the flow at the first failure, in this order: the addresses, a ticked
        /// voucher, the network, the database, then the send itself. Validation failures and the
        /// send result are logged with the booking reference and login ID.
        /// </summary>
        private async void ExecuteSendCommand()
        {
            // ValidateEmailAddressAsync shows its own alert, so this branch only logs.
            var areEmailAddressesValid = await ValidateEmailAddressAsync();
            
            if (!areEmailAddressesValid)
            {
                Analytics.TrackEvent(SendButtonTapped,
                    new Dictionary<string, string>()
                    {
                        {
                            "Status",
                            "Client side validation failed - Missing or invalid email address"
                        },
                        {
                            "BookingRef",
                            Settings.CurrentContactShortBookingRef
                        },
                        {
                            "LoginId",
                            Settings.LoginId.ToString()
                        }
                    });
                return;
            }
            
            // The loop stops at the first ticked voucher. For example, with three vouchers and
            // only the second ticked, it passes after two checks.
            var hasAtLeastOneSelectedVoucher = false;
            foreach (var voucher in MyItineraryVouchers)
            {
                if (voucher.IsChecked)
                {
                    hasAtLeastOneSelectedVoucher = true;
                    break;
                }
            }

            if (!hasAtLeastOneSelectedVoucher)
            {
                Analytics.TrackEvent(SendButtonTapped,
                    new Dictionary<string, string>()
                    {
                        {
                            "Status",
                            "Client side validation failed - No selected vouchers"
                        },
                        {
                            "BookingRef",
                            Settings.CurrentContactShortBookingRef
                        },
                        {
                            "LoginId",
                            Settings.LoginId.ToString()
                        }
                    });
                await m_dialogService.DisplayAlertAsync(AppResources.NoSelectedVouchersTitleAlert,
                    AppResources.NoSelectedVouchersMessageAlert,
                    AppResources.CancelBtnAlert);
                return;
            }
            
            // IsBusy is set only after client-side validation, so the early returns above leave it
            // unchanged. Every path below resets it.
            IsBusy = true;
            
            // Any access level other than full Internet counts as offline, including
            // ConstrainedInternet and Local.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await m_dialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert,
                    AppResources.NoNetworkConnectionMessageAlert,
                    AppResources.CancelBtnAlert);
                IsBusy = false;
                return;
            }
            
            // When the database is reported unreachable, nothing is sent and no alert is shown
            // here; the method only falls through to reset IsBusy.
            var isDatabaseReachable = await m_statusDataService.IsDatabaseReachableAsync(false);

            if (isDatabaseReachable)
            {
                // A send that throws counts as not sent, so the error alert shows and IsBusy is reset.
                bool hasSentEmail;
                try
                {
                    hasSentEmail = await Send();
                }
                catch (Exception)
                {
                    hasSentEmail = false;
                }
                
                if (hasSentEmail)
                {
                    Analytics.TrackEvent(SendButtonTapped,
                        new Dictionary<string, string>()
                        {
                            {
                                "Status",
                                "Success - One or more selected vouchers emailed"
                            },
                            {
                                "BookingRef",
                                Settings.CurrentContactShortBookingRef
                            },
                            {
                                "LoginId",
                                Settings.LoginId.ToString()
                            }
                        });
                    await m_dialogService.DisplayAlertAsync(AppResources.SuccessTitleAlert,
                        AppResources.SendVouchersSuccessStatusMessageAlert,
                        AppResources.CancelBtnAlert);
                }
                else
                {
                    Analytics.TrackEvent(SendButtonTapped,
                        new Dictionary<string, string>()
                        {
                            {
                                "Status",
                                "Failed - One or more selected vouchers not emailed"
                            },
                            {
                                "BookingRef",
                                Settings.CurrentContactShortBookingRef
                            },
                            {
                                "LoginId",
                                Settings.LoginId.ToString()
                            }
                        });
                    await m_dialogService.DisplayAlertAsync(AppResources.SendVoucherStatusTitleAlert,
                        AppResources.SendVouchersErrorStatusMessageAlert,
                        AppResources.CancelBtnAlert);
                }
            }
            
            IsBusy = false;
        }
        
        /// <summary>
        /// Keeps the device addresses that start with the typed text, ignoring case under the
        /// invariant culture. For example, "AN" keeps addresses beginning with "an" or "An", and
        /// empty text keeps all of them. The result always replaces MyFilteredDeviceEmails with a
        /// new collection.
        /// </summary>
        public async Task GetEmailSuggestionsAsync(string text)
        {
            var filteredDeviceEmails = await Task.Run(() =>
            {
                return m_myDeviceEmails.Where(x => x.Address.StartsWith(text, StringComparison.InvariantCultureIgnoreCase));
            });
            
            MyFilteredDeviceEmails = new ObservableCollection<Email>(filteredDeviceEmails);
        }

        /// <summary>
        /// Reads device contacts once the ContactsRead permission is granted, and asks for the
        /// permission first when needed. A refused permission or any exception returns quietly.
        /// m_myDeviceEmails then keeps whatever was added so far, so suggestions may simply be
        /// empty.
        /// </summary>
        private async Task GetContactsAsync()
        {
            try
            {
                var status = await Permissions.CheckStatusAsync<Permissions.ContactsRead>();

                if (status != PermissionStatus.Granted)
                {
                    // On Android, when the platform says a rationale should be shown, the app
                    // explains first. The allow button returns true and goes on to the system
                    // request; the deny button returns false and stops.
                    if (DeviceInfo.Platform == DevicePlatform.Android &&
                        Permissions.ShouldShowRationale<Permissions.ContactsRead>())
                    {
                        // Prompt the user with additional information as to why the permission is needed
                        var hasDismissedRequest = await m_dialogService.DisplayAlertAsync(AppResources.ContactsPermissionRequestTitleAlert,
                            AppResources.ContactsPermissionRequestForEmailVouchersMessageAlert,
                            AppResources.AllowTextBtnAlert,
                            AppResources.DenyTextBtnAlert);
                        if (!hasDismissedRequest)
                        {
                            return;
                        }
                    }
                    else if (DeviceInfo.Platform == DevicePlatform.iOS && status == PermissionStatus.Denied)
                    {
                        return;
                    }

                    // Reached when no branch above returned. The status from this request decides
                    // below whether contacts are read.
                    status = await Permissions.RequestAsync<Permissions.ContactsRead>();
                }

                if (status == PermissionStatus.Granted)
                {
                    try
                    {
                        // Contacts are fetched and turned into a list on a worker thread.
                        var myDeviceContacts = await Task.Run(async () => (await Contacts.GetAllAsync()).ToList());
                        if (myDeviceContacts == null)
                        {
                            return;
                        }

                        // Contacts without an address are dropped. A contact with several
                        // addresses adds one Email per address, and duplicates across contacts are
                        // kept.
                        var contactsWithEmailAddresses = myDeviceContacts.Where(x => x.Emails.Count > 0);

                        if (contactsWithEmailAddresses is { } && contactsWithEmailAddresses.Count() > 0)
                        {
                            HasContactsWithEmailAddresses = true;
                            foreach (var contactWithEmailAddresses in contactsWithEmailAddresses)
                            {
                                foreach (var emailAddress in contactWithEmailAddresses.Emails)
                                {
                                    m_myDeviceEmails.Add(new Email(emailAddress.EmailAddress, 0));
                                }
                            }
                        }
                        
                        return;
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true only when there is at least one row and every row holds a non-blank address
        /// that matches the pattern. The first failing row shows a single alert and ends the check,
        /// so later rows are not examined. An empty or null Emails returns false without any alert.
        /// </summary>
        private async Task<bool> ValidateEmailAddressAsync()
        {
            if (Emails?.Count > 0)
            {
                foreach (var email in Emails)
                {
                    if (String.IsNullOrWhiteSpace(email.Address))
                    {
                        await m_dialogService.DisplayAlertAsync(AppResources.MissingEmailAddressTitleAlert,
                            AppResources.MissingEmailAddressVouchersMessageAlert,
                            AppResources.CancelBtnAlert);
                        return false;
                    }

                    // The match ignores case and has a 250 ms timeout. A match that runs longer
                    // makes Regex.IsMatch throw RegexMatchTimeoutException instead of returning.
                    var isEmailAddressValid = Regex.IsMatch(email.Address,
                        @"^(?(\"")(\"".+?(?<!\\)\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$",
                        RegexOptions.IgnoreCase,
                        TimeSpan.FromMilliseconds(250));

                    if (!isEmailAddressValid)
                    {
                        await m_dialogService.DisplayAlertAsync(AppResources.InvalidEmailAddressTitleAlert,
                            AppResources.InvalidEmailAddressMessageAlert,
                            AppResources.CancelBtnAlert);
                        return false;
                    }
                }

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Sends one request covering every address row and every ticked voucher. On
        /// ServiceAuthenticationException the token is refreshed and the same request is made once
        /// more; a failed refresh returns false. Any other exception, including one from the retry,
        /// reaches the caller.
        /// </summary>
        private async Task<bool> Send()
        {
            var isSend = false;

            // Addresses are taken in row order, duplicates included.
            var emailAddresses = new List<string>();
            foreach (var email in Emails)
            {
                emailAddresses.Add(email.Address);
            }

            var productIds = new List<string>();
            foreach (var myItineraryVoucher in MyItineraryVouchers)
            {
                if (myItineraryVoucher.IsChecked)
                {
                    productIds.Add(myItineraryVoucher.ProductId);
                }
            }

            try
            {
                isSend = await m_correspondenceDataService.SendVoucher(BookingNodeId,
                    productIds.ToArray(),
                    emailAddresses.ToArray());
            }
            catch (ServiceAuthenticationException)
            {
                if (await m_identityDataService.RefreshTokenAsync())
                {
                    isSend = await m_correspondenceDataService.SendVoucher(BookingNodeId,
                        productIds.ToArray(),
                        emailAddresses.ToArray());
                }
            }

            return isSend;
        }
    }
}
