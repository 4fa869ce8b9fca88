/*
 * Lets a user request a username reminder by entering a short booking reference plus first and
 * last name. Submit checks that all three are filled and records analytics. With internet access
 * and a reachable database, it calls the account service's reminder request, navigating back on
 * success and recording only a failure event otherwise. IsBusy is held during the server exchange
 * and disables the submit command meanwhile.
 */
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.VelvaRex.DataServices;

namespace MelvaDex.VelvaRex.ViewModels
{
    /// <summary>
    /// View model for the username reminder page; Title, IsBusy and SetProperty come from
    /// ViewModelBase.
    /// </summary>
    public class UsernameReminderPageViewModel : ViewModelBase
    {
        #region Logging Constants
        private const string Tag = "UsernameReminderPageViewModel - ";
        private const string UsernameReminderPageEventTag = "UsernameReminderPage: ";
        /// <summary>
        /// Shared analytics event name; outcomes differ by "Status", and every event except the
        /// validation failure also carries the booking reference.
        /// </summary>
        private const string UsernameReminderButtonTapped = UsernameReminderPageEventTag + "Username reminder button tapped";
        #endregion

        #region Class Members
        private readonly IStatusDataService m_statusDataService;
        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_dialogService;
        private readonly IAccountDataService m_accountDataService;
        /// <summary>
        /// Backing fields for the three inputs, all of which ValidateFieldsAsync requires.
        /// </summary>
        private string m_shortBookingRef;
        private string m_firstname;
        private string m_lastName;
        private DelegateCommand m_submitCommand;
        #endregion

        #region Constructor
        public UsernameReminderPageViewModel(IStatusDataService statusDataService, INavigationService navigationService,
                                                    IPageDialogService dialogService, IAccountDataService accountDataService)
            : base(navigationService, dialogService)
        {
            m_statusDataService = statusDataService;
            m_navigationService = navigationService;
            m_dialogService = dialogService;
            m_accountDataService = accountDataService;
        }
        #endregion

        #region Properties
        public string ShortBookingRef
        {
            get { return m_shortBookingRef; }
            set { SetProperty(ref m_shortBookingRef, value); }
        }

        public string FirstName
        {
            get { return m_firstname; }
            set { SetProperty(ref m_firstname, value); }
        }

        public string LastName
        {
            get { return m_lastName; }
            set { SetProperty(ref m_lastName, value); }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Only sets the page title; no navigation parameters are read.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            Title = Resources.AppResources.UsernameReminderTitlePage;

            base.Initialize(parameters);
        }
        #endregion

        #region Commands
        public DelegateCommand SubmitCommand
        {
            get
            {
                // Created once and cached; ObservesProperty re-evaluates CanExecuteSubmitCommand
                // whenever IsBusy changes, which blocks repeated taps during the request.
                return m_submitCommand ?? (m_submitCommand = new DelegateCommand(ExecuteSubmitCommand,
                           CanExecuteSubmitCommand)
                            .ObservesProperty(() => IsBusy));
            }
        }
        #endregion

        #region Command Methods
        private bool CanExecuteSubmitCommand()
        {
            return !IsBusy;
        }
        /// <summary>
        /// Async void command handler; IsBusy is set only after validation passes and is cleared at
        /// the end on every later path.
        /// </summary>
        private async void ExecuteSubmitCommand()
        {
            if (!await ValidateFieldsAsync())
            {
                //Analytics
                Analytics.TrackEvent(UsernameReminderButtonTapped, new Dictionary<string, string>
                {
                    ["Status"] = "Client side validation failed"
                });

                return;
            }

            //Analytics
            Analytics.TrackEvent(UsernameReminderButtonTapped, new Dictionary<string, string>
            {
                ["Status"] = "Client side validation passed",
                ["BookingRef"] = ShortBookingRef
            });

            IsBusy = true;
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var isDatabaseReachable = await m_statusDataService.IsDatabaseReachableAsync(false);
                // When the database is unreachable nothing is shown and control falls through to
                // clearing IsBusy.
                if (isDatabaseReachable)
                {
                    var success = await m_accountDataService.UsernameReminderAsync(ShortBookingRef, FirstName, LastName);
                    // On success the page is popped back to its caller; on failure the user stays
                    // on the page with the entered values kept.
                    if (success)
                    {
                        Analytics.TrackEvent(UsernameReminderButtonTapped, new Dictionary<string, string>
                        {
                            ["Status"] = "Success - Username reminder sent",
                            ["BookingRef"] = ShortBookingRef
                        });

                        await m_navigationService.GoBackAsync();
                    }
                    else
                    {
                        Analytics.TrackEvent(UsernameReminderButtonTapped, new Dictionary<string, string>
                        {
                            ["Status"] = "Failed - Username reminder not sent",
                            ["BookingRef"] = ShortBookingRef
                        });
                    }
                }
            }
            else
            {
                // Without internet access only this alert appears and no request is made.
                await m_dialogService.DisplayAlertAsync(Resources.AppResources.NoNetworkConnectionTitleAlert, Resources.AppResources.NoNetworkConnectionMessageAlert, Resources.AppResources.CancelBtnAlert);
            }

            IsBusy = false;
        }
        #endregion

        #region Helper Methods
        private async Task<bool> ValidateFieldsAsync()
        {
            // All three fields are required, and one alert covers any missing value; a LastName of
            // "  " counts as missing, just like null or empty.
            if (string.IsNullOrWhiteSpace(ShortBookingRef) || string.IsNullOrWhiteSpace(FirstName) || string.IsNullOrWhiteSpace(LastName))
            {
                await m_dialogService.DisplayAlertAsync(Resources.AppResources.MissingRequiredFieldsTitleAlert, Resources.AppResources.MissingUsernameReminderFieldsMessageAlert, Resources.AppResources.CancelBtnAlert);
                return false;
            }

            return true;
        }
        #endregion
    }
}
