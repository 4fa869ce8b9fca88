/*
 * Drives the tour voucher page. Initialize takes the tour-start product from the navigation
 * parameters, and the base class supplies the booking node id, the voucher list and the commands
 * that call the two overrides here. SendVoucher emails this product's voucher to EmailAddress and
 * retries once after a token refresh. EmailVoucher logs an analytics event and opens
 * EmailVouchersPage with this product preselected. Both overrides read MyTourStartProduct, so they
 * expect it to have arrived under the "tourStartProduct" key.
 */
#region
using System.Collections.Generic;
using System.Threading.Tasks;
using MelvaDex.CommonCode.Exceptions;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models.MyBookingDetails;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.Navigation;
using Prism.Services;
#endregion

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary
{
    #region
    #endregion

    public class TourVoucherPageViewModel : VoucherViewModelBase
    {
        #region Constant Variables

        private const string Tag = "TourVoucherPageViewModel - ";
        private const string TourVoucherPageEventTag = "TourVoucherPage: ";

        /// <summary>
        /// Analytics event name, built from the page tag so that events from this page share a
        /// prefix.
        /// </summary>
        private const string EmailVoucherButtonTapped = TourVoucherPageEventTag + "Email voucher button tapped";

        #endregion

        #region Readonly Variables

        private readonly INavigationService m_navigationService;
        private readonly IIdentityDataService m_identityDataService;
        private readonly ICorrespondenceDataService m_correspondenceDataService;

        #endregion

        #region Class Variables

        /// <summary>
        /// Backing field for the tour product whose voucher is shown and sent.
        /// </summary>
        private TourStart m_myTourStartProduct;

        #endregion

        #region Class Properties

        public TourStart MyTourStartProduct { get => m_myTourStartProduct; set => SetProperty(ref m_myTourStartProduct, value); }

        #endregion

        #region Constructors
        public TourVoucherPageViewModel(IStatusDataService statusDataService, INavigationService navigationService, IPageDialogService dialogService, IIdentityDataService identityDataService, ICorrespondenceDataService correspondenceDataService) : base(statusDataService, navigationService, dialogService)
        {
            m_navigationService = navigationService;
            m_identityDataService = identityDataService;
            m_correspondenceDataService = correspondenceDataService;
        }

        #endregion

        #region Page Life Cycle Methods

        // Called when the view is initialized and the View instance has been assigned a ViewModel 
        // but before INavigationAware methods are called.
        public override void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.TourVoucherTitlePage;

            // The key is optional; when it is absent the product keeps its current value, which is
            // null on a fresh instance.
            if (parameters.ContainsKey("tourStartProduct"))
                MyTourStartProduct = (TourStart)parameters["tourStartProduct"];

            base.Initialize(parameters);
        }
        #endregion

        #region Base Methods

        /// <summary>
        /// Returns true only if the service reports the voucher as sent. On a
        /// ServiceAuthenticationException it refreshes the token and sends once more, but only if
        /// the refresh succeeds; a failed refresh leaves the result false. An exception from the
        /// retry, or an exception of another type, goes up to ExecuteSendVoucherCommand, which
        /// counts it as not sent.
        /// </summary>
        protected override async Task<bool> SendVoucher()
        {
            var status = false;
            try
            {
                //Send Voucher
                status = await m_correspondenceDataService.SendVoucher(BookingNodeId.ToString(),
                    MyTourStartProduct.ProductId.ToString(), EmailAddress);
            }
            catch (ServiceAuthenticationException e)
            {
                //Refresh Token
                if (await m_identityDataService.RefreshTokenAsync())
                    status = await m_correspondenceDataService.SendVoucher(BookingNodeId.ToString(),
                        MyTourStartProduct.ProductId.ToString(), EmailAddress);
            }

            return status;
        }

        protected override async void EmailVoucher()
        {
            Analytics.TrackEvent(EmailVoucherButtonTapped, new Dictionary<string, string>()
            {
                //Add the Booking Ref.
                {"BookingRef", Settings.CurrentContactShortBookingRef},
                //Add the Login Id
                {"LoginId", Settings.LoginId.ToString()}
            });

            // Passes the current voucher list on and names this tour's product as the selected
            // one; the booking node id travels as a string.
            var navigationParameters = new NavigationParameters
            {
                {"bookingNodeId", BookingNodeId.ToString()},
                {"itineraryVouchers", MyItineraryVouchers},
                {"selectedItineraryVoucherProductId", MyTourStartProduct.ProductId.ToString()}
            };

            await m_navigationService.NavigateAsync("EmailVouchersPage", navigationParameters);
        }

        #endregion
    }
}
