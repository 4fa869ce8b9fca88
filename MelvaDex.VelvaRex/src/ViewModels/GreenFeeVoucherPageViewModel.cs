/*
 * Backs the green fee voucher page: it takes a GreenFee product from the navigation parameters and
 * supplies the product-specific parts of the voucher flow it inherits from VoucherViewModelBase.
 * Initialize stores the product and sets the page title before passing the parameters on to the
 * base class. SendVoucher asks the correspondence service to email the voucher for the booking
 * node and this product's id to EmailAddress. If the service rejects authentication, it refreshes
 * the access token and retries once. EmailVoucher records an analytics event, then opens the email
 * vouchers page with the booking node, all itinerary vouchers and this product's id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Prism.Navigation;
using Prism.Services;

using MelvaDex.VelvaRex.Resources;

using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary;

using MelvaDex.CommonCode.Models.MyBookingDetails;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Exceptions;
using Microsoft.AppCenter.Analytics;

namespace MelvaDex.VelvaRex.ViewModels

{
    // Implements IInitialize so any navigation parameters passed are immediately available
    public class GreenFeeVoucherPageViewModel : VoucherViewModelBase
    {
        private const string Tag = "GreenFeeVoucherPageViewModel - ";
        private const string GreenFeeVoucherPageEventTag = "GreenFeeVoucherPage: ";
        /// <summary>
        /// Analytics event names are built from the page tag, so every event from this page shares
        /// the same prefix.
        /// </summary>
        private const string EmailVoucherButtonTapped = GreenFeeVoucherPageEventTag + "Email voucher button tapped";

        private readonly INavigationService m_navigationService;
        private readonly IIdentityDataService m_identityDataService;
        private readonly ICorrespondenceDataService m_correspondenceDataService;

        /// <summary>
        /// Both SendVoucher and EmailVoucher read ProductId from this product, so the page must be
        /// opened with a "greenFeeProduct" parameter before either runs.
        /// </summary>
        private GreenFee m_myGreenFeeProduct;
        public GreenFee MyGreenFeeProduct
        {
            get => m_myGreenFeeProduct;
            set => SetProperty(ref m_myGreenFeeProduct, value);
        }

        public GreenFeeVoucherPageViewModel(IStatusDataService statusDataService, INavigationService navigationService, IPageDialogService dialogService, IIdentityDataService identityDataService, ICorrespondenceDataService correspondenceDataService)
            : base(statusDataService, navigationService, dialogService)
        {
            m_navigationService = navigationService;
            m_identityDataService = identityDataService;
            m_correspondenceDataService = correspondenceDataService;
        }

        public override void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.GreenFeeVoucherTitlePage;

            // The key is optional here, and without it the product keeps its previous value.
            if (parameters.ContainsKey("greenFeeProduct"))
            {
                MyGreenFeeProduct = (GreenFee)parameters["greenFeeProduct"];
            }

            base.Initialize(parameters);
        }

        protected override async Task<bool> SendVoucher()
        {
            // The result stays false when the token refresh fails, so the caller sees an unsent
            // voucher rather than an exception.
            var status = false;
            try
            {
                status = await m_correspondenceDataService.SendVoucher(BookingNodeId.ToString(), MyGreenFeeProduct.ProductId.ToString(), EmailAddress);
            }
            catch (ServiceAuthenticationException _)
            {
                // The token is refreshed only once, and the send is repeated only if that refresh
                // succeeds.
                var isTokenRefreshSuccessful = await m_identityDataService.RefreshTokenAsync();
                if (isTokenRefreshSuccessful)
                {
                    // Call service once more
                    status = await m_correspondenceDataService.SendVoucher(BookingNodeId.ToString(), MyGreenFeeProduct.ProductId.ToString(), EmailAddress);
                }
            }

            return status;
        }

        protected override async void EmailVoucher()
        {
            Analytics.TrackEvent(EmailVoucherButtonTapped, new Dictionary<string, string>
            {
                { "BookingRef", Settings.CurrentContactShortBookingRef },
                { nameof(Settings.LoginId), $"{Settings.LoginId}" },
            });

            // Navigate to email vouchers page, passing the booking node id, the itinerary vouchers and the selected voucher's product id
            var navigationParameters = new NavigationParameters();
            navigationParameters.Add("bookingNodeId", BookingNodeId.ToString());
            navigationParameters.Add("itineraryVouchers", MyItineraryVouchers);
            // The receiving page gets the whole voucher list plus this product's id as a string,
            // so it can tell which voucher was selected.
            navigationParameters.Add("selectedItineraryVoucherProductId", MyGreenFeeProduct.ProductId.ToString());
            await m_navigationService.NavigateAsync("EmailVouchersPage", navigationParameters);
        }
    }
}
