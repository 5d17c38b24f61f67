// Stand-in for Xam.Plugin.Connectivity (Plugin.Connectivity): reports the machine's real network
// state.
using System.Net.NetworkInformation;

namespace Plugin.Connectivity.Abstractions
{
    /// <summary>
    /// Offers only IsConnected; the plugin also raises ConnectivityChanged and checks reachability.
    /// </summary>
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static Abstractions.IConnectivity Current { get; } = new NetworkConnectivity();
    }

    internal class NetworkConnectivity : Abstractions.IConnectivity
    {
        public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();
    }
}
