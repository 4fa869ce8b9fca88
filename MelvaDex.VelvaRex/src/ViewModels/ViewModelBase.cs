using MelvaDex.VelvaRex.Resources;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models;
using Microsoft.AppCenter.Analytics;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelvaDex.VelvaRex.ViewModels
{
    /// <summary>
    /// Base for the app's view models: holds the title and busy flag, picks dial icons for
    /// developer mode on each navigation, and provides the dial and open-link commands that every
    /// screen shares.
    /// </summary>
    public class ViewModelBase : BindableBase, IInitialize, IInitializeAsync, INavigationAware, IDestructible
    {
        #region Constants

        private const string Tag = "ViewModelBase - ";
        private const string BaseEventTag = "Base: ";
        private const string PhoneIconButtonForNativeDiallerTapped = BaseEventTag + "Phone icon button for native dialler tapped";
        private const string OpenBrowserActionTriggered = BaseEventTag + "Open browser action triggered";
        private const string DeveloperDialIconFile = "developer.png";
        private  const string DeveloperCallIcon = "*";
        private const string ProductionDialIconFile = "phone.png";
        private const string ProductionCallIcon = ",";

        #endregion

        #region Fields

        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_dialogService;
        private string m_title;
        private bool m_isBusy;
        /// <summary>
        /// Seeded from the stored setting; the getter re-reads the setting on each access, so this
        /// field never serves as the source of truth.
        /// </summary>
        private bool m_useDevEnvironment = Settings.UseDevEnvironment;
        private string m_dialIconFile = ProductionDialIconFile;
        private string m_callIcon = ProductionCallIcon;
        private DelegateCommand m_dialCommand;
        private DelegateCommand<string> m_OpenBrowserCommand;

        #endregion

        #region Constructors

        public ViewModelBase(INavigationService navigationService, IPageDialogService dialogService)
        {
            m_navigationService = navigationService;
            m_dialogService = dialogService;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get => m_title;
            set => SetProperty(ref m_title, value);
        }

        /// <summary>
        /// Gets or sets the is busy.
        /// </summary>
        /// <value>The is busy.</value>
        public bool IsBusy
        {
            get => m_isBusy;
            set => SetProperty(ref m_isBusy, value);
        }

        /// <summary>
        /// Gets or sets the use dev environment.
        /// </summary>
        /// <value>The use dev environment.</value>
        public bool UseDevEnvironment
        {
            get
            {
                // Re-read on every get so a change made elsewhere shows up here without a
                // property-changed event from this instance.
                m_useDevEnvironment = Settings.UseDevEnvironment;

                return m_useDevEnvironment;
            }

            set
            {
                // The local field is set before the stored setting, so bindings on this instance
                // update before the setting itself changes.
                SetProperty(ref m_useDevEnvironment, value);

                Settings.UseDevEnvironment = value;
            }
        }

        /// <summary>
        /// Gets or sets the Image Source for the dial phone icon
        /// </summary>
        /// <value>The source</value>
        public string DialIconFile
        {
            get => m_dialIconFile;
            set => SetProperty(ref m_dialIconFile, value);
        }
        
        /// <summary>
        /// Gets or sets the call icon
        /// </summary>
        /// <value>The call icon</value>
        public string CallIconFile
        {
            get => m_callIcon;
            set => SetProperty(ref m_callIcon, value);
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public virtual void Initialize(INavigationParameters parameters)
        {
            // Do nothing as implementing classes may override this method
        }

        /// <inheritdoc />
        public virtual async Task InitializeAsync(INavigationParameters parameters)
        {
            // Do nothing as implementing classes may override this method
            await Task.FromResult(true);
        }

        /// <inheritdoc />
        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Do nothing as implementing classes may override this method
        }

        /// <inheritdoc />
        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
            // Runs on every navigation to the page, so a mode switched on another screen shows up
            // on return; a subclass override has to call this base method to keep that behaviour.
            if (UseDevEnvironment)
            {
                DialIconFile = DeveloperDialIconFile;
                CallIconFile = DeveloperCallIcon;
            }
            else
            {
                DialIconFile = ProductionDialIconFile;
                CallIconFile = ProductionCallIcon;
            }
        }

        /// <inheritdoc />
        public virtual void Destroy()
        {
            // Do nothing as implementing classes may override this method
        }


        /// <summary>
        /// Gets the dial command.
        /// </summary>
        /// <value>The dial command.</value>
        public DelegateCommand DialCommand => m_dialCommand ?? (m_dialCommand =
                                                  new DelegateCommand(ExecuteDialCommand, CanExecuteDialCommand)
                                                      .ObservesProperty(() => IsBusy));

        /// <summary>
        /// Determines whether this instance [can execute dial command].
        /// </summary>
        /// <returns><c>true</c> if this instance [can execute dial command]; otherwise, <c>false</c>.</returns>
        private bool CanExecuteDialCommand()
        {
            // Blocks dialling while busy; ObservesProperty on IsBusy re-queries this whenever
            // IsBusy changes.
            return !IsBusy;
        }

        /// <summary>
        /// Executes the dial command.
        /// </summary>
        private async void ExecuteDialCommand()
        {
            // async void, so an exception thrown by DialAsync is not caught here.
            await DialAsync();
        }

        /// <summary>
        /// Gets the open browser command.
        /// </summary>
        /// <value>The open browser command.</value>
        public DelegateCommand<string> OpenBrowserCommand => m_OpenBrowserCommand ??
                                                         (m_OpenBrowserCommand = new DelegateCommand<string>(ExecuteOpenBrowserCommand, CanExecuteOpenBrowserCommand)
                                                             .ObservesProperty(() => IsBusy));

        /// <summary>
        /// Determines whether this instance [can execute open browser command].
        /// </summary>
        /// <returns><c>true</c> if this instance [can execute open browser command]; otherwise, <c>false</c>.</returns>
        private bool CanExecuteOpenBrowserCommand(string parameter)
        {
            // Null, empty or whitespace URLs disable the command. The busy check comes first, so a
            // busy page disables every link whatever its parameter.
            if (IsBusy)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(parameter))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the open browser command.
        /// </summary>
        private async void ExecuteOpenBrowserCommand(string url)
        {
            // Settings.LoginId is stringified for the analytics properties, which take only string
            // values.
            var properties = new Dictionary<string, string>
            {
                {"Url", url },
                {"LoginId", Settings.LoginId.ToString() }
            };

            // Tracked before the link is opened, so attempts that then fail are counted as well.
            Analytics.TrackEvent(OpenBrowserActionTriggered, properties);

            bool isBrowserOpened;

            // The "https" check is already covered by the "http" prefix, so any scheme beginning
            // with "http" takes this branch. A string that is not an absolute URI goes to the
            // external launcher instead, which reports the failure as an alert.
            if ((url.StartsWith("http") || url.StartsWith("https")) && Uri.TryCreate(url, UriKind.Absolute, out var webUri))
            {
                // Use default browser if it is a web URL
                isBrowserOpened = await Browser.OpenAsync(webUri, new BrowserLaunchOptions()
                {
                    LaunchMode = BrowserLaunchMode.SystemPreferred
                });
            }
            else
            {
                // Just hop out of the app
                await LaunchUriWithExternalBrowserAsync(url);
                // Non-web links are handed to the external launcher and never reach the fallback
                // below.
                return;
            }

            // Wehen Xamarin.Essentials fails because there is not browser installed use external browser
            if (!isBrowserOpened)
            {
                // A false result from Browser.OpenAsync gets a second attempt in the external
                // browser, whose failure is shown as an alert.
                await LaunchUriWithExternalBrowserAsync(url);
            }
        }

        /// <summary>
        /// Dials this instance.
        /// </summary>
        protected virtual async Task DialAsync()
        {
            // Guards against a second dial while busy, because DialAsync can also be called
            // directly or overridden by subclasses, bypassing the command's CanExecute.
            if (!IsBusy)
            {
                // Users who are logged out with no manual bookings, or logged in but on the
                // no-bookings page, go to the contact page only if cached details exist; they get
                // the native dialler otherwise. All other users always go straight to the contact
                // page.
                if ((!Settings.IsLoggedIn && !Settings.HasManuallyAddedBookings) || (Settings.IsLoggedIn && Settings.IsOnNoBookingsPage))
                {
                    //User is not logged in and has no manually added bookings so can access contact details page
                    //or
                    //User is logged in but currently on the No bookings page so don't make them log in again to access the contact 
                    //directly and navigate them to the contact details page
                    bool isLastSavedDiallerDetailsInCacheAvailalble =
                        await IsLastSavedDiallerContactDetailsInCacheAvailalbleAsync();

                    // Cached details from an earlier visit are enough for the contact page, so the
                    // number is not dialled directly.
                    if (isLastSavedDiallerDetailsInCacheAvailalble)
                    {
                        //Navigate and call the service to refresh the details
                        //Don't farce refresh
                        await m_navigationService.NavigateAsync("DiallerContactPage", null, false, true);
                    }
                    else
                    {
                        var properties = new Dictionary<string, string>
                        {
                            {"LoginId", Settings.LoginId.ToString() }
                        };

                        // Only the native-dialler fallback is tracked, not the navigations to the
                        // contact page.
                        Analytics.TrackEvent(PhoneIconButtonForNativeDiallerTapped, properties);

                        await DialPhoneNumberAsync();
                    }
                }
                else
                {
                    //Navigate and call the service to refresh the details
                    //Don't farce refresh
                    await m_navigationService.NavigateAsync("DiallerContactPage", null, false, true);
                }
            }
        }

        /// <summary>
        /// Opens the native dialler with a fixed number. Every failure ends in an alert, except on
        /// tablets, where a tel: launch is tried and its failures are swallowed.
        /// </summary>
        private async Task DialPhoneNumberAsync()
        {
            try
            {
                // Synchronous call: its exceptions reach the catch blocks below directly.
                PhoneDialer.Open("+44 20 7946 0000");
            }
            catch (ArgumentNullException)
            {
                await m_dialogService.DisplayAlertAsync(AppResources.UnexpectedErrorTitleAlert,
                    AppResources.NoMobileNetworkMessageAert, AppResources.CancelBtnAlert);
            }
            catch (FeatureNotSupportedException)
            {
                //In the Ipad simulator no Phone Dialer is available
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    //In this case we revert to using the default built in OS phone locator
                    //Which should also be picked up by Xamarin.Essentials Luancher
                    //I didn't find it was picked up by Xamarin Essentials Phone Dialer however

                    try
                    {
                        // The Uri string contains spaces; new Uri may throw on it, and this block
                        // swallows that with every other exception.
                        await Launcher.OpenAsync(new Uri("tel:+44 20 7946 0000"));
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
                else
                {
                    await m_dialogService.DisplayAlertAsync(AppResources.NoMobileNetworkTitleAlert,
                        AppResources.NoMobileNetworkMessageAert, AppResources.CancelBtnAlert);
                }
            }
            catch (Exception)
            {
                await m_dialogService.DisplayAlertAsync(AppResources.UnexpectedErrorTitleAlert,
                    AppResources.NoMobileNetworkMessageAert, AppResources.CancelBtnAlert);
            }
        }

        /// <summary>
        /// Reports whether non-null contact details are stored under "diallerContactDetails" in the
        /// user-account cache. A missing key or any other failure counts as not available.
        /// </summary>
        private async Task<bool> IsLastSavedDiallerContactDetailsInCacheAvailalbleAsync()
        {
            IObservable<ContactDetails> contactDetails;

            try
            {
                contactDetails =
                    Akavache.JsonSerializationMixin.GetObject<ContactDetails>(Akavache.BlobCache.UserAccount,
                        "diallerContactDetails");

                // Awaiting the observable gives back the cached value; a missing key arrives as
                // KeyNotFoundException.
                var result = await contactDetails;

                if (result != null)
                {
                    return true;
                }
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        

        /// <summary>
        /// Fallback opener: http(s) links go to the external browser, tel links to the launcher,
        /// and anything else shows an unsupported-link alert. Launch failures become a retry alert.
        /// </summary>
        private async Task LaunchUriWithExternalBrowserAsync(string url)
        {
            try
            {
                // The "https" check is again covered by the "http" prefix.
                if (url.StartsWith("http") || url.StartsWith("https"))
                {
                    //For the ones like Blog site, Privacy notice site open in external browser
                    await Browser.OpenAsync(new Uri(url), BrowserLaunchMode.External);
                }
                else if (url.StartsWith("tel"))
                {
                    //For uri tel.. just use launcher
                    await Launcher.OpenAsync(new Uri(url));
                }
                else
                {
                    // Any other scheme is never launched, only reported to the user.
                    await m_dialogService.DisplayAlertAsync(AppResources.UnsupportedLinkTitleAlert,
                        AppResources.UnsupportedLinkMessageAlert,
                        AppResources.CancelBtnAlert);
                }
            }
            catch (Exception)
            {
                await m_dialogService.DisplayAlertAsync(AppResources.OpenLinkTitleAlert,
                    AppResources.PleaseTryAgainMessageAlert,
                    AppResources.CancelBtnAlert);
            }
        }

        #endregion
    }
}
