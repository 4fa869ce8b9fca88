/*
 * Drives the first screen, with links to log in, register or add a booking. Each command records
 * an App Center event and then navigates. Login takes a nullable flag that only selects which
 * event is logged, and both variants open LoginPage. Register and add-booking pass query
 * parameters that mark this page as the origin. Initialize loads the application version for
 * display.
 */
using System;
using MelvaDex.VelvaRex.Services;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace MelvaDex.VelvaRex.ViewModels
{
    /// <summary>
    /// View model for the launch page; none of its commands observe IsBusy, and each one is always
    /// enabled.
    /// </summary>
    public class InitialLoginRegisterPageViewModel : ViewModelBase
    {
        private const string Tag                = "InitialLoginRegisterPageViewModel - ";
        private const string LaunchPageEventTag = "LaunchPage: ";
        private const string LoginLinkTapped = LaunchPageEventTag + "Log in link tapped";
        private const string RegisterLinkTapped = LaunchPageEventTag + "Register link tapped";
        private const string AddBookingLinkTapped = LaunchPageEventTag + "Add booking link tapped";
        private const string CorporateLoginLinkTapped = LaunchPageEventTag + "Corporate log in link tapped";

        private readonly INavigationService m_navigationService;
        private readonly IAppDataHelper     m_appDataHelper;
        private string                      m_appVersion;
        /// <summary>
        /// Only stored and exposed for binding; this class never sets it.
        /// </summary>
        private bool                        m_isAppleTabletInLandscapeMode;
        
        /// <summary>
        /// Generic over bool? so the view can pass a command parameter or none at all.
        /// </summary>
        private DelegateCommand<bool?> m_loginCommand;
        private DelegateCommand        m_signUpCommand;
        private DelegateCommand        m_addBookingCommand;
        
        public InitialLoginRegisterPageViewModel(
            INavigationService navigationService, 
            IPageDialogService dialogService, 
            IAppDataHelper appDataHelper) 
            : base(navigationService, dialogService)
        {
            m_navigationService = navigationService;
            m_appDataHelper     = appDataHelper;
        }

        public string AppVersion
        {
            get => m_appVersion;
            set => SetProperty(ref m_appVersion, value);
        }

        public bool IsAppleTabletInLandscapeMode
        {
            get => m_isAppleTabletInLandscapeMode;
            set => SetProperty(ref m_isAppleTabletInLandscapeMode, value);
        }



        /// <summary>
        /// Unlike the other pages, no Title is set here; only the version name is loaded.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            AppVersion = m_appDataHelper.GetApplicationVersionName();
            
            base.Initialize(parameters);
        }

        

        public DelegateCommand<bool?> LoginCommand =>
            m_loginCommand ?? (m_loginCommand = new DelegateCommand<bool?>(Login, CanLogin));

        /// <summary>
        /// Ignores its argument and always allows execution.
        /// </summary>
        private bool CanLogin(bool? isCorporateLogin)
        {
            return true;
        }

        /// <summary>
        /// Only an explicit true counts as corporate. A null or false parameter logs the ordinary
        /// login event, and both cases navigate to the same LoginPage with no parameters.
        /// </summary>
        private async void Login(bool? isCorporateLogin)
        {
            if (isCorporateLogin.HasValue && isCorporateLogin.Value)
            {
                Analytics.TrackEvent(CorporateLoginLinkTapped);
            }
            else
            {
                Analytics.TrackEvent(LoginLinkTapped);
            }

            await m_navigationService.NavigateAsync("LoginPage");
        }

        public DelegateCommand SignUpCommand =>
            m_signUpCommand ?? (m_signUpCommand = new DelegateCommand(SignUp, CanSignUp));

        private bool CanSignUp()
        {
            return true;
        }

        private async void SignUp()
        {
            Analytics.TrackEvent(RegisterLinkTapped);
            
            // The fromPage query value names this page as the origin of the registration flow.
            await m_navigationService.NavigateAsync("RegisterPage?fromPage=InitialLoginRegisterPage");
        }

        public DelegateCommand AddBookingCommand =>
            m_addBookingCommand ?? (m_addBookingCommand = new DelegateCommand(AddBooking, CanAddBooking));

        private bool CanAddBooking()
        {
            return true;
        }

        private async void AddBooking()
        {
            Analytics.TrackEvent(AddBookingLinkTapped);

            // The isFromInitialLoginRegisterPage=true query value marks the add-booking flow as
            // started from this page.
            await m_navigationService.NavigateAsync("AddBookingPage?isFromInitialLoginRegisterPage=true");
        }
    }
}
