using System;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using ScanSystemBuilder.Events;

namespace ScanSystemBuilder.Networking
{
    /// <summary>
    /// Pings the watched addresses once a second while monitoring
    /// </summary>
    public class IPMonitor : INetworkStatusChecker
    {
        private readonly ConcurrentDictionary<string, IPStatus> status = new();
        private CancellationTokenSource cts;

        public event EventHandler<IPStatusChangedEventArgs> IPStatusChanged;

        public void Watch(string ipAddress) => status.TryAdd(ipAddress, IPStatus.Unknown);

        public bool IsOnline(string ipAddress) => status.TryGetValue(ipAddress, out var s) && s == IPStatus.Success;

        public void StartMonitoring()
        {
            StopMonitoring();
            cts = new CancellationTokenSource();
            var ct = cts.Token;
            Task.Run(async () =>
            {
                using var ping = new Ping();
                while (!ct.IsCancellationRequested)
                {
                    foreach (var address in status.Keys)
                    {
                        IPStatus s;
                        try { s = (await ping.SendPingAsync(address, 500)).Status; }
                        catch (PingException) { s = IPStatus.Unknown; }
                        if (status[address] == s || ct.IsCancellationRequested) continue;
                        status[address] = s;
                        IPStatusChanged?.Invoke(this, new IPStatusChangedEventArgs(address, s));
                    }
                    await Task.Delay(1000, ct).ContinueWith(_ => { });
                }
            });
        }

        public void StopMonitoring() => cts?.Cancel();
    }
}
