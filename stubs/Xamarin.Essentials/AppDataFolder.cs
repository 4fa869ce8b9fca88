// Stand-in for the app's private storage on the phone: $XDG_DATA_HOME/MelvaDex.VelvaRex (default ~/.local/share/...).
using System;
using System.IO;

namespace Xamarin.Essentials
{
    internal static class AppDataFolder
    {
        /// <summary>
        /// The path of <paramref name="fileName"/> in the app-data folder, read from the environment on every call.
        /// </summary>
        internal static string PathOf(string fileName)
        {
            var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

            if (string.IsNullOrEmpty(dataHome))
            {
                dataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
            }

            return Path.Combine(dataHome, "MelvaDex.VelvaRex", fileName);
        }
    }
}
