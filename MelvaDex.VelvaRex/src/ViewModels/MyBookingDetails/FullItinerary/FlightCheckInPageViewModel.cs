/*
 * Drives a page that helps the user check in online for a flight. Initialize takes a
 * FlightInfoViewModel from the navigation parameters and formats the airline booking-reference
 * label from its display segment. ProceedCommand copies the airline locator to the clipboard and
 * confirms it with a local notification. It then logs the tap and opens the check-in address built
 * from DafCheckInUrl and the airline code, falling back to an external browser. CancelCommand logs
 * and goes back, while CloseModalPageCommand goes back without logging. The lifecycle interface
 * methods do nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelvaDex.CommonCode.Services;
using MelvaDex.VelvaRex.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.AppModel;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.VelvaRex.Services;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary
{
    /// <summary>
    /// Derives from BindableBase rather than ViewModelBase, so it declares its own Title and
    /// implements the lifecycle interfaces directly.
    /// </summary>
    public class FlightCheckInPageViewModel : BindableBase, IInitialize, INavigationAware, IDestructible, IApplicationLifecycleAware
    {
        private const string Tag = "FlightCheckInPageViewModel - ";
        private const string FlightCheckInPageEventTag = "FlightCheckInPage: ";
        private const string FlightCheckinProceedButtonTapped = FlightCheckInPageEventTag + "Flight check in proceeded";
        private const string FlightCheckinCancelButtonTapped = FlightCheckInPageEventTag + "Flight check in cancelled";
        /// <summary>
        /// Base address; the airline code is appended directly, with no separator added.
        /// </summary>
        private const string DafCheckInUrl = "https://www.cyvotec.com/checkin/";
        /// <summary>
        /// Property keys used in the analytics events raised by ProceedCommand and CancelCommand.
        /// </summary>
        private const string AirlineLocatorKey = "AirlineLocator";
        private const string AirlineNameKey = "AirlineName";
        private const string CheckInUrlKey = "CheckInUrlKey";
        
        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_dialogService;
        private readonly ILocalNotificationService m_localNotificationService;
        
        private string m_title;
        public string Title
        {
            get { return m_title; }
            set { SetProperty(ref m_title, value); }
        }

        private FlightInfoViewModel m_myFlightInfoViewModel;
        public FlightInfoViewModel MyFlightInfoViewModel
        {
            get { return m_myFlightInfoViewModel; }
            set { SetProperty(ref m_myFlightInfoViewModel, value); }
        }

        private string m_airlineNameBookingRefPrefix;

        public string AirlineNameBookingRefPrefix
        {
            get { return m_airlineNameBookingRefPrefix; }
            set { SetProperty(ref m_airlineNameBookingRefPrefix, value); }
        }
        
        public FlightCheckInPageViewModel(INavigationService navigationService,
            IPageDialogService dialogService,
            ILocalNotificationService localNotificationService)
        {
            m_navigationService = navigationService;
            m_dialogService = dialogService;
            m_localNotificationService = localNotificationService;
        }

        public void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.FlightCheckInTitlePage;
            if (parameters.ContainsKey("flightInfoViewModel"))
            {
                MyFlightInfoViewModel = (FlightInfoViewModel) parameters["flightInfoViewModel"];
                // The label format receives the airline name as its first argument.
                AirlineNameBookingRefPrefix =
                    string.Format(AppResources.OnlineCheckInAirlineBookingRefLabel, MyFlightInfoViewModel.MyDisplaySegment.AirlineName);
            }
        }
        
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            
        }
        
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
        }
        
        public void Destroy()
        {
            
        }

        public async void OnResume()
        {
        }

        public void OnSleep()
        {
        }
        
        private DelegateCommand m_closeModalPageCommand;
        public DelegateCommand CloseModalPageCommand
        {
            get { return m_closeModalPageCommand ?? (m_closeModalPageCommand = new DelegateCommand(ExecuteCloseModalPageCommand, CanExecuteCloseModalPageCommand)); }
        }

        private bool CanExecuteCloseModalPageCommand()
        {
            return true;
        }

        /// <summary>
        /// Goes back without logging, unlike CancelCommand.
        /// </summary>
        private async void ExecuteCloseModalPageCommand()
        {
            await m_navigationService.GoBackAsync();
        }
        
        private DelegateCommand m_proceedCommand;
        public DelegateCommand ProceedCommand
        {
            get { return m_proceedCommand ?? (m_proceedCommand = new DelegateCommand(ExecuteProceedCommand, CanExecuteProceedCommand)); }
        }

        private bool CanExecuteProceedCommand()
        {
            return true;
        }

        /// <summary>
        /// The locator is copied and announced before the browser opens, and the analytics event
        /// also records the address that is opened.
        /// </summary>
        private async void ExecuteProceedCommand()
        {
            await Clipboard.SetTextAsync(MyFlightInfoViewModel.MyDisplaySegment.AirlineLocator);
            await m_localNotificationService.ShowImmediately(0, AppResources.AirlineReferenceCopiedTitleToast, MyFlightInfoViewModel.MyDisplaySegment.AirlineLocator, null);

            // For example, airline code XY gives DafCheckInUrl followed directly by XY.
            var checkInUrl = DafCheckInUrl + MyFlightInfoViewModel.MyDisplaySegment.AirlineCode;

            Analytics.TrackEvent(FlightCheckinProceedButtonTapped,
                new Dictionary<string, string>()
                {
                    {
                        AirlineLocatorKey,
                        MyFlightInfoViewModel.MyDisplaySegment.AirlineLocator
                    },
                    {
                        AirlineNameKey,
                        MyFlightInfoViewModel.MyDisplaySegment.AirlineName
                    },
                    {
                        CheckInUrlKey,
                        checkInUrl
                    },
                    {
                        "BookingRef",
                        Settings.CurrentContactShortBookingRef
                    },
                    {
                        "LoginId",
                        Settings.LoginId.ToString()
                    }
                });

            // SystemPreferred uses the platform's in-app browser where it has one; a false result
            // retries in an external browser.
            var isBrowserOpened = await Browser.OpenAsync(new Uri(checkInUrl),
                new BrowserLaunchOptions()
                {
                    LaunchMode = BrowserLaunchMode.SystemPreferred
                });

            if (!isBrowserOpened)
            {
                await LaunchCheckInUrlWithExternalBrowserAsync();
            }
        }

        private DelegateCommand m_cancelCommand;
        public DelegateCommand CancelCommand
        {
            get { return m_cancelCommand ?? (m_cancelCommand = new DelegateCommand(ExecuteCancelCommand, CanExecuteCancelCommand)); }
        }

        private bool CanExecuteCancelCommand()
        {
            return true;
        }

        /// <summary>
        /// Logs the locator and airline name but no address, because none is built on this path.
        /// </summary>
        private async void ExecuteCancelCommand()
        {
            Analytics.TrackEvent(FlightCheckinCancelButtonTapped,
                new Dictionary<string, string>()
                {
                    {
                        AirlineLocatorKey,
                        MyFlightInfoViewModel.MyDisplaySegment.AirlineLocator
                    },
                    {
                        AirlineNameKey,
                        MyFlightInfoViewModel.MyDisplaySegment.AirlineName
                    },
                    {
                        "BookingRef",
                        Settings.CurrentContactShortBookingRef
                    },
                    {
                        "LoginId",
                        Settings.LoginId.ToString()
                    }
                });

            await m_navigationService.GoBackAsync();
        }

        /// <summary>
        /// Rebuilds the same address and opens it in an external browser. Any exception shows an
        /// alert instead of propagating.
        /// </summary>
        private async Task LaunchCheckInUrlWithExternalBrowserAsync()
        {
            try
            {
                await Browser.OpenAsync(new Uri(DafCheckInUrl + MyFlightInfoViewModel.MyDisplaySegment.AirlineCode), BrowserLaunchMode.External);
            }
            catch (Exception)
            {
                // An unexpected error occured. No browser may be installed on the device.
                await m_dialogService.DisplayAlertAsync(AppResources.OpenAirlineCheckInUrlTitleAlert,
                    AppResources.OpenAirlineCheckInUrlMessageAlert,
                    AppResources.CancelBtnAlert);
            }
        }
    }
}
