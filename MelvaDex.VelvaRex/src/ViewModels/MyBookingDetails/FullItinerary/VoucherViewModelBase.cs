/*
 * Base class shared by the voucher pages. It reads the booking node id and voucher list on
 * navigation, exposes the bound EmailAddress, and provides send, email and close commands. The
 * send command validates the address, sets IsBusy, checks network and database reachability, calls
 * the subclass's SendVoucher and shows a success or error alert. The email command hands off to
 * the subclass's EmailVoucher, and close navigates back.
 */
#region
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelvaDex.CommonCode.Exceptions;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
#endregion

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary
{
    #region
    #endregion


    public abstract class VoucherViewModelBase : ViewModelBase
    {
        #region Constant Variables

        private const string Tag = "VoucherViewModelBase - ";

        #endregion

        #region Readonly Variables

        private readonly IStatusDataService m_statusDataService;
        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_dialogService;

        #endregion

        #region Class VariablesS

        private string m_emailAddress;

        private DelegateCommand m_sendVoucherCommand;
        private DelegateCommand m_emailVoucherCommand;
        private DelegateCommand m_closeModalPageCommand;

        #endregion

        #region Class Properties

        /// <summary>
        /// Set in OnNavigatedTo from the "bookingNodeId" parameter, which must then hold a long; it
        /// stays 0 if that key never arrives.
        /// </summary>
        protected long BookingNodeId { get; set; }
        /// <summary>
        /// Voucher list received under "itineraryVouchers"; subclasses forward it when they open
        /// the email page.
        /// </summary>
        protected List<ItineraryVoucher> MyItineraryVouchers { get; set; }

        public string EmailAddress { get => m_emailAddress; set => SetProperty(ref m_emailAddress, value); }

        #endregion

        #region Constructors

        public VoucherViewModelBase(IStatusDataService statusDataService, INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            m_statusDataService = statusDataService;
            m_navigationService = navigationService;
            m_dialogService = dialogService;
        }

        #endregion

        #region Page Life Cycle Methods

        /// <summary>
        /// Both keys are optional, and a missing key leaves the previous value in place. The casts
        /// throw if a value has another type.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("bookingNodeId"))
                BookingNodeId = (long)parameters["bookingNodeId"];
            if (parameters.ContainsKey("itineraryVouchers"))
                MyItineraryVouchers = (List<ItineraryVoucher>)parameters["itineraryVouchers"];

            base.OnNavigatedTo(parameters);
        }

        #endregion

        #region Base Methods

        /// <summary>
        /// Sends the voucher to EmailAddress and reports success. It runs only after address
        /// validation and the network and database checks, and any exception it throws is treated
        /// as a failed send.
        /// </summary>
        protected abstract Task<bool> SendVoucher();

        protected abstract void EmailVoucher();

        #endregion

        #region Commands

        /// <summary>
        /// Created on first access and then cached; ObservesProperty re-queries CanExecute whenever
        /// IsBusy changes, so the command stays disabled while a send runs.
        /// </summary>
        public DelegateCommand SendVoucherCommand => m_sendVoucherCommand ??
                                                     (m_sendVoucherCommand = new DelegateCommand(ExecuteSendVoucherCommand, CanExecuteSendVoucherCommand)
                                                                             .ObservesProperty(() => IsBusy));

        bool CanExecuteSendVoucherCommand()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Validation runs before IsBusy is set, so an invalid address returns with the flag
        /// untouched. Without internet a no-network alert is shown instead. If the database is
        /// unreachable, nothing is shown here and no send takes place. IsBusy is cleared at the end
        /// once these checks and any send have finished; send exceptions are already caught inside.
        /// </summary>
        async void ExecuteSendVoucherCommand()
        {
            //Validate Email Address
            if (!await ValidateEmailAddressAsync())
                return;

            //Set Flags
            IsBusy = true;

            //Check for Network
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                //Check if database is reachable
                if (await m_statusDataService.IsDatabaseReachableAsync(false))
                {
                    // A send that throws counts as not sent.
                    bool isVoucherSent;
                    try
                    {
                        isVoucherSent = await SendVoucher();
                    }
                    catch (Exception)
                    {
                        isVoucherSent = false;
                    }

                    // Both outcomes use the same alert title; only the message differs.
                    if (isVoucherSent)
                        await m_dialogService.DisplayAlertAsync(AppResources.SendVoucherStatusTitleAlert, AppResources.SendVoucherSuccessStatusMessageAlert, AppResources.CancelBtnAlert);
                    else
                        await m_dialogService.DisplayAlertAsync(AppResources.SendVoucherStatusTitleAlert, AppResources.SendVoucherErrorStatusMessageAlert, AppResources.CancelBtnAlert);
                }
            }
            else
                await m_dialogService.DisplayAlertAsync(AppResources.NoNetworkConnectionTitleAlert, AppResources.NoNetworkConnectionMessageAlert, AppResources.CancelBtnAlert);

            //Reset Flags
            IsBusy = false;
        }

        public DelegateCommand EmailVoucherCommand => m_emailVoucherCommand ??
                                                      (m_emailVoucherCommand = new DelegateCommand(ExecuteEmailVoucherCommand, CanExecuteEmailVoucherCommand));

        void ExecuteEmailVoucherCommand()
        {
            EmailVoucher();
        }

        bool CanExecuteEmailVoucherCommand()
        {
            return true;
        }

        public DelegateCommand CloseModalPageCommand => m_closeModalPageCommand ??
                                                        (m_closeModalPageCommand = new DelegateCommand(ExecuteCloseModalPageCommand, CanExecuteCloseModalPageCommand));

        bool CanExecuteCloseModalPageCommand()
        {
            return true;
        }

        /// <summary>
        /// async void because the command takes a plain action, so no caller awaits the back
        /// navigation.
        /// </summary>
        async void ExecuteCloseModalPageCommand()
        {
            //Navigate back
            await m_navigationService.GoBackAsync();
        }

        #endregion

        #region Business Logic Methods

        async Task<bool> ValidateEmailAddressAsync()
        {
            //Check if there is an Email Address present in the field
            if (string.IsNullOrWhiteSpace(EmailAddress))
            {
                await m_dialogService.DisplayAlertAsync(AppResources.MissingEmailAddressTitleAlert, AppResources.MissingEmailAddressVoucherMessageAlert, AppResources.CancelBtnAlert);
                return false;
            }

            // The pattern accepts a local part that is either quoted or a run of letters, digits
            // and allowed symbols with no doubled dots that starts and ends with a letter or
            // digit. After the @ comes either a bracketed IPv4-style address or dotted names
            // ending in a label of 2 to 24 characters. Matching is case-insensitive and limited to
            // 250 milliseconds.
            var regex = @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";

            //Ensure that the email address is in the correct format.
            if (!Regex.IsMatch(EmailAddress, regex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)))
            {
                await m_dialogService.DisplayAlertAsync(AppResources.InvalidEmailAddressTitleAlert, AppResources.InvalidEmailAddressMessageAlert, AppResources.CancelBtnAlert);
                return false;
            }

            //Successful check; Continue executing
            return true;
        }

        #endregion

    }
}
