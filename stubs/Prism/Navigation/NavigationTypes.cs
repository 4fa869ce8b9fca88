// Stand-in for Prism.Forms' navigation contracts (Prism.Navigation): lifecycle interfaces, parameters, results.
using System;
using System.Threading.Tasks;
using Prism.Common;

namespace Prism.Navigation
{
    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    public interface IInitializeAsync
    {
        Task InitializeAsync(INavigationParameters parameters);
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware
    {
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public enum NavigationMode
    {
        Back,
        New,
        Forward,
        Refresh
    }

    public interface INavigationParameters : IParameters
    {
    }

    public class NavigationParameters : ParametersBase, INavigationParameters
    {
        public NavigationParameters()
        {
        }

        public NavigationParameters(string query) : base(query)
        {
        }

        internal NavigationMode NavigationMode { get; set; } = NavigationMode.New;
    }

    public static class NavigationParametersExtensions
    {
        public static NavigationMode GetNavigationMode(this INavigationParameters parameters)
        {
            // Any implementation other than NavigationParameters gives New here, whereas Prism
            // throws when the parameters carry no navigation mode.
            return parameters is NavigationParameters navigationParameters ? navigationParameters.NavigationMode : NavigationMode.New;
        }
    }

    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    public class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
    }

    public interface INavigationService
    {
        Task<INavigationResult> GoBackAsync();
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);
        Task<INavigationResult> NavigateAsync(string name);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated);
    }

    public interface IPlatformNavigationService : INavigationService
    {
        Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters);
    }

    public static class INavigationServiceExtensions
    {
        public static Task<INavigationResult> NavigateAsync(this INavigationService navigationService, string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            return navigationService.NavigateAsync(name, parameters, useModalNavigation, animated);
        }

        public static Task<INavigationResult> GoBackToRootAsync(this INavigationService navigationService, INavigationParameters parameters = null)
        {
            return ((IPlatformNavigationService)navigationService).GoBackToRootAsync(parameters);
        }

        /// <summary>
        /// The path of page type names from the main page down to the service's page.
        /// </summary>
        public static string GetNavigationUriPath(this INavigationService navigationService)
        {
            var page = (navigationService as IPageAware)?.Page;
            var names = new System.Collections.Generic.List<string>();
            foreach (Xamarin.Forms.Page entry in PageUtilities.GetPageChain())
            {
                // Only type names are joined, whereas Prism's path also marks a page shown modally
                // with a useModalNavigation=true query.
                names.Add(entry.GetType().Name);
                if (entry == page)
                    break;
            }
            return "/" + string.Join("/", names);
        }
    }
}
