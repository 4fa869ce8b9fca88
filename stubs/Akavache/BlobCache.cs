// Stand-in for Akavache.Core's BlobCache: the static entry point that names the app's caches.
using System;
using System.IO;
using Akavache.Sqlite3;

namespace Akavache
{
    /// <summary>
    /// Holds the persistent user-account cache, kept in
    /// $XDG_DATA_HOME/ApplicationName (default ~/.local/share/ApplicationName).
    /// </summary>
    public static class BlobCache
    {
        #region Fields

        private static IBlobCache m_userAccount;

        #endregion

        #region Properties

        /// <summary>
        /// The name the cache folder is derived from; set before <see cref="EnsureInitialized"/>.
        /// </summary>
        public static string ApplicationName { get; set; } = "MelvaDex.VelvaRex";

        /// <summary>
        /// The persistent cache for the user's data; created on first use.
        /// </summary>
        public static IBlobCache UserAccount
        {
            get
            {
                if (m_userAccount == null)
                {
                    EnsureInitialized();
                }

                return m_userAccount;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// (Re)opens the user-account cache in the folder derived from the environment and
        /// <see cref="ApplicationName"/> as they are now.
        /// </summary>
        public static void EnsureInitialized()
        {
            var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

            if (string.IsNullOrEmpty(dataHome))
            {
                dataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
            }

            m_userAccount = new SQLitePersistentBlobCache(Path.Combine(dataHome, ApplicationName, "userblobs"));
        }

        #endregion
    }
}
