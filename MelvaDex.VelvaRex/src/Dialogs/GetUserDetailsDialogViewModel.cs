using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Common;
using Prism.Services;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace MelvaDex.VelvaRex.Dialogs
{
    /// <summary>
    /// Class to manage the information for the Get User Details dialog, in the 
    /// instance where the user is not able to login with their username/password
    /// </summary>
    public class GetUserDetailsDialogViewModel : DialogViewModelBase, IDialogAware
    {
        #region - Constants

        /// <summary>
        /// Prefix for console output only. Analytics events use the SubmitButtonTapped and
        /// CancelButtonTapped names instead.
        /// </summary>
        private const string Tag = "GetUserDetailsDialogViewModel - ";
        private const string GetUserDetailsDialogEventTag = "GetUserDetailsDialog: ";
        private const string SubmitButtonTapped = "GetUserDetailsDialog: Submit button tapped";
        private const string CancelButtonTapped = "GetUserDetailsDialog: Cancel button tapped";
        private const string RequestResetPasswordValue = " - Request to reset password";

        #endregion

        #region - Private member fields

        private readonly IStatusDataService m_statusDataService;
        private readonly IPageDialogService m_pageDialogService;
        private readonly IAccountDataService m_accountDataService;
        private readonly IDialogService m_dialogService;
        private string m_referenceNumber;
        private string m_firstName;
        private string m_lastName;
        private bool m_isUsernameReminderRequest;

        #endregion

        #region - IDialogAware interface methods

        /// <summary>
        /// Can the dialog be closed?
        /// </summary>
        /// <returns></returns>
        public bool CanCloseDialog() { return true; }

        /// <summary>
        /// On Dialog closed
        /// </summary>
        public void OnDialogClosed()
        {
            Console.WriteLine($"{Tag} Dialog closed");
        }

        /// <summary>
        /// On Dialog opened (to handle the extra parameters being passed in)
        /// </summary>
        /// <param name="parameters"></param>
        public void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters.ContainsKey("isUsernameReminderRequest"))
            {
                // Without this key the dialog stays in password-reset mode, because the flag
                // defaults to false.
                IsUsernameReminderRequest = parameters.GetValue<bool>("isUsernameReminderRequest");
            }
        }

        /// <summary>
        /// Call this to ask for the dialog to close
        /// </summary>
        public event Action<IDialogParameters> RequestClose;

        #endregion

        #region - Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public GetUserDetailsDialogViewModel(IStatusDataService statusDataService, IPageDialogService pageDialogService,
            IAccountDataService accountDataService, IDialogService dialogService)
        {
            m_statusDataService = statusDataService;
            m_pageDialogService = pageDialogService;
            m_accountDataService = accountDataService;
            m_dialogService = dialogService;

            // Neither command has a CanExecute predicate, so Submit can be tapped again while a
            // request is in flight and start a second request.
            SubmitCommand = new DelegateCommand(OnSubmitTapped);

            CancelCommand = new DelegateCommand(OnCancelTapped);
        }

        #endregion

        #region - Public properties 

        /// <summary>
        /// The Reference Number for the flight booking
        /// </summary>
        public string ReferenceNumber
        {
            get => m_referenceNumber;
            set => SetProperty(ref m_referenceNumber, value);
        }

        /// <summary>
        /// The First Name of the booking customer
        /// </summary>
        public string FirstName
        {
            get => m_firstName;
            set => SetProperty(ref m_firstName, value);
        }

        /// <summary>
        /// The Last Name of the booking customer
        /// </summary>
        public string LastName
        {
            get => m_lastName;
            set => SetProperty(ref m_lastName, value);
        }

        /// <summary>
        /// A flag to determine if the dialog is being used for 
        /// user name reminders OR for requesting passwords to be reset
        /// </summary>
        public bool IsUsernameReminderRequest
        {
            get => m_isUsernameReminderRequest;
            set => SetProperty(ref m_isUsernameReminderRequest, value);
        }

        #endregion

        #region - Commands

        /// <summary>
        /// The Submit button command
        /// </summary>
        public DelegateCommand SubmitCommand { get; }
        /// <summary>
        /// async void because DelegateCommand needs a void handler; an exception thrown after an
        /// await here is not returned to the command, so the data service calls are the places to
        /// watch.
        /// </summary>
        private async void OnSubmitTapped()
        {
            var validationOkay = await ValidateLaunchFieldsAsync();
            // The missing-fields alert has already been awaited inside validation, so this branch
            // only records the event and stops before IsBusy is set.
            if (!validationOkay)
            {
                Analytics.TrackEvent(SubmitButtonTapped,
                           new Dictionary<string, string>
                           {
                               { "Status", "Client side validation failed" }
                           });
                return;
            }

            if (IsUsernameReminderRequest)
            {
                // Set before the network check, so the busy state also covers the no-network alert
                // and the database probe.
                IsBusy = true;
                bool success;
                // Let's check the network is even working first
                var networkStatus = Connectivity.NetworkAccess;
                // Only full internet access counts. Local, constrained or unknown access gets the
                // no-network alert. When the database is unreachable, nothing is shown to the user
                // and no event is tracked; the dialog simply stays open.
                if (networkStatus == NetworkAccess.Internet)
                {
                    // Next - let's just test whether we can contact the remote DB
                    var canReachDb = await m_statusDataService.IsDatabaseReachableAsync(false);

                    // if we can then...
                    if (canReachDb)
                    {
                        // request a username reminder with the details provided...
                        success = await m_accountDataService.UsernameReminderAsync(ReferenceNumber, FirstName, LastName);

                        // On failure the dialog stays open with the entered details, so the user
                        // can correct them and submit again.
                        if (success)
                        {
                            Analytics.TrackEvent(SubmitButtonTapped,
                                       new Dictionary<string, string>
                                       {
                                           { "Status", "Success - Username reminder sent" },
                                           { "BookingRef", ReferenceNumber }
                                       });

                            // RequestClose is invoked without a null check, so this throws if
                            // nothing has subscribed to the event. The caller reads
                            // "usernameReminderSent" from these parameters to tell a sent reminder
                            // from a plain close.
                            RequestClose(new DialogParameters { { "usernameReminderSent", true } });

                        }
                        else
                        {
                            Analytics.TrackEvent(SubmitButtonTapped,
                                       new Dictionary<string, string>
                                       {
                                           { "Status", "Failed - Username reminder not sent" },
                                           { "BookingRef", ReferenceNumber }
                                       });
                        }
                    }
                }
                else
                {
                    // display the alert
                    await m_pageDialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert,
                        AppResources.NoNetworkConnectionMessageAlert, AppResources.CancelBtnAlert);
                }

                // Reached on every path that does not throw, including an unreachable database and
                // a failed request, so the busy state is cleared after each of those. An exception
                // from the awaited calls skips this line and leaves IsBusy true.
                IsBusy = false;
            }
            else
            {
                IsBusy = true;
                bool success;
                // Let's check the network is even working first
                var networkStatus = Connectivity.NetworkAccess;
                // Same gate as the reminder branch: anything other than NetworkAccess.Internet
                // shows the no-network alert.
                if (networkStatus == NetworkAccess.Internet)
                {
                    // Next - let's just test whether we can contact the remote DB
                    var canReachDb = await m_statusDataService.IsDatabaseReachableAsync(false);

                    // if we can then...
                    if (canReachDb)
                    {
                        // request a password reset with the details provided...
                        success = await m_accountDataService.RequestResetPasswordAsync(ReferenceNumber, FirstName, LastName);

                        // On failure the dialog stays open so the user can retry without typing
                        // everything again.
                        if (success)
                        {
                            Analytics.TrackEvent(SubmitButtonTapped,
                                new Dictionary<string, string>
                                {
                                    {"Status", "Success - Request to reset password"}
                                });

                            // The caller reads "requestResetPasswordSent" to tell a completed
                            // request from a cancel. Unlike the reminder branch, no BookingRef is
                            // recorded for this event.
                            RequestClose(new DialogParameters { { "requestResetPasswordSent", true } });
                        }
                        else
                        {
                            Analytics.TrackEvent(SubmitButtonTapped,
                                new Dictionary<string, string>
                                {
                                    {"Status", "Failed - Request to reset password"}
                                });
                        }
                    }
                }
                else
                {
                    // display the alert
                    await m_pageDialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert,
                        AppResources.NoNetworkConnectionMessageAlert, AppResources.CancelBtnAlert);
                }

                // As in the reminder branch, this is skipped only when an awaited call throws,
                // which leaves IsBusy true.
                IsBusy = false;
            }
        }

        /// <summary>
        /// The Cancel Button command
        /// </summary>
        public DelegateCommand CancelCommand { get; }
        private void OnCancelTapped()
        {
            // Close the dialog with no parameters...
            Analytics.TrackEvent(CancelButtonTapped, null);
            // An empty parameter set is how the caller sees a cancel: neither
            // "usernameReminderSent" nor "requestResetPasswordSent" is present.
            RequestClose(new DialogParameters {});
        }

        #endregion

        #region - Helper functions

        /// <summary>
        /// A function to validate the required fields to get the
        /// user information - ref #, first name and last name
        /// </summary>
        /// <returns></returns>
        private async Task<bool> ValidateLaunchFieldsAsync()
        {
            // Whitespace-only input is treated as missing. Values that pass are sent exactly as
            // typed, surrounding spaces included.
            if (string.IsNullOrWhiteSpace(ReferenceNumber) ||
                string.IsNullOrWhiteSpace(FirstName) ||
                string.IsNullOrWhiteSpace(LastName))
            {
                await m_pageDialogService.DisplayAlertAsync(AppResources.MissingRequiredFieldsTitleAlert,
                    AppResources.MissingLaunchFieldsMessageAlert, AppResources.CancelBtnAlert);
                return false;
            }

            return true;
        }

        #endregion
    }
}
