// Stand-in for Xamarin.Essentials (not the real library): the device's network state. The app's servers run on
// this machine, so the device has Internet unless SELSAVIA_OFFLINE is set (1/true) or a test calls SetNetworkAccess.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        private static NetworkAccess _access = IsOfflineSetting() ? NetworkAccess.None : NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public static NetworkAccess NetworkAccess => _access;

        // The device's network switch: raises ConnectivityChanged when the state changes.
        public static void SetNetworkAccess(NetworkAccess access)
        {
            if (_access == access)
            {
                return;
            }
            _access = access;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }

        private static bool IsOfflineSetting()
        {
            var value = Environment.GetEnvironmentVariable("SELSAVIA_OFFLINE");
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
