// Stand-in for Xamarin.Essentials' Connectivity: the network state comes from DeviceState, which the device console sets.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Only None and Internet exist here; Xamarin.Essentials also defines Unknown, Local and
    /// ConstrainedInternet.
    /// </summary>
    public enum NetworkAccess
    {
        None = 1,
        Internet = 4
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            this.NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public static NetworkAccess NetworkAccess => DeviceState.NetworkAccess;

        internal static void OnConnectivityChanged(NetworkAccess access)
        {
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }
}
