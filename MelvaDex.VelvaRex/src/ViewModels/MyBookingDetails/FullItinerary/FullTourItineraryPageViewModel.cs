/*
 * Builds the list of days for a tour's full itinerary page from navigation parameters, and offers
 * commands that open the weather forecast and currency rates pages for the booking. Initialize
 * reads the tour start product and dates each tour day from the tour's start date. It flags the
 * last day and any days without hotels, then pads the list with three non-tour days on each side.
 * The booking passed with the tour is kept in a field, and both navigation commands need it; each
 * logs an App Center event before navigating. The commands read fields that Initialize fills, so
 * they do nothing useful before it has run.
 */
namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using MelvaDex.CommonCode.Helpers;

    using MelvaDex.CommonCode.Models;
    using MelvaDex.CommonCode.Models.MyBookingDetails;

    using MelvaDex.VelvaRex.Resources;

    using Microsoft.AppCenter.Analytics;

    using Prism.Commands;
    using Prism.Navigation;
    using Prism.Services;

    public class FullTourItineraryPageViewModel : ViewModelBase
    {
        private const string Tag = "FullTourItineraryPageViewModel - ";

        #region - Microsoft App Center Tag Constants -

        /// <summary>
        /// Page prefix shared by the App Center event names below; the event names are joined with
        /// it at compile time.
        /// </summary>
        private const string FullTourItineraryPageEventTag = "FullTourItineraryPage: ";

        private const string TourWeatherForecastMenuButtonTapped = FullTourItineraryPageEventTag + "Tour weather forecast menu button tapped";

        private const string CurrencyConverterMenuButtonFromTourItineraryTapped = FullTourItineraryPageEventTag + "Currency converter menu button from tour itinerary page tapped";

        #endregion

        private readonly INavigationService m_navigationService;

        private TourStart m_myTourStartProduct;

        private DayUnion m_myTourDays;

        private Booking m_myBooking;

        private ObservableCollection<Day> m_tourItineraryDays;

        private Day m_selectedTourDay;

        private string m_weatherForecastTitle;

        private string m_currencyConverterTitle;

        /// <summary>
        /// The collection is created here so that Initialize can add days to it directly, with no
        /// null check.
        /// </summary>
        public FullTourItineraryPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            m_navigationService = navigationService;
            TourItineraryDays = new ObservableCollection<Day>();
        }

        public ObservableCollection<Day> TourItineraryDays
        {
            get
            {
                return m_tourItineraryDays;
            }

            set
            {
                SetProperty(ref m_tourItineraryDays, value);
            }
        }


        public Day SelectedTourDay
        {
            get
            {
                return m_selectedTourDay;
            }

            set
            {
                SetProperty(ref m_selectedTourDay, value);
            }
        }

        public string WeatherForecastTitle
        {
            get
            {
                return m_weatherForecastTitle;
            }

            set
            {
                SetProperty(ref m_weatherForecastTitle, value);
            }
        }

        public string CurrencyConverterTitle
        {
            get
            {
                return m_currencyConverterTitle;
            }

            set
            {
                SetProperty(ref m_currencyConverterTitle, value);
            }
        }

        public override void Initialize(INavigationParameters parameters)
        {
            // The localized title formats receive a newline as their argument, so each menu title
            // can be split over two lines.
            WeatherForecastTitle = string.Format(AppResources.WeatherForecastMenuTitleLabel, Environment.NewLine);
            CurrencyConverterTitle = string.Format(AppResources.CurrencyConverterMenuTitleLabel, Environment.NewLine);

            if (parameters.ContainsKey("tourStartProduct"))
            {
                // A direct cast, so a value of another type under this key throws
                // InvalidCastException.
                m_myTourStartProduct = (TourStart) parameters["tourStartProduct"];

                Title = m_myTourStartProduct.Type;

                // The day list is built synchronously between these two assignments to IsBusy.
                IsBusy = true;

                // A DayUnion holds either one Day in DayClass or several Days in DayArray, and the
                // branches below handle each case.
                if (m_myTourStartProduct?.Details?.Days?.Day != null)
                {
                    m_myTourDays = m_myTourStartProduct.Details.Days.Day;

                    if (m_myTourDays.DayClass != null)
                    {
                        Day day = m_myTourDays.DayClass;

                        // Day numbers start at one, so day 1 falls on the start date and day 3 on
                        // the start date plus two days.
                        day.TourDayDate = m_myTourStartProduct.StartDateObj.AddDays(day.Number - 1);
                        day.IsLastTourDay = true;
                        // A single-day tour is its own last day, so it is never marked as having
                        // only standard-rate accommodation.
                        day.HasOnlyStandardRateAccommodation = false;

                        TourItineraryDays.Add(day);
                    }
                    else if (m_myTourDays.DayArray != null)
                    {
                        // Last() needs at least one element. The flag is set on the same Day
                        // object the loop visits, so it is set before the loop reads it.
                        var tourDays = m_myTourDays.DayArray.ToList();

                        tourDays.Last().IsLastTourDay = true;

                        foreach (var day in m_myTourDays.DayArray)
                        {
                            day.TourDayDate = m_myTourStartProduct.StartDateObj.AddDays(day.Number - 1);

                            // Days without hotels are marked as having only standard-rate
                            // accommodation, except the last day. For example, with three days and
                            // no hotels, days 1 and 2 are marked and day 3 is not.
                            if (day.Hotels == null && !day.IsLastTourDay)
                            {
                                day.HasOnlyStandardRateAccommodation = true;
                            }

                            TourItineraryDays.Add(day);
                        }
                    }

                    //Fill in non-tour days.
                    if ((TourItineraryDays != null) && (TourItineraryDays.Count > 0))
                    {
                        // Each pass adds one non-tour day before the current first day and one
                        // after the current last day. Each new day then becomes the anchor for the
                        // next pass, so tour days numbered 1 to 5 end up with padding days
                        // numbered -2, -1, 0 and 6, 7, 8, each one calendar day apart.
                        for (int i = 0; i < 3; i++)
                        {
                            Day firstTourDay = TourItineraryDays[0];
                            DateTime firstTourDayTourDayDate = firstTourDay.TourDayDate;
                            DateTime backDate = firstTourDayTourDayDate.Subtract(new TimeSpan(1, 0, 0, 0));

                            TourItineraryDays.Insert(0, new Day
                            {
                                TourDayDate = backDate,
                                Number = firstTourDay.Number - 1,
                                IsNonTourDay = true
                            });

                            Day lastTourDay = TourItineraryDays.Last();
                            DateTime lastTourDayDate = lastTourDay.TourDayDate;
                            DateTime frontDate = lastTourDayDate.Add(new TimeSpan(1, 0, 0, 0));

                            TourItineraryDays.Add(new Day
                            {
                                TourDayDate = frontDate,
                                Number = lastTourDay.Number + 1,
                                IsNonTourDay = true
                            });
                        }
                    }

                    // Each Add and Insert already raises CollectionChanged; this also notifies
                    // bindings on the property itself once the list is complete.
                    RaisePropertyChanged("TourItineraryDays");
                }

                IsBusy = false;
            }

            if (parameters.ContainsKey("booking"))
            {
                // Kept for the two commands below, which do nothing while it is null.
                m_myBooking = (Booking)parameters["booking"];
            }

            // The base Initialize runs last, after this page's fields and titles are set.
            base.Initialize(parameters);
        }

        #region Commands

        /// <summary>
        /// Each command is created on first access and then cached in its backing field, so
        /// bindings always get the same instance.
        /// </summary>
        public DelegateCommand TourItineraryDaySelectionChangedCommand => m_tourItineraryDaySelectionChangedCommand ?? (m_tourItineraryDaySelectionChangedCommand = new DelegateCommand(ExecuteTourItineraryDaySelectionChangedCommand, CanExecuteTourItineraryDaySelectionChangedCommand));

        DelegateCommand m_tourItineraryDaySelectionChangedCommand;

        bool CanExecuteTourItineraryDaySelectionChangedCommand()
        {
            return true;
        }

        void ExecuteTourItineraryDaySelectionChangedCommand()
        {

        }

        public DelegateCommand TourDayWeatherForecastCommand => m_tourWeatherForecastCommand ?? (m_tourWeatherForecastCommand = new DelegateCommand(ExecuteTourWeatherForecastCommand, CanExecuteTourWeatherForecastCommand));

        DelegateCommand m_tourWeatherForecastCommand;

        bool CanExecuteTourWeatherForecastCommand()
        {
            return true;
        }

        async void ExecuteTourWeatherForecastCommand()
        {
            if (m_myBooking != null)
            {
                // The event records the booking's short reference and the current login id.
                Analytics.TrackEvent(TourWeatherForecastMenuButtonTapped, new Dictionary<string, string>
                {
                    { "BookingRef", m_myBooking?.ShortRef }
                    , { "LoginId", Settings.LoginId.ToString() }
                });

                // The forecast page is given the booking id together with the tour product's id,
                // so the tour start product must also have been passed to Initialize.
                NavigationParameters navParams = new NavigationParameters
                {
                    { "bookingId", m_myBooking.Id },
                    { "productId", m_myTourStartProduct.ProductId }
                };

                // Navigates without a modal and with animation.
                await m_navigationService.NavigateAsync("MyWeatherForecastPage", navParams, false, true);
            }
        }

        public DelegateCommand CurrencyConverterCommand => m_currencyConverterCommand ?? (m_currencyConverterCommand = new DelegateCommand(ExecuteCurrencyConverterCommand, CanExecuteCurrencyConverterCommand));

        DelegateCommand m_currencyConverterCommand;

        bool CanExecuteCurrencyConverterCommand()
        {
            return true;
        }

        async void ExecuteCurrencyConverterCommand()
        {
            if (m_myBooking != null)
            {
                Analytics.TrackEvent(CurrencyConverterMenuButtonFromTourItineraryTapped, new Dictionary<string, string>
                {
                    { "BookingRef", m_myBooking?.ShortRef }
                    , { "LoginId", Settings.LoginId.ToString() }
                });

                // Unlike the forecast page, the currency page receives the whole Booking object
                // and no product id.
                NavigationParameters navParams = new NavigationParameters
                {
                    { "booking", m_myBooking }
                };

                await m_navigationService.NavigateAsync("CurrencyRatesPage", navParams, false, true);
            }
        }

        #endregion
    }
}
