/*
 * Shows the details of one tour taken from a TourStart item in the navigation parameters. It is
 * built directly on BindableBase, with its own Title and IsBusy. Initialize copies the tour's
 * details, builds a header containing a day count, and turns the included and excluded price items
 * into bulleted text. The navigation lifecycle methods are empty. Two commands either go back
 * through GoBackAsync, or log an analytics event and open the day-by-day itinerary modally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelvaDex.CommonCode.Models.MyBookingDetails;
using MelvaDex.VelvaRex.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using MelvaDex.CommonCode.Helpers;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary
{
    public class TourDetailsPageViewModel : BindableBase, IInitialize, INavigationAware, IDestructible
    {
        #region Constants

        private const string Tag = "TourDetailsPageViewModel - ";
        private const string TourDetailsPageEventTag = "TourDetailsPage: ";
        private const string ViewMyFullTourItineraryButtonTapped = "TourDetailsPage: View my full tour itineray button tapped";
        #endregion

        #region Private Members

        private readonly INavigationService m_navigationService;
        /// <summary>
        /// Used only inside Initialize to fill the bindable properties; it is not exposed for
        /// binding.
        /// </summary>
        private TourStart m_myTourStartProduct;
        #endregion

        #region Private Backing Fields

        private string m_title;
        private bool m_isBusy;
        private TourDetails m_mytourDetails;
        private string m_tourHeader;
        private string m_priceIncludes;
        private string m_priceDoesNotInclude;

        #endregion

        #region Constructor

        public TourDetailsPageViewModel(INavigationService navigationService)
        {
            m_navigationService = navigationService;
        }
        

        #endregion
        #region Public Properties

        public string Title
        {
            get => m_title;
            set => SetProperty(ref m_title, value);
        }

        public bool IsBusy
        {
            get => m_isBusy;
            set => SetProperty(ref m_isBusy, value);
        }

        public TourDetails MyTourDetails
        {
            get => m_mytourDetails;
            set => SetProperty(ref m_mytourDetails, value);
        }

        public string TourHeader
        {
            get => m_tourHeader;
            set => SetProperty(ref m_tourHeader, value);
        }

        public string PriceIncludes
        {
            get => m_priceIncludes;
            set => SetProperty(ref m_priceIncludes, value);
        }

        public string PriceDoesNotInclude
        {
            get => m_priceDoesNotInclude;
            set => SetProperty(ref m_priceDoesNotInclude, value);
        }

        #endregion

        #region Override Methods

        public void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.TourDetailsTitlePage;
            if (parameters.ContainsKey("tourStartProduct"))
            {
                // IsBusy is set and cleared within this synchronous method, so no awaited work
                // happens while it is true.
                IsBusy = true;
                m_myTourStartProduct = (TourStart)parameters["tourStartProduct"];
                // This must be set before the two helpers run, because both read MyTourDetails.
                MyTourDetails = m_myTourStartProduct.Details;
                // The day count is nights plus one. For example, Description "Alps" with Nights 6
                // gives "Alps - 7" followed directly by the DaysLabel text, with no space added.
                TourHeader = $"{m_myTourStartProduct.Description}" + " - " + $"{m_myTourStartProduct.Nights + 1}" + AppResources.DaysLabel;
                GetOptionalPriceInclusionsInfo();
                GetOptionalPriceExclusionsInfo();
                IsBusy = false;
            }
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public virtual void Destroy()
        {
        }
        #endregion

        #region Commands

        private DelegateCommand m_closeModalPageCommand;

        public DelegateCommand CloseModalPageCommand =>
            m_closeModalPageCommand ?? (m_closeModalPageCommand = new DelegateCommand(ExecuteCloseModalPageCommand, CanExecuteCloseModalPageCommand));

        private bool CanExecuteCloseModalPageCommand()
        {
            return true;
        }

        private async void ExecuteCloseModalPageCommand()
        {
            // Returns to the previous page through Prism's navigation service.
            await m_navigationService.GoBackAsync();
        }
        DelegateCommand _m_viewMyFullTourItineraryCommand;

        /// <summary>
        /// Created once on first read and then reused. Its CanExecute always returns true.
        /// </summary>
        public DelegateCommand ViewMyFullTourItineraryCommand =>
            _m_viewMyFullTourItineraryCommand ?? (_m_viewMyFullTourItineraryCommand = new DelegateCommand(ExecuteViewMyFullTourItineraryCommand, CanExecuteViewMyFullTourItineraryCommand));

        private bool CanExecuteViewMyFullTourItineraryCommand()
        {
            return true;
        }

        private async void ExecuteViewMyFullTourItineraryCommand()
        {
            Analytics.TrackEvent(ViewMyFullTourItineraryButtonTapped, new Dictionary<string, string>()
            {
                { "BookingRef", Settings.CurrentContactShortBookingRef },
                { "LoginId", Settings.LoginId.ToString() }
            });
            var navigationParams = new NavigationParameters
            {
                { "tourDays", MyTourDetails.Days.Day }
            };
            // Opens FullTourItineraryPage modally and animated, passing the list of tour days.
            await m_navigationService.NavigateAsync("FullTourItineraryPage", navigationParams, true, true);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The Includes item holds either a single string or an array of strings. A single string
        /// gets one leading middle dot. An array gets a dot before every entry, with one entry per
        /// line. When Details or Includes is missing, or neither form is set, the result is null.
        /// </summary>
        private void GetOptionalPriceInclusionsInfo()
        {
            // If Includes is of type string, then populate PriceIncludes object
            if (MyTourDetails?.Includes?.Item.String != null)
            {
                PriceIncludes = AppResources.MiddleDotLabel + MyTourDetails.Includes.Item.String;
            }
            else if (MyTourDetails?.Includes?.Item.StringArray != null)
            {
                var list = new List<string>();
                // If Includes is of type string[], then populate PriceIncludes object
                foreach (var item in MyTourDetails.Includes.Item.StringArray)
                {
                    // Insert at index 0 prefixes the MiddleDotLabel text to the entry.
                    list.Add(item.Insert(0,AppResources.MiddleDotLabel));
                }
                // Joining with the literal "{0}" and then formatting with Environment.NewLine
                // turns each separator into a line break. With D standing for the dot text,
                // ["Meals","Guide"] becomes "DMeals{0}DGuide" and then "DMeals", a newline, and
                // "DGuide". An empty array gives an empty string, not null.
                var items = string.Join("{0}", list);
                PriceIncludes = string.Format( items, Environment.NewLine);
            }
            else
            {
                PriceIncludes = null;
            }
        }
        
        /// <summary>
        /// Builds PriceDoesNotInclude from DoesNotInclude by the same rules as the inclusions
        /// helper: one dot for a single string, one dotted line per array entry, and null when
        /// neither form is present.
        /// </summary>
        private void GetOptionalPriceExclusionsInfo()
        {
            // If DoesNotInclude is of type string, then populate PriceDoesNotInclude object
            if (MyTourDetails?.DoesNotInclude?.Item.String != null)
            {
                PriceDoesNotInclude = AppResources.MiddleDotLabel + MyTourDetails.DoesNotInclude.Item.String;
            }
            else if (MyTourDetails?.DoesNotInclude?.Item.StringArray != null)
            {
                var list = new List<string>();
                foreach (var item in MyTourDetails.DoesNotInclude.Item.StringArray)
                {
                    list.Add(item.Insert(0,AppResources.MiddleDotLabel));
                }
                // The same join-then-format step as above replaces each "{0}" with
                // Environment.NewLine, putting each excluded item on its own line.
                var items = string.Join("{0}", list);
                PriceDoesNotInclude = string.Format(items, Environment.NewLine);
            }
            else
            {
                PriceDoesNotInclude = null;
            }
        }
        #endregion
    }
}
