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

        public void StartMonitorInternetConnection()
        {
            Connected = NetworkInterface.GetIsNetworkAvailable();
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
            IsActive = true;
        }

        public void StopMonitorInternetConnection()
        {
            NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
            IsActive = false;
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            Connected = e.IsAvailable;
        }
    }
}
