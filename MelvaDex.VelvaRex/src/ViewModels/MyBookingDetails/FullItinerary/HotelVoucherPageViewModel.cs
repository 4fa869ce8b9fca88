/*
 * Hotel voucher page model built on VoucherViewModelBase. Initialize stores the
 * HotelStartViewModel passed in, and both overrides use its displayed room's ProductId to identify
 * the voucher. SendVoucher emails the voucher through the correspondence service, with one token
 * refresh and retry when authentication fails. EmailVoucher records an analytics event and opens
 * EmailVouchersPage with the booking node, the voucher list and the selected product.
 * BookingNodeId, EmailAddress and MyItineraryVouchers are inherited from the base class.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;

using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.CommonCode.Exceptions;
using MelvaDex.VelvaRex.Views;
using MelvaDex.VelvaRex.Views.MyBookingDetails.FullItinerary;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary
{
    public class HotelVoucherPageViewModel : VoucherViewModelBase
    {
        #region Fields

        private const string Tag = "HotelVoucherPageViewModel - ";
        private const string HotelVoucherPageEventTag = "HotelVoucherPage: ";
        private const string EmailVoucherButtonTapped = HotelVoucherPageEventTag + "Email voucher button tapped";

        private readonly INavigationService m_navigationService;
        private readonly IIdentityDataService m_identityDataService;
        private readonly ICorrespondenceDataService m_correspondenceDataService;

        #endregion Fields

        #region Constructors

        public HotelVoucherPageViewModel(IStatusDataService statusDataService, 
                                        INavigationService navigationService, 
                                        IPageDialogService dialogService,
                                        IIdentityDataService identityDataService,
                                        ICorrespondenceDataService correspondenceDataService) :
            base(statusDataService, navigationService, dialogService)
        {
            m_navigationService = navigationService;
            m_identityDataService = identityDataService;
            m_correspondenceDataService = correspondenceDataService;
        }

        #endregion Constructors

        #region Properties

        private HotelStartViewModel m_myHotelStartProduct;

        public HotelStartViewModel MyHotelStartProduct
        {
            get => m_myHotelStartProduct;
            set => SetProperty(ref m_myHotelStartProduct, value);
        }
        #endregion Properties

        #region Overrides

        public override void Initialize(INavigationParameters parameters)
        {
            Title = MelvaDex.VelvaRex.Resources.AppResources.HotelVoucherTitlePage;

            // obtain navigation parameters
            if (parameters.ContainsKey("hotelStartViewModel"))
            {
               // Stored before base.Initialize runs. Both overrides read MyDisplayRoom from it
               // without null checks, so they need this parameter to have been passed.
               MyHotelStartProduct = (HotelStartViewModel)parameters["hotelStartViewModel"];
            }

            base.Initialize(parameters);
        }

        /// <summary>
        /// Returns the service result, or false when authentication fails and the token refresh
        /// also fails. Any other exception, and any exception thrown by the retry, reaches the
        /// caller.
        /// </summary>
        protected override async Task<bool> SendVoucher()
        {
            var status = false;

            try
            {
                status = await m_correspondenceDataService.SendVoucher(BookingNodeId.ToString(), MyHotelStartProduct.MyDisplayRoom.ProductId.ToString(), EmailAddress);
            }
            catch (ServiceAuthenticationException ex)
            {
                // Retries exactly once, and only when RefreshTokenAsync reports success; otherwise
                // status stays false.
                if (await m_identityDataService.RefreshTokenAsync())
                {
                    status = await m_correspondenceDataService.SendVoucher(BookingNodeId.ToString(), MyHotelStartProduct.MyDisplayRoom.ProductId.ToString(), EmailAddress);
                }
            }

            return status;
        }

        protected override async void EmailVoucher()
        {
            Analytics.TrackEvent(EmailVoucherButtonTapped, new Dictionary<string, string> { { "BookingRef", Settings.CurrentContactShortBookingRef }, { "LoginId", Settings.LoginId.ToString() } });

            // The ids are passed as strings, matching the string arguments SendVoucher gives the
            // correspondence service, and the whole voucher list goes along with the selected
            // entry.
            var navigationParameters = new NavigationParameters
            {
                { "bookingNodeId", BookingNodeId.ToString() },
                { "itineraryVouchers", MyItineraryVouchers },
                { "selectedItineraryVoucherProductId", MyHotelStartProduct.MyDisplayRoom.ProductId.ToString() }                
            };
            // Navigates without the modal flag that the notes page uses.
            await m_navigationService.NavigateAsync(nameof(EmailVouchersPage), navigationParameters);
        }
        #endregion Overrides
    }
}
