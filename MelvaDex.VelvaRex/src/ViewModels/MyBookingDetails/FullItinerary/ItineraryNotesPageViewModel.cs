/*
 * Shows a hotel's itinerary notes as HTML and opens the links tapped inside them. Initialize wraps
 * the notes passed under "itineraryNotes" in an Arial span, and CloseModalPageCommand goes back.
 * OpenBrowserCommand records an analytics event, then tries an in-app browser for web links before
 * falling back to LaunchUriWithExternalBrowserAsync. The m_isNavigating flag makes any tap that
 * arrives while a link is still opening do nothing. The navigation lifecycle members have empty
 * bodies.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;

using MelvaDex.CommonCode.Helpers;
using MelvaDex.VelvaRex.Resources;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary
{
    public class ItineraryNotesPageViewModel : BindableBase, IInitialize, INavigationAware, IDestructible
    {
        #region Fields

        private const string Tag = "ItineraryNotesPageViewModel - ";
        private const string ItineraryNotesPageEvent = "ItineraryNotesPage: ";
        private const string HtmlLinkTapped = ItineraryNotesPageEvent + "HTML link tapped";

        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_dialogService;

        /// <summary>
        /// Set for the duration of one ExecuteOpenBrowserCommand call and cleared on every return
        /// path after the guard.
        /// </summary>
        private bool m_isNavigating;

        #endregion Fields

        #region Properties

        private string m_title;
        private bool m_isBusy;
        /// <summary>
        /// Starts empty, so bindings see a string even when no notes were passed.
        /// </summary>
        private string m_itineraryNotes = string.Empty;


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

        public string ItineraryNotes
        {
            get => m_itineraryNotes;
            set => SetProperty(ref m_itineraryNotes, value);
        }

        #endregion Properties

        #region Constructors

        public ItineraryNotesPageViewModel(INavigationService navigationService,
                                           IPageDialogService dialogService)
        {
            m_navigationService = navigationService;
            m_dialogService = dialogService;
        }

        #endregion Constructors

        #region IInitialize

        public void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.ItineraryNotesTitlePage;

            if (parameters.ContainsKey("itineraryNotes"))
            {
                // A null parameter value casts to null, and the concatenation below then gives a
                // span with nothing inside it.
                string itineraryNotes = (string)parameters["itineraryNotes"];

                ItineraryNotes = itineraryNotes;

                // Wraps every note in the same font; this overwrites the plain value assigned just
                // above.
                ItineraryNotes = "<span style=\"font-family:arial\">" + ItineraryNotes + "</span>";
            }
        }

        #endregion

        #region INavigationAware

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {

        }

        #endregion

        #region IDestructible

        public virtual void Destroy()
        {

        }

        #endregion

        #region CloseModalPageCommand

        DelegateCommand m_closeModalPageCommand;

        public DelegateCommand CloseModalPageCommand => m_closeModalPageCommand ?? (m_closeModalPageCommand = new DelegateCommand(ExecuteCloseModalPageCommand, CanExecuteCloseModalPageCommand));

        bool CanExecuteCloseModalPageCommand() => true;

        async void ExecuteCloseModalPageCommand()
        {
            // Pops the modal page that HotelDetailsPageViewModel pushed for the notes.
            await m_navigationService.GoBackAsync();
        }

        #endregion CloseModalPageCommand

        #region OpenBrowserCommand

        DelegateCommand<string> m_OpenBrowserCommand;

        public DelegateCommand<string> OpenBrowserCommand => m_OpenBrowserCommand ?? (m_OpenBrowserCommand = new DelegateCommand<string>(ExecuteOpenBrowserCommand, CanExecuteOpenBrowserCommand));

        bool CanExecuteOpenBrowserCommand(string parameter) => true;

        async void ExecuteOpenBrowserCommand(string url)
        {
            // if already navigating then ignore!
            if (m_isNavigating)
            {
                return;
            }
            else
            {
                // Set before the first await, so a second tap arriving during the awaits below
                // returns at the guard.
                m_isNavigating = true;
            }

            Analytics.TrackEvent(HtmlLinkTapped, new Dictionary<string, string> { { "Url", url }, { "BookingRef", Settings.CurrentContactShortBookingRef }, { "LoginId",  Settings.LoginId.ToString() } });

            // Any link starting with http, which includes https, tries the in-app browser first;
            // every other link goes straight to the external helper.
            if (url.StartsWith("http") || url.StartsWith("https"))
            {
                // If OpenAsync throws, for example on a malformed URI, the external launcher
                // path is tried instead, and it shows an alert on failure.
                bool result;
                try
                {
                    result = await Browser.OpenAsync(new Uri(url), new BrowserLaunchOptions
                    {
                        LaunchMode = BrowserLaunchMode.SystemPreferred,
                    });
                }
                catch (Exception)
                {
                    result = false;
                }

                // A false result and a caught exception both lead to the helper, which repeats the
                // http check and forces the external browser.
                if (!result)
                {
                    await LaunchUriWithExternalBrowserAsync(url);
                }
            }
            else
            {
                // Clears the flag on this early return as well, so later taps are accepted.
                await LaunchUriWithExternalBrowserAsync(url);
                m_isNavigating = false;
                return;
            }

            m_isNavigating = false;
        }

        /// <summary>
        /// Chooses by prefix: http links open in the external browser, tel links go to the system
        /// launcher, and any other scheme, such as mailto, shows the unsupported-link alert. Every
        /// exception becomes an alert, so the caller's flag reset always runs.
        /// </summary>
        private async Task LaunchUriWithExternalBrowserAsync(string url)
        {
            try
            {
                if (url.StartsWith("http") || url.StartsWith("https"))
                {
                    // Use the browser for http or https Url's
                    await Browser.OpenAsync(new Uri(url), BrowserLaunchMode.External);
                }
                else if (url.StartsWith("tel"))
                {
                    await Launcher.OpenAsync(new Uri(url));
                }
                else
                {
                    await m_dialogService.DisplayAlertAsync(AppResources.UnsupportedLinkTitleAlert, AppResources.UnsupportedLinkMessageAlert, AppResources.CancelBtnAlert);
                }
            }
            catch (Exception ex)
            {
                await m_dialogService.DisplayAlertAsync(AppResources.OpenLinkTitleAlert, AppResources.PleaseTryAgainMessageAlert, AppResources.CancelBtnAlert);
            }
        }

        #endregion OpenBrowserCommand
    }
}
