// Stand-in for Microsoft.AppCenter's AppCenter: SDK start-up and the install id, logged to stderr.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public enum LogLevel
    {
        Verbose
    }

    public static class AppCenter
    {
        #region Fields

        private static readonly object m_gate = new object();
        private static LogLevel m_logLevel;
        private static bool m_isStarted;

        #endregion

        #region Properties

        public static LogLevel LogLevel
        {
            get => m_logLevel;
            set
            {
                m_logLevel = value;
                Log($"appcenter: log level {value}");
            }
        }

        #endregion

        #region Methods

        public static void Start(string appSecret, params Type[] services)
        {
            m_isStarted = true;
            Log($"appcenter: start {string.Join(", ", services.Select(s => s.Name))}");
        }

        /// <summary>
        /// This install's id, kept in the file installid in the app-data folder (created on first
        /// call); null until <see cref="Start"/> has configured the SDK.
        /// </summary>
        public static Task<Guid?> GetInstallIdAsync()
        {
            if (!m_isStarted)
            {
                return Task.FromResult<Guid?>(null);
            }

            var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

            if (string.IsNullOrEmpty(dataHome))
            {
                dataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
            }

            var path = Path.Combine(dataHome, "MelvaDex.VelvaRex", "installid");

            lock (m_gate)
            {
                if (!File.Exists(path) || !Guid.TryParse(File.ReadAllText(path), out var installId))
                {
                    installId = Guid.NewGuid();
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, installId.ToString());
                }

                return Task.FromResult<Guid?>(installId);
            }
        }

        /// <summary>
        /// Writes <paramref name="line"/> to stderr as exactly one line.
        /// </summary>
        internal static void Log(string line)
        {
            Console.Error.WriteLine(line.Replace("\r", string.Empty).Replace('\n', ' '));
        }

        #endregion
    }
}
