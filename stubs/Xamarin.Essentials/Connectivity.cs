// Stands in for Xamarin.Essentials.Connectivity of the Xamarin.Essentials library: whether the app is
// online. It reports internet access, or none while the setting QUADAFEN_OFFLINE is 1 (read at each
// question).
using System;

namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess =>
            Environment.GetEnvironmentVariable("QUADAFEN_OFFLINE") == "1" ? NetworkAccess.None : NetworkAccess.Internet;

#pragma warning disable CS0067
        /// <summary>
        /// Nothing on this machine reports a change of network, so this is never raised.
        /// </summary>
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
#pragma warning restore CS0067
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        internal ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public enum NetworkAccess
    {
        None,
        Internet
    }
}
