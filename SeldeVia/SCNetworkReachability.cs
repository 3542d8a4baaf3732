using System;
using System.Net.NetworkInformation;
using Serilog;

namespace SeldeVia
{
    /// <summary>
    /// Watches whether this computer has a network. NetworkConnectChange is raised, with this
    /// object as sender, each time the answer of NetworkIsConnected changes.
    /// </summary>
    public class SCNetworkReachability
    {
        private static readonly Lazy<SCNetworkReachability> _shares = new Lazy<SCNetworkReachability>(() => new SCNetworkReachability());

        public static SCNetworkReachability Shares => _shares.Value;

        private readonly object _lock = new object();
        private bool _isConnected;

        public event EventHandler NetworkConnectChange;

        private SCNetworkReachability()
        {
            _isConnected = check();
            NetworkChange.NetworkAvailabilityChanged += (sender, e) => update();
            NetworkChange.NetworkAddressChanged += (sender, e) => update();
        }

        public bool NetworkIsConnected
        {
            get
            {
                lock (_lock)
                {
                    return _isConnected;
                }
            }
        }

        private void update()
        {
            bool connected = check();
            lock (_lock)
            {
                if (connected == _isConnected)
                {
                    return;
                }
                _isConnected = connected;
            }
            Log.Information("SCNetworkReachability -> connected: {0}", connected);
            try
            {
                NetworkConnectChange?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SCNetworkReachability.NetworkConnectChange");
            }
        }

        // A network other than loopback, or a proxy on this computer that requests to the servers go through.
        private static bool check()
        {
            try
            {
                return NetworkInterface.GetIsNetworkAvailable()
                    || System.Net.Http.HttpClient.DefaultProxy.GetProxy(new Uri(AirUrl.Instance.UrlCheckDomain))?.IsLoopback == true;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SCNetworkReachability.check");
                return false;
            }
        }
    }
}
