// Part of the host: the phone's network. While the setting QUADAFEN_OFFLINE is 1 the phone has
// none: every HTTP request of the process (the app's API client, its web views) fails to connect,
// as on a phone without network. `network off|on` switches it while the app runs and tells the
// app, as Android's connectivity broadcast does (Connectivity.ConnectivityChanged).
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using Xamarin.Essentials;

namespace QuadaFen.Host
{
    public sealed class Network : IWebProxy
    {
        /// <summary>A loopback port nothing listens on: a request sent there finds no network.</summary>
        static readonly Uri Nowhere = new Uri("http://127.0.0.1:9/");

        public static bool IsOff => Environment.GetEnvironmentVariable("QUADAFEN_OFFLINE") == "1";

        /// <summary>Every HttpClient of the process (they all take the default proxy) goes through the phone's network.</summary>
        public static void Start() => HttpClient.DefaultProxy = new Network();

        /// <summary>The network goes off or comes back; the app hears of it on the main thread.</summary>
        public static void Switch(bool on)
        {
            Environment.SetEnvironmentVariable("QUADAFEN_OFFLINE", on ? null : "1");
            var access = on ? NetworkAccess.Internet : NetworkAccess.None;
            var args = (ConnectivityChangedEventArgs)Activator.CreateInstance(typeof(ConnectivityChangedEventArgs),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { access }, null);
            var changed = (EventHandler<ConnectivityChangedEventArgs>)typeof(Connectivity)
                .GetField(nameof(Connectivity.ConnectivityChanged), BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            changed?.Invoke(null, args);
        }

        public ICredentials Credentials { get; set; }

        public Uri GetProxy(Uri destination) => Nowhere;

        public bool IsBypassed(Uri host) => !IsOff;
    }
}
