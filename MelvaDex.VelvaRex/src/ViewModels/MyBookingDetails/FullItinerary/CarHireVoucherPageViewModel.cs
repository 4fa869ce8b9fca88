/*
 * Backs a voucher page for one car item, building on VoucherViewModelBase, which supplies
 * BookingNodeId, EmailAddress and MyItineraryVouchers. Initialize reads the car item from
 * navigation parameters, and both overrides then use its ProductId. SendVoucher asks the
 * correspondence service to email the voucher. On an authentication failure it refreshes the token
 * once and retries. EmailVoucher logs an analytics event and opens EmailVouchersPage with all
 * vouchers and this product's id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelvaDex.CommonCode.Exceptions;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models.MyBookingDetails;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary
{
    public class CarHireVoucherPageViewModel : VoucherViewModelBase
    {
        #region Constants

        private const string Tag = "CarHireVoucherPageViewModel - ";
        private const string CarHireVoucherPageEventTag = "CarHireVoucherPage: ";
        private const string EmailVoucherButtonTapped = "CarHireVoucherPage: Email voucher button tapped";
        #endregion

        #region Private Members

        private readonly INavigationService m_navigationService;
        private readonly IIdentityDataService m_identityDataService;
        private readonly ICorrespondenceDataService m_correspondenceDataService;

        #endregion

        #region Private Backing Fields

        private CarStart m_myCarStartProduct;

        #endregion

        #region Constructor

        /// <summary>
        /// The status and dialog services go only to the base class. This class keeps the
        /// navigation, identity and correspondence services for its overrides.
        /// </summary>
        public CarHireVoucherPageViewModel(IStatusDataService statusDataService, INavigationService navigationService, IPageDialogService dialogService,
            IIdentityDataService identityDataService, ICorrespondenceDataService correspondenceDataService)
            : base(statusDataService, navigationService, dialogService)
        {
            m_navigationService = navigationService;
            m_identityDataService = identityDataService;
            m_correspondenceDataService = correspondenceDataService;
        }
        #endregion

        #region Public Properties

        public CarStart MyCarStartProduct
        {
            get => m_myCarStartProduct;
            set => SetProperty(ref m_myCarStartProduct, value);
        }
        #endregion

        #region Override Methods

        public override void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.CarHireVoucherTitlePage;
            // Both overrides read MyCarStartProduct.ProductId, so they rely on this key having
            // been passed.
            if (parameters.ContainsKey("carStartProduct"))
            {
                MyCarStartProduct = (CarStart)parameters["carStartProduct"];
            }
            
            base.Initialize(parameters);
        }

        #region Protected Methods

        protected override async Task<bool> SendVoucher()
        {
            // Stays false when the authentication error is followed by a failed token refresh.
            // Exceptions of any other type are not caught and leave the method.
            var status = false;
            try
            {
                //send voucher
                status = await m_correspondenceDataService.SendVoucher(BookingNodeId.ToString(),
                    MyCarStartProduct.ProductId.ToString(), EmailAddress); 
            }
            catch (ServiceAuthenticationException e)
            {
                // Retries exactly once, and only after a successful refresh. If the retry throws
                // again, that exception propagates out of the catch block.
                if (await m_identityDataService.RefreshTokenAsync())
                {
                    //send voucher 
                    status = await m_correspondenceDataService.SendVoucher(BookingNodeId.ToString(),
                        MyCarStartProduct.ProductId.ToString(), EmailAddress); 
                }
            }

            return status;
        }

        protected override async void EmailVoucher()
        {
            // The booking reference comes from Settings rather than from this page's own data.
            Analytics.TrackEvent(EmailVoucherButtonTapped, new Dictionary<string, string>()
            {
                { "BookingRef", Settings.CurrentContactShortBookingRef },
                { "LoginId", Settings.LoginId.ToString() }
            });

            // Ids go across as strings: the booking node id, and this car's product id under the
            // selectedItineraryVoucherProductId key alongside the full voucher list.
            var parameters = new NavigationParameters
            {
                {"bookingNodeId", BookingNodeId.ToString()},
                {"itineraryVouchers", MyItineraryVouchers},
                {"selectedItineraryVoucherProductId", MyCarStartProduct.ProductId.ToString()}
            };
            // No modal flag is given, so Prism's default navigation mode applies.
            await m_navigationService.NavigateAsync("EmailVouchersPage", parameters);
        }
        #endregion
        #endregion
    }
}
