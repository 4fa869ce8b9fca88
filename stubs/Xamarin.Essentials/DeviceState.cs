// Host hook (no Xamarin.Essentials counterpart): the device console's switch for the phone's network.
namespace Xamarin.Essentials
{
    /// <summary>
    /// The state of this stand-in phone that the host changes.
    /// </summary>
    public static class DeviceState
    {
        private static NetworkAccess m_networkAccess = NetworkAccess.Internet;

        /// <summary>
        /// What <see cref="Connectivity.NetworkAccess"/> reports (Internet at start). A change
        /// raises <see cref="Connectivity.ConnectivityChanged"/> on the setting thread, so the
        /// host sets it on the UI thread.
        /// </summary>
        public static NetworkAccess NetworkAccess
        {
            get => m_networkAccess;
            set
            {
                if (m_networkAccess != value)
                {
                    m_networkAccess = value;
                    Connectivity.OnConnectivityChanged(value);
                }
            }
        }
    }
}
