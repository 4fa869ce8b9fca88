/*
 * Backs the dialog shown after a failed sign-in, which offers to try again, send a username
 * reminder or request a password reset. Prism passes parameters to OnDialogOpened, which copies
 * the caller's registration flag, reference number and names into bindable properties and decides
 * whether Android users enter those details inline. Each reminder or reset command then takes one
 * of three routes: registered users send straight away, inline-entry users are validated first,
 * and everyone else is handed to GetUserDetailsDialog, whose result decides whether this dialog
 * closes. Sends check connectivity and database reachability, record the outcome in App Center
 * analytics, and close through RequestClose on success.
 */
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using MelvaDex.VelvaRex.Services;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Services;
using Prism.Services.Dialogs;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using MelvaDex.CommonCode.Events;
using System.Collections.Generic;

namespace MelvaDex.VelvaRex.Dialogs
{
    public class InvalidCredentialsDialogViewModel : DialogViewModelBase, IDialogAware
    {
        /// <summary>
        /// Prefix for console output, e.g. "InvalidCredentialsDialogViewModel - Dialog closed".
        /// </summary>
        private const string Tag = nameof(InvalidCredentialsDialogViewModel) + " - ";
        /// <summary>
        /// Shared prefix for the analytics event names below, so TryAgainButtonTapped becomes
        /// "InvalidCredentialsDialog: Try again button tapped".
        /// </summary>
        private const string InvalidCredentialsDialogEventTag = "InvalidCredentialsDialog: ";
        private const string TryAgainButtonTapped = InvalidCredentialsDialogEventTag + "Try again button tapped";
        private const string UsernameReminderButtonTapped = InvalidCredentialsDialogEventTag + "Username reminder button tapped";
        private const string ResetPasswordButtonTapped = InvalidCredentialsDialogEventTag + "Reset password button tapped";
        /// <summary>
        /// Appended to "Success" or "Failed" to form the Status value of reset-password analytics
        /// events, e.g. "Success - Request to reset password".
        /// </summary>
        private const string RequestResetPasswordValue = " - Request to reset password";
        private readonly IStatusDataService m_statusDataService;
        private readonly IEventAggregator m_eventAggregator;
        private readonly IPageDialogService m_pageDialogService;
        private readonly IAccountDataService m_accountDataService;
        private readonly IDialogService m_dialogService;
        private readonly IKeyboardHelper m_keyboardHelper;

        /// <summary>
        /// Stays false when the opener omits isUserRegistered, which sends both commands down the
        /// unregistered routes.
        /// </summary>
        private bool m_isUserRegistered;
        private string m_referenceNumber;
        private string m_firstName;
        private string m_lastName;
        /// <summary>
        /// Set only in OnDialogOpened, for unregistered users on Android; it selects inline
        /// validation over the separate details dialog.
        /// </summary>
        private bool m_showEntryControls;
        private bool m_isForgotLoginDetailsRequest;

        /// <summary>
        /// Dependencies arrive by injection; the commands are created here so they exist before the
        /// view binds to them.
        /// </summary>
        public InvalidCredentialsDialogViewModel(IStatusDataService statusDataService,
                                                 IEventAggregator eventAggregator,
                                                 IPageDialogService pageDialogService,
                                                 IAccountDataService accountDataService,
                                                 IDialogService dialogService,
                                                 IKeyboardHelper keyboardHelper)
        {
            m_statusDataService = statusDataService;
            m_eventAggregator = eventAggregator;
            m_pageDialogService = pageDialogService;
            m_accountDataService = accountDataService;
            m_dialogService = dialogService;
            m_keyboardHelper = keyboardHelper;

            TryAgainCommand = new DelegateCommand(OnTryAgainTapped);
            GetUsernameReminderCommand = new DelegateCommand(OnGetUsernameReminderTapped);
            GetResetPasswordEmailCommand = new DelegateCommand(OnGetResetPasswordEmailTapped);
        }

        #region Bindable Properties

        public bool IsUserRegistered
        {
            get => m_isUserRegistered;
            set => SetProperty(ref m_isUserRegistered, value);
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

        public bool ShowEntryControls
        {
            get => m_showEntryControls;
            set => SetProperty(ref m_showEntryControls, value);
        }

        public bool IsForgotLoginDetailsRequest
        {
            get => m_isForgotLoginDetailsRequest;
            set => SetProperty(ref m_isForgotLoginDetailsRequest, value);
        }

        #endregion

        #region Events And Event Handlers

        /// <summary>
        /// Raised to close the dialog; every close in this class passes an empty DialogParameters.
        /// </summary>
        public event Action<IDialogParameters> RequestClose;

        /// <summary>
        /// Closing is never vetoed, even while IsBusy is true.
        /// </summary>
        public bool CanCloseDialog() => true;

        public void OnDialogClosed() => Console.WriteLine(Tag + "Dialog closed");

        /// <summary>
        /// Each key is optional, and a missing key leaves its property unchanged, which for a fresh
        /// instance means false or null.
        /// </summary>
        public void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters.ContainsKey("isUserRegistered"))
            {
                IsUserRegistered = parameters.GetValue<bool>("isUserRegistered");
            }

