using System.Net.NetworkInformation;

namespace Rennonex
{
    /// <summary>
    /// Follows the connection state while downloads run.
    /// </summary>
    public class NetworkMonitor
    {
        public bool IsActive { get; private set; }

        public bool Connected { get; private set; } = NetworkInterface.GetIsNetworkAvailable();

        // Mono's listener crashes when its handler is removed and added again, so it is added once.
        public NetworkMonitor()
        {
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        }

        public void StartMonitorInternetConnection()
        {
            Connected = NetworkInterface.GetIsNetworkAvailable();
            IsActive = true;
        }

        public void StopMonitorInternetConnection()
        {
            IsActive = false;
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            Connected = e.IsAvailable;
        }
    }
}
