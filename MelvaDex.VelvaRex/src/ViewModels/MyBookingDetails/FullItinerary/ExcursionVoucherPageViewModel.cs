/*
 * Shows one excursion's voucher and overrides the two voucher actions of VoucherViewModelBase.
 * Initialize takes the excursion from the "excursionProduct" parameter before running the base
 * initializer. SendVoucher sends this excursion's voucher to the single EmailAddress. EmailVoucher
 * logs the tap and opens EmailVouchersPage with the booking's vouchers, preselecting this
 * excursion.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelvaDex.CommonCode.Exceptions;
using MelvaDex.CommonCode.Models.MyBookingDetails;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.AppModel;
using Prism.Navigation;
using Prism.Services;
using MelvaDex.CommonCode.Helpers;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary
{
    public class ExcursionVoucherPageViewModel : VoucherViewModelBase
    {
        private const string Tag = "ExcursionVoucherPageViewModel - ";
        private const string ExcursionVoucherPageEventTag = "ExcursionVoucherPage: ";
        private const string EmailVoucherButtonTapped = ExcursionVoucherPageEventTag + "Email voucher button tapped";

        private readonly INavigationService m_navigationService;
        private readonly IIdentityDataService m_identityDataService;
        private readonly ICorrespondenceDataService m_correspondenceDataService;

        private Excursion m_myExcursionProduct;
        public Excursion MyExcursionProduct
        {
            get { return m_myExcursionProduct; } 
            set { SetProperty(ref m_myExcursionProduct, value); } 
        }
        
        public ExcursionVoucherPageViewModel(
            IStatusDataService statusDataService,
            INavigationService navigationService,
            IPageDialogService dialogService,
            IIdentityDataService identityDataService,
            ICorrespondenceDataService correspondenceDataService) : base(statusDataService, navigationService, dialogService)
        {
            m_navigationService = navigationService;
            m_identityDataService = identityDataService;
            m_correspondenceDataService = correspondenceDataService;
        }

        public override void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.ExcursionVoucherTitlePage;

            if (parameters.ContainsKey("excursionProduct"))
            {
                // SendVoucher and EmailVoucher both read MyExcursionProduct.ProductId, so they
                // depend on this parameter having been passed.
                MyExcursionProduct = (Excursion)parameters["excursionProduct"];
            }
            
            base.Initialize(parameters);
        }
        
        /// <summary>
        /// A ServiceAuthenticationException triggers one token refresh and one retry; if the
        /// refresh fails, false is returned. Other exceptions, including one from the retry, reach
        /// the caller.
        /// </summary>
        protected override async Task<bool> SendVoucher()
        {
            var status = false;
            try
            {
                status = await m_correspondenceDataService.SendVoucher(BookingNodeId.ToString(),
                    MyExcursionProduct.ProductId.ToString(),
                    EmailAddress);
            }
            catch (ServiceAuthenticationException)
            {
                if (await m_identityDataService.RefreshTokenAsync())
                {
                    status = await m_correspondenceDataService.SendVoucher(BookingNodeId.ToString(),
                        MyExcursionProduct.ProductId.ToString(),
                        EmailAddress);
                }
            }

            return status;
        }

        protected override async void EmailVoucher()
        {
            Analytics.TrackEvent(EmailVoucherButtonTapped,
                new Dictionary<string, string>()
                {
                    {
                        "BookingRef",
                        Settings.CurrentContactShortBookingRef
                    },
                    {
                        "LoginId",
                        Settings.LoginId.ToString()
                    }
                });

            // These three keys are the ones EmailVouchersPageViewModel.Initialize reads. That
            // method casts "itineraryVouchers" to List<ItineraryVoucher>, so the value must have
            // that type, and it ticks the voucher whose ProductId equals the third value.
            var navigationParameters = new NavigationParameters();
            navigationParameters.Add("bookingNodeId", BookingNodeId.ToString());
            navigationParameters.Add("itineraryVouchers", MyItineraryVouchers);
            navigationParameters.Add("selectedItineraryVoucherProductId", MyExcursionProduct.ProductId.ToString());
            await m_navigationService.NavigateAsync("EmailVouchersPage", navigationParameters);
        }
    }
}
