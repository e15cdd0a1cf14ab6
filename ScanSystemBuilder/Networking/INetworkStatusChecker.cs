using System;
using ScanSystemBuilder.Events;

namespace ScanSystemBuilder.Networking
{
    /// <summary>
    /// Tells whether the watched addresses answer on the network
    /// </summary>
    public interface INetworkStatusChecker
    {
        event EventHandler<IPStatusChangedEventArgs> IPStatusChanged;
        void StartMonitoring();
        void StopMonitoring();
        void Watch(string ipAddress);
        bool IsOnline(string ipAddress);
    }
}
