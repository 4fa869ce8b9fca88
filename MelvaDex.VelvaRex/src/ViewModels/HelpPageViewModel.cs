/*
 * Shows the help page: Initialize sets the localized title and reads the application version name
 * from IAppDataHelper into the bindable AppVersion property, then hands the navigation parameters
 * to the base class.
 */
using MelvaDex.VelvaRex.Services;
using Prism.Navigation;
using Prism.Services;
using AppResources = MelvaDex.VelvaRex.Resources.AppResources;

namespace MelvaDex.VelvaRex.ViewModels
{
    public class HelpPageViewModel : ViewModelBase
    {
        private const string Tag                               = "HelpPageViewModel - ";

        private readonly IAppDataHelper m_appDataHelper;
        private string                  m_appVersion;

        public HelpPageViewModel(
            INavigationService navigationService, 
            IPageDialogService dialogService, 
            IAppDataHelper appDataHelper) 
            : base(navigationService, dialogService)
        {
            m_appDataHelper = appDataHelper;
        }

        /// <summary>
        /// Set once in Initialize; changing it through the setter raises a change notification
        /// through SetProperty.
        /// </summary>
        public string AppVersion
        {
            get => m_appVersion;
            set => SetProperty(ref m_appVersion, value);
        }

        public override void Initialize(INavigationParameters parameters)
        {
            Title                          = AppResources.HelpTitlePage;
            // The version is read each time the page initializes, not cached across pages.
            AppVersion                     = m_appDataHelper.GetApplicationVersionName();
            
            base.Initialize(parameters);
        }
    }
}