            if (parameters.ContainsKey("referenceNumber"))
            {
                ReferenceNumber = parameters.GetValue<string>("referenceNumber");
            }

            if (parameters.ContainsKey("firstName"))
            {
                FirstName = parameters.GetValue<string>("firstName");
            }

            if (parameters.ContainsKey("lastName"))
            {
                LastName = parameters.GetValue<string>("lastName");
            }

            if (parameters.ContainsKey("isForgotLoginDetailsRequest"))
            {
                IsForgotLoginDetailsRequest = parameters.GetValue<bool>("isForgotLoginDetailsRequest");
            }

            // Unregistered Android users type the reference number and names into this dialog;
            // otherwise the flag is left unset and the commands open GetUserDetailsDialog instead.
            if (IsUserRegistered == false && Device.RuntimePlatform == Device.Android)
            {
                ShowEntryControls = true;
            }

            // Announces the open through the event aggregator so subscribers elsewhere can react.
            m_eventAggregator.GetEvent<DialogOpenedEvent>().Publish();
            HideKeyboard();
        }

        #endregion

        #region Commands

        public DelegateCommand TryAgainCommand { get; }

        public DelegateCommand GetUsernameReminderCommand { get; }

        public DelegateCommand GetResetPasswordEmailCommand { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Only iOS dismisses the keyboard here; on other platforms this makes no call.
        /// </summary>
        public void HideKeyboard()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                m_keyboardHelper.HideKeyboard();
            }
        }

        #region Tapped Events

        /// <summary>
        /// Closes with no request sent.
        /// </summary>
        private void OnTryAgainTapped()
        {
            Analytics.TrackEvent(TryAgainButtonTapped);
            RequestClose(new DialogParameters());
        }

        /// <summary>
        /// async void because it is a command handler; the dialog stays open unless a send succeeds
        /// or the details dialog reports a sent reminder.
        /// </summary>
        private async void OnGetUsernameReminderTapped()
        {
            if (IsUserRegistered)
            {
                await SendUsernameReminderAsync();
            }
            else
            {
                if (ShowEntryControls)
                {
                    // Blank fields already raise an alert inside ValidateLaunchFieldsAsync, so
                    // this branch only logs and returns.
                    var areFieldsValid = await ValidateLaunchFieldsAsync();

                    if (areFieldsValid == false)
                    {
                        Analytics.TrackEvent(UsernameReminderButtonTapped, new Dictionary<string, string> { { "Status", "Client side validation failed" } });
                        return;
                    }

                    await SendUsernameReminderAsync();
                }
                else
                {
                    // The isUsernameReminderRequest flag tells GetUserDetailsDialog which request
                    // to make; the reset path opens the same dialog without it.
                    var dialogResult = await m_dialogService.ShowDialogAsync(nameof(GetUserDetailsDialog), new DialogParameters { { "isUsernameReminderRequest", true } });

                    // A failed dialog is only logged; the inner exception's message is used when
                    // there is one, and this dialog stays open.
                    if (dialogResult.Exception != null)
                    {
                        var exception = dialogResult.Exception;
                        Console.WriteLine(Tag + "Dialog failed. " + (exception.InnerException ?? exception).Message);
                        return;
                    }

                    // Checking ContainsKey first means a result lacking the key, or carrying
                    // false, leaves this dialog open.
                    if (dialogResult.Parameters.ContainsKey("usernameReminderSent") &&
                        dialogResult.Parameters.GetValue<bool>("usernameReminderSent"))
                    {
                        RequestClose(new DialogParameters());
                    }
                }
            }
        }

        /// <summary>
        /// Sets IsBusy for the duration of the send. With no internet it shows an alert; when the
        /// database check returns false it ends without any message and the dialog stays open.
        /// </summary>
        private async Task SendUsernameReminderAsync()
        {
            IsBusy = true;

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var isDatabaseReachable = await m_statusDataService.IsDatabaseReachableAsync();

                if (isDatabaseReachable)
                {
                    // The reference number and names come either from the open parameters or from
                    // the inline entry fields.
                    var isSent = await m_accountDataService.UsernameReminderAsync(ReferenceNumber, FirstName, LastName);

                    if (isSent)
                    {
                        // The booking reference accompanies the analytics event on both success
                        // and failure.
                        Analytics.TrackEvent(UsernameReminderButtonTapped, new Dictionary<string, string>
                    {
                        { "Status", "Success - Username reminder sent" },
                        { "BookingRef", ReferenceNumber }
                    });

                        RequestClose(new DialogParameters());
                    }
                    else
                    {
                        Analytics.TrackEvent(UsernameReminderButtonTapped, new Dictionary<string, string>
                    {
                        { "Status", "Failed - Username reminder not sent" },
                        { "BookingRef", ReferenceNumber }
                    });
                    }
                }
            }
            else
            {
                // The alert is awaited so IsBusy is only cleared after the user dismisses it.
                await m_pageDialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert, AppResources.NoNetworkConnectionMessageAlert, AppResources.CancelBtnAlert);
            }

            // Reached on every branch that returns normally, clearing the busy state.
            IsBusy = false;
        }

        /// <summary>
        /// Same routing as the username reminder, but it sends a reset-password request and reads a
        /// different result key.
        /// </summary>
        private async void OnGetResetPasswordEmailTapped()
        {
            if (IsUserRegistered)
            {
                await SendResetPasswordEmail();
            }
            else
            {
                if (ShowEntryControls)
                {
                    var areFieldsValid = await ValidateLaunchFieldsAsync();

                    if (areFieldsValid == false)
                    {
                        Analytics.TrackEvent(ResetPasswordButtonTapped, new Dictionary<string, string> { { "Status", "Client side validation failed" } });

                        return;
                    }

                    await SendResetPasswordEmail();
                }
                else
                {
                    // Opened without parameters, unlike the reminder path, which passes
                    // isUsernameReminderRequest.
                    var dialogResult = await m_dialogService.ShowDialogAsync(nameof(GetUserDetailsDialog));

                    if (dialogResult.Exception != null)
                    {
                        var exception = dialogResult.Exception;
                        Console.WriteLine(Tag + "Dialog failed. " + (exception.InnerException ?? exception).Message);
                        return;
                    }

                    // Only a true requestResetPasswordSent value closes this dialog; any other
                    // result leaves it open.
                    if (dialogResult.Parameters.ContainsKey("requestResetPasswordSent") &&
                        dialogResult.Parameters.GetValue<bool>("requestResetPasswordSent"))
                    {
                        RequestClose(new DialogParameters());
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same checks as SendUsernameReminderAsync but calls
        /// RequestResetPasswordAsync, and its analytics events carry no booking reference.
        /// </summary>
        private async Task SendResetPasswordEmail()
        {
            IsBusy = true;

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var isDatabaseReachable = await m_statusDataService.IsDatabaseReachableAsync();

                if (isDatabaseReachable)
                {
                    var isSent = await m_accountDataService.RequestResetPasswordAsync(ReferenceNumber, FirstName, LastName);

                    if (isSent)
                    {
                        // Status becomes "Success - Request to reset password"; the failure branch
                        // below logs "Failed - Request to reset password".
                        Analytics.TrackEvent(ResetPasswordButtonTapped, new Dictionary<string, string> { { "Status", "Success" + RequestResetPasswordValue } });

                        RequestClose(new DialogParameters());
                    }
                    else
                    {
                        Analytics.TrackEvent(ResetPasswordButtonTapped, new Dictionary<string, string> { { "Status", "Failed" + RequestResetPasswordValue } });
                    }
                }
            }
            else
            {
                await m_pageDialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert, AppResources.NoNetworkConnectionMessageAlert, AppResources.CancelBtnAlert);
            }

            IsBusy = false;
        }

        #endregion

        /// <summary>
        /// Returns false after a missing-fields alert if any of the three values is null, empty or
        /// whitespace (for example a LastName of two spaces), and true otherwise.
        /// </summary>
        private async Task<bool> ValidateLaunchFieldsAsync()
        {
            if (string.IsNullOrWhiteSpace(ReferenceNumber) ||
                string.IsNullOrWhiteSpace(FirstName) ||
                string.IsNullOrWhiteSpace(LastName))
            {
                await m_pageDialogService.DisplayAlertAsync(AppResources.MissingRequiredFieldsTitleAlert, AppResources.MissingLaunchFieldsMessageAlert, AppResources.CancelBtnAlert);

                return false;
            }

            return true;
        }

        #endregion
    }
}
