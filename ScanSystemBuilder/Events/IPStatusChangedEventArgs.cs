/*
 * Event data pairing an address string with the System.Net.NetworkInformation IPStatus reported
 * for it.
 */
using System;

namespace ScanSystemBuilder.Events
{
    public class IPStatusChangedEventArgs : EventArgs
    {
        public string IPAddress { get; }
        public System.Net.NetworkInformation.IPStatus Status { get; }
        public IPStatusChangedEventArgs(string ipAddress, System.Net.NetworkInformation.IPStatus status)
        {
            IPAddress = ipAddress;
            Status = status;
        }
    }
}
