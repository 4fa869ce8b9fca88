// Stand-in for Xamarin.Essentials' Browser: the page is handed to the device console as "browser: URL".
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            return OpenAsync(new Uri(uri), launchMode);
        }

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            return OpenAsync(uri, new BrowserLaunchOptions { LaunchMode = launchMode });
        }

        /// <summary>
        /// Opens <paramref name="uri"/>; true once the browser has it.
        /// </summary>
        public static Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            Console.WriteLine($"browser: {uri.OriginalString}");

            return Task.FromResult(true);
        }
    }
}
