/*
 * Backs a modal contact page that lets the user phone a travel manager, phone an emergency
 * helpline, or compose an email about the current booking. Contact details come from the
 * navigation parameter "contactDetails" when it is present. Otherwise they come from the Akavache
 * UserAccount cache under "diallerContactDetails". If neither supplies them, a fallback number is
 * dialled and the page closes. Each contact command first logs an App Center event carrying the
 * booking reference and login id, then dials through DialPhoneNumberAsync or opens the
 * Xamarin.Essentials mail composer. The booking reference shown on the page is re-read from
 * Settings on every navigation to it.
 */
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models;
using MelvaDex.VelvaRex.Resources;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Reactive.Linq;
using Akavache;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace MelvaDex.VelvaRex.ViewModels
{
    public class DiallerContactPageViewModel : ViewModelBase
    {
        private const string Tag = nameof(DiallerContactPageViewModel) + " - ";

        /// <summary>
        /// Prefix shared by the three analytics event names below, so all events from this page
        /// start with the same text.
        /// </summary>
        private const string DiallerContactPageEventTag = "DiallerContactPage: ";
        private const string DialTravelManagerButtonTapped = DiallerContactPageEventTag + "Dial travel manager button tapped";
        private const string DialEmergencyHelplineButtonTapped = DiallerContactPageEventTag + "Dial emergency helpline button tapped";
        private const string EmailTravelManagersButtonTapped = DiallerContactPageEventTag + "Email travel managers button tapped";

        /// <summary>
        /// The {0} placeholder is filled with Settings.CurrentContactShortBookingRef; for example,
        /// a reference of ABC123 gives a subject ending in "Booking Reference ABC123".
        /// </summary>
        private const string EmailTravelManagersSubjectTemplate = "Email sent from CyvoTec App - Booking Reference {0}";

        private INavigationService m_navigationService;
        private IPageDialogService m_dialogService;

        public DiallerContactPageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            m_navigationService = navigationService;
            m_dialogService = dialogService;
        }

        /// <summary>
        /// Holds the phone numbers and email address every contact command reads, so it must be set
        /// by Initialize before any command runs.
        /// </summary>
        private ContactDetails m_diallerContactDetails;
        public ContactDetails DiallerContactDetails
        {
            get { return m_diallerContactDetails; }
            set { SetProperty(ref m_diallerContactDetails, value); }
        }

        private bool m_isContactViaEmailOptionAvailable;
        /// <summary>
        /// Has no setter and raises no change notification. The value is recomputed from Settings
        /// on every read and is true only when the short booking reference contains non-whitespace
        /// text.
        /// </summary>
        public bool IsContactViaEmailOptionAvailable
        {
            get
            {
                m_isContactViaEmailOptionAvailable = !string.IsNullOrWhiteSpace(Settings.CurrentContactShortBookingRef);

                return m_isContactViaEmailOptionAvailable;
            }
        }

        /// <summary>
        /// Set in OnNavigatedTo from a localized format string, with the booking reference in place
        /// of its placeholder.
        /// </summary>
        private string m_bookingReferenceReminderMessage;
        public string BookingReferenceReminderMessage
        {
            get { return m_bookingReferenceReminderMessage; }
            set { SetProperty(ref m_bookingReferenceReminderMessage, value); }
        }

        private string m_bookingRef;
        public string BookingRef
        {
            get { return m_bookingRef; }
            set { SetProperty(ref m_bookingRef, value); }
        }

        /// <summary>
        /// Details passed by the navigating page take priority, and the cache lookup runs only when
        /// no "contactDetails" entry exists. On the fallback path the dial and the back navigation
        /// both complete before base.Initialize runs.
        /// </summary>
        public async override void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.DiallerContactTitlePage;

            if (parameters.ContainsKey("contactDetails"))
            {
                // Direct cast: the parameter must hold a ContactDetails, otherwise the cast
                // throws.
                DiallerContactDetails = (ContactDetails)parameters["contactDetails"];
            }
            else
            {
                await GetDialllerContactDetailsAsync();
            }

            base.Initialize(parameters);
        }

        /// <summary>
        /// Runs on each arrival at the page, so BookingRef and the reminder text follow any change
        /// to the stored reference. A null reference is formatted as an empty string.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            BookingRef = Settings.CurrentContactShortBookingRef;

            BookingReferenceReminderMessage = string.Format(AppResources.BookingReferenceReminderLabel, Settings.CurrentContactShortBookingRef);

            base.OnNavigatedTo(parameters);
        }

        #region CloseModalPageCommand Command

        DelegateCommand m_closeModalPageCommand;
        /// <summary>
        /// Created lazily on the first read and reused afterwards, so bindings always get the same
        /// command instance. The same pattern is used by the other commands in this class.
        /// </summary>
        public DelegateCommand CloseModalPageCommand
        {
            get
            {
                return (m_closeModalPageCommand = m_closeModalPageCommand ??
                                                  new DelegateCommand(ExecuteCloseModalPageCommand, CanExecuteCloseModalPageCommand));
            }
        }

        private bool CanExecuteCloseModalPageCommand()
        {
            return true;
        }

        private async void ExecuteCloseModalPageCommand()
        {
            // Current page is a modal; so, just need to go back
            await m_navigationService.GoBackAsync();
        }

        #endregion

        #region DialTravelManager Command

        DelegateCommand _m_dialTravelManagerCommand;
        public DelegateCommand DialTravelManagerCommand
        {
            get
            {
                return (_m_dialTravelManagerCommand = _m_dialTravelManagerCommand ??
                                                      new DelegateCommand(ExecuteDialTravelManagerCommand, CanExecuteDialTravelManagerCommand));
            }
        }

        private bool CanExecuteDialTravelManagerCommand()
        {
            return true;
        }

        /// <summary>
        /// Records the tap before dialling. LoginId is converted to text because App Center event
        /// properties are string key/value pairs.
        /// </summary>
        private async void ExecuteDialTravelManagerCommand()
        {
            Analytics.TrackEvent(DialTravelManagerButtonTapped, new Dictionary<string, string> { { "BookingRef", Settings.CurrentContactShortBookingRef },
                                                                                                { "LoginId", Settings.LoginId.ToString() } });

            // If the node text is null or blank, PhoneDialer.Open throws ArgumentNullException,
            // which DialPhoneNumberAsync turns into an alert.
            await DialPhoneNumberAsync(DiallerContactDetails.TelephoneNumber.NodeText);
        }

        #endregion

        #region DialEmergencyHelpline Command

        DelegateCommand m_dialEmergencyHelplineCommand;
        public DelegateCommand DialEmergencyHelplineCommand
        {
            get
            {
                return (m_dialEmergencyHelplineCommand = m_dialEmergencyHelplineCommand ??
                                                         new DelegateCommand(ExecuteDialEmergencyHelplineCommand, CanExecuteDialEmergencyHelplineCommand));
            }
        }

        private bool CanExecuteDialEmergencyHelplineCommand()
        {
            return true;
        }

        private async void ExecuteDialEmergencyHelplineCommand()
        {
            Analytics.TrackEvent(DialEmergencyHelplineButtonTapped, new Dictionary<string, string> { { "BookingRef", Settings.CurrentContactShortBookingRef },
                                                                                                     { "LoginId", Settings.LoginId.ToString() } });

            // Same flow as the travel manager command, but it dials the emergency number from the
            // same ContactDetails object.
            await DialPhoneNumberAsync(DiallerContactDetails.EmergencyTelephoneNumber.NodeText);
        }

        #endregion

        #region EmailTravelManagers Command

        DelegateCommand m_emailTravelManagersCommand;
        public DelegateCommand EmailTravelManagersCommand
        {
            get
            {
                return (m_emailTravelManagersCommand = m_emailTravelManagersCommand ??
                                                       new DelegateCommand(ExecuteEmailTravelManagersCommand, CanExecuteEmailTravelManagersCommand));
            }
        }

        private bool CanExecuteEmailTravelManagersCommand()
        {
            return true;
        }

        private async void ExecuteEmailTravelManagersCommand()
        {
            Analytics.TrackEvent(EmailTravelManagersButtonTapped, new Dictionary<string, string> { { "BookingRef", Settings.CurrentContactShortBookingRef },
                                                                                                   { "LoginId", Settings.LoginId.ToString() } });
            try
            {
                // The recipient list holds one address and the body is empty, so the user writes
                // the message in their mail app.
                string subject = String.Format(EmailTravelManagersSubjectTemplate, Settings.CurrentContactShortBookingRef);

                List<String> recipients = new List<string>() { DiallerContactDetails.EmailAddress };

                var message = new EmailMessage
                {
                    Subject = subject,
                    Body = string.Empty,
                    To = recipients
                };

                // Opens the platform mail composer. A FeatureNotSupportedException means the
                // device cannot send email, and the user is told so with an alert.
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException ex)
            {
                await m_dialogService.DisplayAlertAsync(AppResources.NoEmailCanBeSentTitleAlert,
                    AppResources.NoEmailCanBeSentMessageAlert,
                    AppResources.CancelBtnAlert);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        /// <summary>
        /// Reads the contact details cached in the Akavache UserAccount store. Akavache reports a
        /// missing key with KeyNotFoundException. That case, a null cached value and any other
        /// failure all lead to the same fallback.
        /// </summary>
        private async Task GetDialllerContactDetailsAsync()
        {
            try
            {
                var cachedDialllerContactDetails = await BlobCache.UserAccount.GetObject<ContactDetails>("diallerContactDetails");

                if (cachedDialllerContactDetails != null)
                {
                    DiallerContactDetails = cachedDialllerContactDetails;
                }
                else
                {
                    await HandleNoCachedDiallerContactDetails();
                }

            }
            catch (KeyNotFoundException)
            {
                await HandleNoCachedDiallerContactDetails();
            }
            catch (Exception)
            {
                await HandleNoCachedDiallerContactDetails();
            }
        }

        /// <summary>
        /// Runs only when no contact details could be loaded: it dials the fixed fallback number
        /// and then leaves the modal. The back navigation still runs when dialling fails, because
        /// DialPhoneNumberAsync handles its own exceptions.
        /// </summary>
        private async Task HandleNoCachedDiallerContactDetails()
        {
            // Use fall back values
            await DialPhoneNumberAsync("+44 20 7946 0000");
            await m_navigationService.GoBackAsync();
        }

        /// <summary>
        /// Opens the device dialler with the number, which lets the user place the call rather than
        /// placing it directly. Failures become alerts instead of propagating, except on tablets
        /// without dialler support, where any app registered for the tel: scheme is tried.
        /// </summary>
        private async Task DialPhoneNumberAsync(string phoneNumber)
        {
            try
            {
                PhoneDialer.Open(phoneNumber);
            }
            catch (ArgumentNullException ex)
            {
                // Phone number was null or white space.
                await m_dialogService.DisplayAlertAsync(AppResources.UnexpectedErrorTitleAlert,
                                                        AppResources.NoMobileNetworkMessageAert,
                                                        AppResources.CancelBtnAlert);
            }
            catch (FeatureNotSupportedException ex)
            {
                // Phone Dialer is not supported on this device.
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    // Only the tablet idiom tries the tel: URI launch; every other idiom without
                    // dialler support gets the no-mobile-network alert in the else branch.
                    try
                    {
                        // Creates a new Uri object for the tel protocol
                        // so that any application that handles that protocol
                        // can launch and perform a phone call i.e. Skype
                        await Launcher.OpenAsync(new Uri("tel:" + phoneNumber));
                    }
                    // don't handle any exceptions since we will still want to continue navigating
                    catch (Exception e)
                    {
                        // This means the above tel: Uri scheme is not handled by any app installed
                        // on the device - Or actual exception was caused
                    }
                }
                else
                {
                    await m_dialogService.DisplayAlertAsync(AppResources.NoMobileNetworkTitleAlert,
                                                            AppResources.NoMobileNetworkMessageAert,
                                                            AppResources.CancelBtnAlert);
                }
            }
            catch (Exception ex)
            {
                // Other error has occurred.
                await m_dialogService.DisplayAlertAsync(AppResources.UnexpectedErrorTitleAlert,
                                                        AppResources.NoMobileNetworkMessageAert,
                                                        AppResources.CancelBtnAlert);
            }
        }
    }
}
