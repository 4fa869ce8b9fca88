// Stand-in for Prism.Forms' Prism.PrismApplicationBase and Prism.IPlatformInitializer.
using Prism.AppModel;
using Prism.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using Xamarin.Forms;

namespace Prism
{
    /// <summary>
    /// Registers platform types before the application's own RegisterTypes.
    /// </summary>
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    /// <summary>
    /// The constructor configures the view model locator, builds the container, registers the built-in services,
    /// the platform's and the application's types, sets NavigationService and calls OnInitialized.
    /// </summary>
    public abstract class PrismApplicationBase : Application
    {
        private readonly IPlatformInitializer m_platformInitializer;
        private IContainerExtension m_containerExtension;

        protected PrismApplicationBase(IPlatformInitializer platformInitializer)
        {
            this.m_platformInitializer = platformInitializer;
            this.InitializeInternal();
        }

        public new static PrismApplicationBase Current => (PrismApplicationBase)Application.Current;

        public IContainerProvider Container => this.m_containerExtension;

        protected INavigationService NavigationService { get; set; }

        #region Initialization

        /// <summary>
        /// Prism.Forms also configures the module catalog and initializes modules between
        /// RegisterTypes and OnInitialized; this stub does neither.
        /// </summary>
        private void InitializeInternal()
        {
            this.ConfigureViewModelLocator();
            this.m_containerExtension = this.CreateContainerExtension();
            this.RegisterRequiredTypes(this.m_containerExtension);
            this.m_platformInitializer?.RegisterTypes(this.m_containerExtension);
            this.RegisterTypes(this.m_containerExtension);
            this.NavigationService = this.CreateNavigationService(null);
            this.OnInitialized();
        }

        /// <summary>
        /// View models come from the container; a page's view model gets an INavigationService bound to that page.
        /// </summary>
        protected virtual void ConfigureViewModelLocator()
        {
            ViewModelLocationProvider.SetDefaultViewModelFactory((view, type) => view is Page page
                ? this.Container.Resolve(type, (typeof(INavigationService), this.CreateNavigationService(page)))
                : this.Container.Resolve(type));
        }

        protected abstract IContainerExtension CreateContainerExtension();

        /// <summary>
        /// This stub registers only these six services. Prism.Forms' RegisterRequiredTypes also
        /// registers others, such as IDeviceService, IPageBehaviorFactory and the module catalog
        /// and manager, so resolving those fails here unless the application registers them itself.
        /// </summary>
        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance(typeof(IContainerExtension), this.m_containerExtension);
            containerRegistry.RegisterInstance(typeof(IContainerProvider), this.m_containerExtension);
            containerRegistry.RegisterSingleton<IEventAggregator, EventAggregator>();
            containerRegistry.Register<INavigationService, PageNavigationService>();
            containerRegistry.Register<IPageDialogService, PageDialogService>();
            containerRegistry.Register<IDialogService, DialogService>();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        protected INavigationService CreateNavigationService(Page page)
        {
            var navigationService = this.Container.Resolve<INavigationService>();
            if (navigationService is IPageAware pageAware)
                pageAware.Page = page;
            return navigationService;
        }

        #endregion

        #region Lifecycle

        protected override void OnResume()
        {
            PageUtilities.InvokeViewAndViewModelAction<IApplicationLifecycleAware>(PageUtilities.GetCurrentPage(), a => a.OnResume());
        }

        protected override void OnSleep()
        {
            PageUtilities.InvokeViewAndViewModelAction<IApplicationLifecycleAware>(PageUtilities.GetCurrentPage(), a => a.OnSleep());
        }

        #endregion
    }
}
