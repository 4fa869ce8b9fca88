/*
 * Backs the hotel details page. Initialize reads a HotelStartViewModel and an optional Booking
 * from the navigation parameters, then fills the star list and the phone display. The five
 * commands act on that state. The phone button goes through the platform dialer, with fallbacks
 * that depend on the device type, and the map button opens a page built from the hotel Id. The
 * comments, weather and currency buttons navigate to other pages, passing values taken from the
 * hotel and the booking. The commands record analytics events carrying the hotel name, the booking
 * short reference and the login id. The phone command reads MyHotelStartViewModel without a null
 * check, so it relies on Initialize having set it.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Prism.Commands;
using Prism.Common;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models;
using MelvaDex.CommonCode.Models.MyBookingDetails;
using Microsoft.AppCenter.Analytics;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using MelvaDex.VelvaRex.Views;
using MelvaDex.VelvaRex.Views.MyBookingDetails;
using MelvaDex.VelvaRex.Views.MyBookingDetails.FullItinerary;
using MelvaDex.CommonCode.Exceptions;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary
{
    public class HotelDetailsPageViewModel : ViewModelBase
    {
        #region Fields

        private const string Tag = "HotelDetailsPageViewModel - ";
        /// <summary>
        /// Event names share this page prefix, so the phone event is reported as the prefix
        /// followed by "Hotel phone button tapped".
        /// </summary>
        private const string HotelDetailsPageEventTag = "HotelDetailsPage: ";
        private const string HotelWeatherForecastMenuButtonTapped = HotelDetailsPageEventTag + "Hotel weather forecast menu button tapped";
        private const string CurrencyConverterMenuButtonFromHotelDetailsTapped = HotelDetailsPageEventTag + "Currency converter menu button from hotel details page tapped";
        private const string HotelPhoneButtonTapped = HotelDetailsPageEventTag + "Hotel phone button tapped";
        private const string HotelMapButtonTapped = HotelDetailsPageEventTag + "Hotel map button tapped";
        private const string HotelCommentsButtonTapped = HotelDetailsPageEventTag + "Hotel comments button tapped";
        /// <summary>
        /// Keys used in the analytics dictionaries for the hotel name and for the computed map
        /// address.
        /// </summary>
        private const string HotelNameKey = "HotelNameKey";
        private const string HotelMapUrlKey = "HotelMapUrlKey";
        /// <summary>
        /// Base address for the hotel map page; ExecuteHotelMapCommand appends the hotel Id to it.
        /// </summary>
        private const string SymerioHotelMapApiUrl = "https://api.hotelmaps.example/app/map/hotel/";

        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_dialogService;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Read by every analytics call through ?. and handed on by the weather and currency
        /// commands.
        /// </summary>
        private Booking m_myBooking;
        private string m_HotelButtonsWidth;
        private HotelStartViewModel m_myHotelStartViewModel;
        /// <summary>
        /// Holds one null entry per star, so the count of entries is the star rating; the entries
        /// themselves carry no data.
        /// </summary>
        private ObservableCollection<object> m_hotelStars;
        private string m_hotelTelephoneNumber;
        /// <summary>
        /// True only when the hotel product has a telephone number; HotelTelephoneNumber then holds
        /// its international format, otherwise a fallback label.
        /// </summary>
        private bool m_isHotelTelephoneNumberAvailable;
        private string m_weatherForecastTitle;
        private string m_currencyConverterTitle;

        #endregion Properties

        #region Constructors

        public HotelDetailsPageViewModel(INavigationService navigationService,
                                        IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            m_navigationService = navigationService;
            m_dialogService = dialogService;

            // Created here so Initialize can add stars without a null check.
            HotelStars = new ObservableCollection<object>();
        }

        #endregion Constructors

        #region Observable Properties

        public string HotelButtonsWidth
        {
            get => m_HotelButtonsWidth;
            set => SetProperty(ref m_HotelButtonsWidth, value);
        }

        public HotelStartViewModel MyHotelStartViewModel
        {
            get => m_myHotelStartViewModel;
            set => SetProperty(ref m_myHotelStartViewModel, value);
        }

        public ObservableCollection<object> HotelStars
        {
            get => m_hotelStars;
            set => SetProperty(ref m_hotelStars, value);
        }

        public string HotelTelephoneNumber
        {
            get => m_hotelTelephoneNumber;
            set => SetProperty(ref m_hotelTelephoneNumber, value);
        }

        public bool IsHotelTelephoneNumberAvailable
        {
            get => m_isHotelTelephoneNumberAvailable;
            set => SetProperty(ref m_isHotelTelephoneNumberAvailable, value);
        }

        public string WeatherForecastTitle
        {
            get => m_weatherForecastTitle;
            set => SetProperty(ref m_weatherForecastTitle, value);
        }

        public string CurrencyConverterTitle
        {
            get => m_currencyConverterTitle;
            set => SetProperty(ref m_currencyConverterTitle, value);
        }

        #endregion Observable Properties

        #region Overrides

        public override void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.HotelDetailsTitlePage;
            // Any {0} placeholder in the resource label is replaced by the platform line
            // separator, splitting the menu title over two lines.
            WeatherForecastTitle = string.Format(AppResources.WeatherForecastMenuTitleLabel, Environment.NewLine);
            CurrencyConverterTitle = string.Format(AppResources.CurrencyConverterMenuTitleLabel, Environment.NewLine);

            // obtain navigation parameters
            if (parameters.ContainsKey("hotelStartViewModel"))
            {
                MyHotelStartViewModel = (HotelStartViewModel)parameters["hotelStartViewModel"];

                try
                {
                    // A product that is not a HotelStart gives null here; the ?. reads below then
                    // add no stars and take the no-phone branch.
                    var hotelStartProduct = MyHotelStartViewModel.ItineraryProduct as HotelStart;

                    // A null rating converts to 0, and a rating of 3 adds three entries in the
                    // loop. If the conversion throws, the catch below swallows it, and the phone
                    // setup after the loop is skipped as well.
                    int starRating = Convert.ToInt32(hotelStartProduct?.StarRating);

                    for (int x = 0; x < starRating; x++)
                    {
                        HotelStars.Add(null);
                    }
                    if (hotelStartProduct?.TelephoneNumber != null)
                    {
                        HotelTelephoneNumber = hotelStartProduct.TelephoneNumber.InternationalFormat;
                        IsHotelTelephoneNumberAvailable = true;
                    }
                    else
                    {
                        HotelTelephoneNumber = AppResources.HotelPhoneLabel;
                        IsHotelTelephoneNumberAvailable = false;
                    }
                }
                catch (Exception ex) { }
            }

            // The booking is optional. Analytics read ShortRef through ?. so they tolerate its
            // absence, and the weather forecast command does nothing without it.
            if (parameters.ContainsKey("booking"))
            {
                m_myBooking = (Booking)parameters["booking"];
            }

            base.Initialize(parameters);
        }

        #endregion Overrides

        #region HotelPhoneCommand

        DelegateCommand m_hotelPhoneCommand;

        /// <summary>
        /// Created on first access and then reused; CanExecute always returns true, so the command
        /// never disables the button.
        /// </summary>
        public DelegateCommand HotelPhoneCommand => m_hotelPhoneCommand ?? (m_hotelPhoneCommand = new DelegateCommand(ExecuteHotelPhoneCommand, CanExecuteHotelPhoneCommand));

        bool CanExecuteHotelPhoneCommand() => true;

        async void ExecuteHotelPhoneCommand()
        {
            var hotelStartProduct = MyHotelStartViewModel.ItineraryProduct as HotelStart;

            // Without a number the dialer is not tried at all, and the else branch shows the
            // no-number alert.
            if ((MyHotelStartViewModel.ItineraryProduct as HotelStart)?.TelephoneNumber != null)
            {
                try
                {
                    // Dials the raw NodeText. Xamarin.Essentials throws ArgumentNullException for
                    // a null or blank number and FeatureNotSupportedException where the device
                    // cannot place calls; both are handled below.
                    PhoneDialer.Open((MyHotelStartViewModel.ItineraryProduct as HotelStart)?.TelephoneNumber.NodeText);
                    // Recorded only after Open returns without throwing.
                    Analytics.TrackEvent(HotelPhoneButtonTapped, new Dictionary<string, string> {
                        {"Status", "Phone dialler opened"}, {HotelNameKey, hotelStartProduct.Name},
                        {"BookingRef", m_myBooking?.ShortRef},
                        {"LoginId", Settings.LoginId.ToString()}
                     });
                }
                catch (ArgumentNullException ex)
                {
                    await m_dialogService.DisplayAlertAsync(AppResources.UnexpectedErrorTitleAlert, AppResources.NoMobileNetworkMessageAert, AppResources.CancelBtnAlert);
                }
                catch (FeatureNotSupportedException ex)
                {
                    // Tablets get a tel: link handed to whatever app the launcher picks, and a
                    // launcher failure is ignored. Other devices get the no-mobile-network alert.
                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        Analytics.TrackEvent(HotelPhoneButtonTapped, new Dictionary<string, string> {
                            {"Status", "Desktop or tablet device can't make phone call, so forwarding tel protocol to external apps"},
                            {HotelNameKey, hotelStartProduct.Name}, {"BookingRef", m_myBooking?.ShortRef},
                            {"LoginId", Settings.LoginId.ToString()}
                        });
                        try
                        {
                            await Launcher.OpenAsync(new Uri("tel:" + (MyHotelStartViewModel.ItineraryProduct as HotelStart)?.TelephoneNumber.NodeText));
                        }
                        catch (Exception) { }
                    }
                    else
                    { 
                        Analytics.TrackEvent(HotelPhoneButtonTapped, new Dictionary<string, string> {
                            {"Status", "Currently no mobile network signal available"}, {HotelNameKey, hotelStartProduct.Name},
                            {"BookingRef", m_myBooking?.ShortRef},
                            {"LoginId", Settings.LoginId.ToString()} 
                        });
                        await m_dialogService.DisplayAlertAsync(AppResources.NoMobileNetworkTitleAlert, AppResources.NoMobileNetworkMessageAert, AppResources.CancelBtnAlert);
                    }
                }
                catch (Exception ex)
                {
                    // This general catch must come after the narrower ones, because C# rejects a
                    // general catch placed before a specific one. It covers any other failure from
                    // the dialer or the analytics call.
                    await m_dialogService.DisplayAlertAsync(AppResources.UnexpectedErrorTitleAlert, AppResources.NoMobileNetworkMessageAert, AppResources.CancelBtnAlert);
                }
            }
            else
            {
                // Runs when the hotel product has no telephone number.
                Analytics.TrackEvent(HotelPhoneButtonTapped, new Dictionary<string, string> {
                    {"Status", "No telephone number for hotel exits"}, {HotelNameKey, hotelStartProduct.Name},
                    {"BookingRef", m_myBooking?.ShortRef},
                    {"LoginId", Settings.LoginId.ToString()}
                });
                await m_dialogService.DisplayAlertAsync(AppResources.NoHotelTelNoTitleAlert, AppResources.NoHotelTelNoMessageAert, AppResources.CancelBtnAlert);
            }
        }

        #endregion HotelPhoneCommand

        #region HotelMapCommand

        DelegateCommand m_hotelMapCommand;

        public DelegateCommand HotelMapCommand => m_hotelMapCommand ?? (m_hotelMapCommand = new DelegateCommand(ExecuteHotelMapCommand, CanExecuteHotelMapCommand));

        bool CanExecuteHotelMapCommand() => true;

        async void ExecuteHotelMapCommand()
        {
            if (MyHotelStartViewModel?.ItineraryProduct is HotelStart hotelStartProduct)
            {
                // For a hotel Id of 1234, the address is the base constant followed directly by
                // 1234.
                string mapUrl = SymerioHotelMapApiUrl + hotelStartProduct.Id;

                Analytics.TrackEvent(HotelMapButtonTapped, new Dictionary<string, string> { { HotelMapUrlKey, mapUrl }, { HotelNameKey, hotelStartProduct.Name }, { "BookingRef", m_myBooking?.ShortRef }, { "LoginId", Settings.LoginId.ToString() } });

                // SystemPreferred opens the page inside the app where the platform supports it.
                // OpenAsync returns false when it could not launch, and that case falls through to
                // the external-browser helper.
                var result = await Browser.OpenAsync(new Uri(mapUrl), new BrowserLaunchOptions
                {
                    LaunchMode = BrowserLaunchMode.SystemPreferred
                });

                if (!result)
                {
                    await LaunchHotelMapUrlWithExternalBrowserAsync(mapUrl);
                }
            }
        }

        #endregion HotelMapCommand

        #region HotelCommentsCommand

        DelegateCommand m_hotelCommentsCommand;

        public DelegateCommand HotelCommentsCommand => m_hotelCommentsCommand ?? (m_hotelCommentsCommand = new DelegateCommand(ExecuteHotelCommentsCommand, CanExecuteHotelCommentsCommand));

        bool CanExecuteHotelCommentsCommand() => true;

        async void ExecuteHotelCommentsCommand()
        {
            if (MyHotelStartViewModel?.ItineraryProduct is HotelStart hotelStartProduct)
            {
                Analytics.TrackEvent(HotelCommentsButtonTapped, new Dictionary<string, string> { { HotelNameKey, hotelStartProduct.Name }, { "BookingRef", m_myBooking?.ShortRef }, { "LoginId", Settings.LoginId.ToString() } });

                // The notes come from the displayed room. A null room or null notes passes null,
                // which ItineraryNotesPageViewModel turns into an empty styled span.
                var navigationParameters = new NavigationParameters
                {
                    { "itineraryNotes", MyHotelStartViewModel?.MyDisplayRoom?.ItineraryNotes }
                };

                // The third argument requests modal navigation; ItineraryNotesPageViewModel's
                // close command returns from it with GoBackAsync.
                await m_navigationService.NavigateAsync(nameof(ItineraryNotesPage), navigationParameters, true);
            }
        }

        #endregion HotelCommentsCommand

        #region HotelWeatherForecastCommand

        DelegateCommand m_hotelWeatherForecastCommand;

        public DelegateCommand HotelWeatherForecastCommand => m_hotelWeatherForecastCommand ?? (m_hotelWeatherForecastCommand = new DelegateCommand(ExecuteHotelWeatherForecastCommand, CanExecuteHotelWeatherForecastCommand));

        bool CanExecuteHotelWeatherForecastCommand() => true;

        async void ExecuteHotelWeatherForecastCommand()
        {
            // Does nothing unless both the hotel product and the booking are present.
            if (MyHotelStartViewModel?.ItineraryProduct is HotelStart hotelStartProduct && m_myBooking != null)
            {
                Analytics.TrackEvent(HotelWeatherForecastMenuButtonTapped, new Dictionary<string, string> { { HotelNameKey, hotelStartProduct.Name }, { "BookingRef", m_myBooking?.ShortRef }, { "LoginId", Settings.LoginId.ToString() } });

                // Passes the booking Id and the displayed room's ProductId; MyDisplayRoom is read
                // without a null check, so it has to be set.
                var navigationParameters = new NavigationParameters
                {
                    { "bookingId", m_myBooking.Id },
                    { "productId", MyHotelStartViewModel.MyDisplayRoom.ProductId }
                };

                // Pushed without modal navigation, unlike the comments page.
                await m_navigationService.NavigateAsync(nameof(MyWeatherForecastPage), navigationParameters, false);
            }
        }

        #endregion HotelWeatherForecastCommand

        #region CurrencyConverterCommand

        DelegateCommand m_currencyConverterCommand;

        public DelegateCommand CurrencyConverterCommand => m_currencyConverterCommand ?? (m_currencyConverterCommand = new DelegateCommand(ExecuteCurrencyConverterCommand, CanExecuteCurrencyConverterCommand));

        bool CanExecuteCurrencyConverterCommand() => true;

        async void ExecuteCurrencyConverterCommand()
        {
            if (MyHotelStartViewModel?.ItineraryProduct is HotelStart hotelStartProduct)
            {
                Analytics.TrackEvent(CurrencyConverterMenuButtonFromHotelDetailsTapped, new Dictionary<string, string> { { HotelNameKey, hotelStartProduct.Name }, { "BookingRef", m_myBooking?.ShortRef }, { "LoginId", Settings.LoginId.ToString() } });

                // The booking may be null here, because only the hotel product is checked. The
                // currency page receives it under the same "booking" key this page reads.
                var navigationParameters = new NavigationParameters
                {
                    { "booking", m_myBooking }
                };

                await m_navigationService.NavigateAsync(nameof(CurrencyRatesPage), navigationParameters, false);
            }
        }

        #endregion CurrencyConverterCommand

        #region Helper Methods

        /// <summary>
        /// Second attempt, used when the in-app launch returns false. It forces the external
        /// browser and turns any exception into an alert, so the map command never sees a failure
        /// from this step.
        /// </summary>
        private async Task LaunchHotelMapUrlWithExternalBrowserAsync(string mapUrl)
        {
            try
            {
                await Browser.OpenAsync(new Uri(mapUrl), BrowserLaunchMode.External);
            }
            catch (Exception ex)
            {
                await m_dialogService.DisplayAlertAsync(AppResources.OpenHotelMapUrlTitleAlert, AppResources.OpenHotelMapUrlMessageAlert, AppResources.CancelBtnAlert);
            }
        }

        #endregion Helper Methods
    }
}
