/*
 * Backs a page that shows one car pick-up item from a booking and offers three actions. Initialize
 * reads the car item and the booking from navigation parameters and sets localized titles. Each
 * command then reads those fields, logs an App Center analytics event carrying the booking short
 * reference and login id, and navigates to the notes, weather forecast or currency rates page. An
 * action does nothing when the object it needs was not passed in, so Initialize must run before
 * the commands have any effect.
 */
using System;
using System.Collections.Generic;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models;
using MelvaDex.VelvaRex.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary
{
    public class CarHireDetailsPageViewModel : ViewModelBase
    {
        #region Constants

        private const string Tag = "CarHireDetailsPageViewModel - ";
        private const string CarHireDetailsPageEventTag = "CarHireDetailsPage: ";
        /// <summary>
        /// These event names are sent to App Center Analytics by the commands below, one name per
        /// tapped button.
        /// </summary>
        private const string CarHireWeatherForecastMenuButtonTapped = "CarHireDetailsPage: Car hire weather forecast menu button tapped";
        private const string CurrencyConverterMenuButtonFromCarHireDetailsTapped = "CarHireDetailsPage: Currency converter menu button from car hire details page tapped";
        private const string CarHireCommentsButtonTapped = "CarHireDetailsPage: Car hire comments button tapped";
        #endregion

        #region Private Members

        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_dialogService;

        /// <summary>
        /// Set only in Initialize and not bindable. The weather and currency commands require it,
        /// while the comments command uses it only for the analytics reference.
        /// </summary>
        private Booking m_myBooking;
        #endregion

        #region Private Backing Fields

        private CommonCode.Models.MyBookingDetails.CarStart m_myCarStart;
        private string m_weatherForecastTitle;
        private string m_currencyConverterTitle;

        #endregion

        #region Constructor

        /// <summary>
        /// Keeps its own reference to the navigation service, because every command below navigates
        /// through it.
        /// </summary>
        public CarHireDetailsPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            m_navigationService = navigationService;
            m_dialogService = dialogService;
           
        }
        
        #endregion

        #region Public Properties

        public CommonCode.Models.MyBookingDetails.CarStart MyCarStart
        {
            get => m_myCarStart;
            set => SetProperty(ref m_myCarStart, value);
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
        
        #endregion

        #region Override Methods

        public override void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.CarHireDetailsTitlePage;
            // The localized format string receives Environment.NewLine as argument {0}, so the
            // label breaks onto a new line wherever the resource places that placeholder.
            WeatherForecastTitle = string.Format(AppResources.WeatherForecastMenuTitleLabel, Environment.NewLine);
            CurrencyConverterTitle = string.Format(AppResources.CurrencyConverterMenuTitleLabel, Environment.NewLine);
            // Both keys are optional. When a key is absent, the field keeps its earlier value,
            // which is null on a fresh instance, and the commands that need it skip their work.
            if (parameters.ContainsKey("carStart"))
            {
                // The explicit cast throws InvalidCastException if a different type was passed
                // under this key.
                MyCarStart = (CommonCode.Models.MyBookingDetails.CarStart)parameters["carStart"];
            }

            if (parameters.ContainsKey("booking"))
            {
                m_myBooking = (Booking)parameters["booking"];
            }
            
            base.Initialize(parameters);
        }
        #endregion

        #region Commands

        private DelegateCommand m_carHireCommentsCommand;

        /// <summary>
        /// The command is created on first read and cached, so bindings always receive the same
        /// instance. Its CanExecute always returns true, so the command never disables the button.
        /// </summary>
        public DelegateCommand CarHireCommentsCommand =>
            m_carHireCommentsCommand ?? (m_carHireCommentsCommand = new DelegateCommand(ExecuteCarHireCommentsCommand, CanExecuteCarHireCommentsCommand));

        private bool CanExecuteCarHireCommentsCommand()
        {
            return true;
        }

        /// <summary>
        /// Runs as async void from the command's Action delegate, so nothing awaits the navigation
        /// that follows.
        /// </summary>
        private async void ExecuteCarHireCommentsCommand()
        {
            if (MyCarStart != null)
            {
                // Only MyCarStart is required here. With no booking, BookingRef is sent as null
                // and the event is still logged.
                Analytics.TrackEvent(CarHireCommentsButtonTapped, new Dictionary<string, string>()
                {
                    { "BookingRef", m_myBooking?.ShortRef },
                    { "LoginId", Settings.LoginId.ToString() }
                });
                NavigationParameters navigationParams = new NavigationParameters
                {
                    { "itineraryNotes", MyCarStart.ItineraryNotes}
                };
                // Hands the car item's notes to ItineraryNotesPage. The two booleans are Prism's
                // useModalNavigation and animated arguments, so the notes page opens modally.
                await m_navigationService.NavigateAsync("ItineraryNotesPage", navigationParams, true, true);
              
            }
        }
        
        private DelegateCommand m_carHireWeatherForecastCommand;

        public DelegateCommand CarHireWeatherForecastCommand =>
            m_carHireWeatherForecastCommand ?? (m_carHireWeatherForecastCommand = new DelegateCommand(ExecuteCarHireWeatherForecastCommand, CanExecuteCarHireWeatherForecastCommand));

        private bool CanExecuteCarHireWeatherForecastCommand()
        {
            return true;
        }

        private async void ExecuteCarHireWeatherForecastCommand()
        {
            // Both the booking and the car start are checked here. The product id below is read
            // from MyCarStart.
            if (m_myBooking != null && MyCarStart != null)
            {
                Analytics.TrackEvent(CarHireWeatherForecastMenuButtonTapped, new Dictionary<string, string>()
                {
                    { "BookingRef", m_myBooking.ShortRef },
                    { "LoginId", Settings.LoginId.ToString() }
                });
                var navigationParams = new NavigationParameters()
                {
                    { "bookingId", m_myBooking.Id },
                    { "productId", ((CommonCode.Models.MyBookingDetails.CommonItineraryProductBase)MyCarStart).ProductId }
                };
                // Passing useModalNavigation as false pushes the forecast page onto the current
                // stack instead of opening it modally.
                await m_navigationService.NavigateAsync("MyWeatherForecastPage", navigationParams, false, true);
            }
        }

        private DelegateCommand m_currencyConverterCommand;

        public DelegateCommand CurrencyConverterCommand =>
            m_currencyConverterCommand ?? (m_currencyConverterCommand = new DelegateCommand(ExecuteCurrencyConverterCommand, CanExecuteCurrencyConverterCommand));

        private bool CanExecuteCurrencyConverterCommand()
        {
            return true;
        }

        private async void ExecuteCurrencyConverterCommand()
        {
            // Only the booking is required here; the car item is not read, and the whole booking
            // object is passed on to CurrencyRatesPage.
            if (m_myBooking != null)
            {
                Analytics.TrackEvent(CurrencyConverterMenuButtonFromCarHireDetailsTapped, new Dictionary<string, string>()
                {
                    { "BookingRef", m_myBooking?.ShortRef },
                    { "LoginId", Settings.LoginId.ToString() }
                });
                
                var navigationParams = new NavigationParameters()
                {
                    { "booking", m_myBooking }
                };
                await m_navigationService.NavigateAsync("CurrencyRatesPage", navigationParams, false, true);
            }
        }
        #endregion
    }
}
