// Stand-in for Xamarin.Essentials' Launcher: the URI is handed to the device console as "browser: URI".
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"browser: {uri.OriginalString}");

            return Task.CompletedTask;
        }
    }
}
