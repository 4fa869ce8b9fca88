// Stand-in for Prism.Forms' page helpers (Prism.Common.PageUtilities): lifecycle calls on a page and its view model.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Common
{
    internal static class PageUtilities
    {
        private static readonly Dictionary<Page, INavigationParameters> m_backParameters = new Dictionary<Page, INavigationParameters>();

        #region Lifecycle

        public static void InvokeViewAndViewModelAction<T>(object view, Action<T> action) where T : class
        {
            if (view is T viewTarget)
                action(viewTarget);
            if (view is BindableObject bindable && bindable.BindingContext is T viewModelTarget && !ReferenceEquals(viewModelTarget, view))
                action(viewModelTarget);
        }

        public static async Task InvokeViewAndViewModelActionAsync<T>(object view, Func<T, Task> action) where T : class
        {
            if (view is T viewTarget)
                await action(viewTarget);
            if (view is BindableObject bindable && bindable.BindingContext is T viewModelTarget && !ReferenceEquals(viewModelTarget, view))
                await action(viewModelTarget);
        }

        public static void OnNavigatedFrom(Page page, INavigationParameters parameters)
        {
            if (page != null)
                InvokeViewAndViewModelAction<INavigatedAware>(page, a => a.OnNavigatedFrom(parameters));
        }

        public static void OnNavigatedTo(Page page, INavigationParameters parameters)
        {
            if (page != null)
                InvokeViewAndViewModelAction<INavigatedAware>(page, a => a.OnNavigatedTo(parameters));
        }

        /// <summary>
        /// Destroys a page (a NavigationPage's stack first), then clears its behaviours and BindingContext.
        /// </summary>
        public static void DestroyPage(Page page)
        {
            if (page == null)
                return;
            if (page is NavigationPage navigationPage)
            {
                foreach (Page child in navigationPage.Navigation.NavigationStack.Reverse().ToList())
                    DestroyPage(child);
            }
            InvokeViewAndViewModelAction<IDestructible>(page, d => d.Destroy());
            page.Behaviors.Clear();
            page.BindingContext = null;
        }

        public static NavigationParameters CreateBackParameters(INavigationParameters parameters)
        {
            var result = new NavigationParameters { NavigationMode = NavigationMode.Back };
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> entry in parameters)
                    result.Add(entry.Key, entry.Value);
            }
            return result;
        }

        #endregion

        #region Pages

        /// <summary>
        /// The main page, then each modal page, each NavigationPage followed by its stack.
        /// </summary>
        public static IEnumerable<Page> GetPageChain()
        {
            Page mainPage = Application.Current?.MainPage;
            if (mainPage == null)
                yield break;
            foreach (Page page in new[] { mainPage }.Concat(mainPage.Navigation.ModalStack))
            {
                yield return page;
                if (page is NavigationPage navigationPage)
                {
                    foreach (Page child in navigationPage.Navigation.NavigationStack)
                        yield return child;
                }
            }
        }

        /// <summary>
        /// The page the user sees: the top of the modal stack, otherwise the main page, a NavigationPage's current page.
        /// </summary>
        public static Page GetCurrentPage() => GetPageChain().LastOrDefault();

        /// <summary>
        /// Makes a pop of this NavigationPage that bypasses the navigation service (device back, back arrow) run
        /// OnNavigatedFrom on the popped page, OnNavigatedTo (Back) on the new current page, then Destroy.
        /// </summary>
        public static void AttachSystemGoBackBehavior(NavigationPage navigationPage)
        {
            navigationPage.Popped += OnNavigationPagePopped;
        }

        public static async Task PopWithParametersAsync(NavigationPage navigationPage, INavigationParameters parameters, bool animated)
        {
            Page page = navigationPage.CurrentPage;
            m_backParameters[page] = parameters;
            try
            {
                await navigationPage.PopAsync(animated);
            }
            finally
            {
                m_backParameters.Remove(page);
            }
        }

        private static void OnNavigationPagePopped(object sender, NavigationEventArgs e)
        {
            if (!m_backParameters.TryGetValue(e.Page, out INavigationParameters parameters))
                parameters = CreateBackParameters(null);
            OnNavigatedFrom(e.Page, parameters);
            OnNavigatedTo(((NavigationPage)sender).CurrentPage, parameters);
            DestroyPage(e.Page);
        }

        #endregion
    }
}
