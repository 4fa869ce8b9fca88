// Stand-in for Prism.Forms' Prism.Navigation.PageNavigationService: URI navigation over Xamarin.Forms' own navigation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// Navigates relative to its own page (or, without one, the current page): "A/B?k=v" pushes, "../A" replaces,
    /// "/A" resets the main page. Pages are resolved by their registered names and autowired.
    /// </summary>
    public class PageNavigationService : IPlatformNavigationService, IPageAware
    {
        private const string RemovePageSegment = "..";

        private readonly IContainerProvider m_container;

        public PageNavigationService(IContainerProvider container)
        {
            this.m_container = container;
        }

        public Page Page { get; set; }

        #region Go back

        public Task<INavigationResult> GoBackAsync() => this.GoBackAsync(null);

        /// <summary>
        /// No navigation method here asks IConfirmNavigation or IConfirmNavigationAsync whether a
        /// page may be left. Prism does ask before navigating, so in this stub a view model cannot
        /// cancel going back or navigating away.
        /// </summary>
        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters)
        {
            return this.RunAsync(async () =>
            {
                Page page = this.Page ?? PageUtilities.GetCurrentPage();
                NavigationParameters backParameters = PageUtilities.CreateBackParameters(parameters);
                if (page?.Parent is NavigationPage navigationPage && navigationPage.Navigation.NavigationStack.Count > 1)
                {
                    await PageUtilities.PopWithParametersAsync(navigationPage, backParameters, true);
                    return;
                }
                INavigation navigation = Application.Current.MainPage.Navigation;
                Page modalPage = navigation.ModalStack.LastOrDefault();
                if (page == null || modalPage == null || (modalPage != page && modalPage != page.Parent))
                    throw new InvalidOperationException("There is no page to go back from.");
                await navigation.PopModalAsync(true);
                PageUtilities.OnNavigatedFrom(page, backParameters);
                PageUtilities.OnNavigatedTo(PageUtilities.GetCurrentPage(), backParameters);
                PageUtilities.DestroyPage(modalPage);
            });
        }

        public Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters)
        {
            return this.RunAsync(async () =>
            {
                Page page = this.Page ?? PageUtilities.GetCurrentPage();
                if (!(page?.Parent is NavigationPage navigationPage))
                    throw new InvalidOperationException("GoBackToRootAsync requires a NavigationPage.");
                NavigationParameters backParameters = PageUtilities.CreateBackParameters(parameters);
                List<Page> removed = navigationPage.Navigation.NavigationStack.Skip(1).Reverse().ToList();
                foreach (Page removedPage in removed)
                    PageUtilities.OnNavigatedFrom(removedPage, backParameters);
                await navigationPage.PopToRootAsync(true);
                PageUtilities.OnNavigatedTo(navigationPage.RootPage, backParameters);
                foreach (Page removedPage in removed)
                    PageUtilities.DestroyPage(removedPage);
            });
        }

        #endregion

        #region Navigate

        public Task<INavigationResult> NavigateAsync(string name) => this.NavigateAsync(name, null, null, true);

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters) => this.NavigateAsync(name, parameters, null, true);

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            return this.RunAsync(async () =>
            {
                bool absolute = name.StartsWith("/", StringComparison.Ordinal);
                var segments = new Queue<string>(name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
                Page current = absolute ? null : this.Page ?? PageUtilities.GetCurrentPage();
                while (segments.Count > 0)
                {
                    current = await this.ProcessSegmentAsync(current, segments, parameters, useModalNavigation, animated, absolute);
                    absolute = false;
                    useModalNavigation = null;
                }
            });
        }

        /// <summary>
        /// Handles the next segment (with its leading "../" and, for a NavigationPage, the root segment after it)
        /// and returns the page that further segments start from.
        /// </summary>
        private async Task<Page> ProcessSegmentAsync(Page current, Queue<string> segments, INavigationParameters parameters, bool? useModalNavigation, bool animated, bool absolute)
        {
            int removeCount = 0;
            while (segments.Count > 0 && segments.Peek() == RemovePageSegment)
            {
                segments.Dequeue();
                removeCount++;
            }
            if (segments.Count == 0)
                throw new ArgumentException("The navigation URI has no page after \"../\".");

            NavigationParameters segmentParameters = CreateSegmentParameters(segments.Dequeue(), parameters, out string pageName);
            Page page = await this.CreatePageAsync(pageName, segmentParameters);
            Page leaf = page;
            NavigationParameters leafParameters = null;
            if (page is NavigationPage navigationPage && segments.Count > 0 && segments.Peek() != RemovePageSegment)
            {
                leafParameters = CreateSegmentParameters(segments.Dequeue(), parameters, out string rootName);
                leaf = await this.CreatePageAsync(rootName, leafParameters);
                await navigationPage.PushAsync(leaf, false);
            }

            var destroyed = new List<Page>();
            if (removeCount > 0)
            {
                if (!(current?.Parent is NavigationPage parent))
                    throw new InvalidOperationException("Navigating with \"../\" requires a page inside a NavigationPage.");
                List<Page> stack = parent.Navigation.NavigationStack.ToList();
                int index = stack.IndexOf(current);
                destroyed.AddRange(stack.Skip(Math.Max(0, index - removeCount + 1)).Take(Math.Min(removeCount, index + 1)));
                await parent.PushAsync(page, animated);
                foreach (Page removedPage in destroyed)
                    parent.Navigation.RemovePage(removedPage);
            }
            else if (current == null)
            {
                Page oldMainPage = Application.Current.MainPage;
                if (oldMainPage != null)
                {
                    while (oldMainPage.Navigation.ModalStack.Count > 0)
                        destroyed.Add(await oldMainPage.Navigation.PopModalAsync(false));
                    destroyed.Add(oldMainPage);
                }
                Application.Current.MainPage = page;
            }
            else
            {
                NavigationPage parent = current as NavigationPage ?? current.Parent as NavigationPage;
                // Only the useModalNavigation argument chooses modal pushing here. A
                // useModalNavigation key in the URI query or in the parameters, which Prism
                // honours, is passed on as an ordinary parameter. A FlyoutPage or MasterDetailPage
                // as the current page also gets no special handling, whereas Prism places the next
                // page in its detail.
                if (useModalNavigation ?? parent == null)
                    await Application.Current.MainPage.Navigation.PushModalAsync(page, animated);
                else if (parent == null)
                    throw new InvalidOperationException("Pushing without modal navigation requires a page inside a NavigationPage.");
                else
                    await parent.PushAsync(page, animated);
            }

            PageUtilities.OnNavigatedFrom(current, segmentParameters);
            PageUtilities.OnNavigatedTo(page, segmentParameters);
            if (leaf != page)
                PageUtilities.OnNavigatedTo(leaf, leafParameters);
            foreach (Page destroyedPage in destroyed)
                PageUtilities.DestroyPage(destroyedPage);
            return leaf;
        }

        private async Task<Page> CreatePageAsync(string name, INavigationParameters parameters)
        {
            if (!this.m_container.IsRegistered(typeof(object), name))
                throw new KeyNotFoundException($"No page is registered for navigation with the name '{name}'.");
            var page = (Page)this.m_container.Resolve(typeof(object), name);
            if (ViewModelLocator.GetAutowireViewModel(page) == null)
                ViewModelLocator.SetAutowireViewModel(page, true);
            // Only the system go-back behavior is attached, and only to a NavigationPage. Prism's
            // page behavior factory also adds other behaviors, such as the page lifecycle-aware
            // one, to every page it creates.
            if (page is NavigationPage navigationPage)
                PageUtilities.AttachSystemGoBackBehavior(navigationPage);
            PageUtilities.InvokeViewAndViewModelAction<IInitialize>(page, i => i.Initialize(parameters));
            await PageUtilities.InvokeViewAndViewModelActionAsync<IInitializeAsync>(page, i => i.InitializeAsync(parameters));
            return page;
        }

        private static NavigationParameters CreateSegmentParameters(string segment, INavigationParameters parameters, out string pageName)
        {
            int query = segment.IndexOf('?');
            pageName = query < 0 ? segment : segment.Substring(0, query);
            var result = new NavigationParameters(query < 0 ? null : segment.Substring(query + 1));
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> entry in parameters)
                    result.Add(entry.Key, entry.Value);
            }
            return result;
        }

        #endregion

        private async Task<INavigationResult> RunAsync(Func<Task> navigation)
        {
            try
            {
                await navigation();
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                return new NavigationResult { Exception = ex };
            }
        }
    }
}
