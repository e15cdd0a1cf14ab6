// Stand-in for the scan-head API (JoeScan.Pinchot): ScanSync receiver, reporting the unit named in scansync.json
using System.Diagnostics;
using System.Text.Json;

namespace JoeScan.Pinchot;

public class ScanSyncData
{
    public uint SerialNumber { get; init; }
    public ulong LastTimestampNs { get; init; }
    public long EncoderValue { get; init; }
    public EncoderFlags Flags { get; init; }
}

public class ScanSyncUpdateEvent : EventArgs
{
    public ScanSyncUpdateEvent(ScanSyncData data) => Data = data;
    public ScanSyncData Data { get; }
}

// raises ScanSyncUpdate twice a second while scansync.json ({"SerialNumber": 1234, "SyncInputHigh": true}) exists; encoder: 1000 counts/s
public class ScanSyncReceiver : IDisposable
{
    private readonly long start = Stopwatch.GetTimestamp();
    private readonly Timer timer;

    /// <summary>
    /// Polls scansync.json in the simulated-heads folder every 500 ms instead of listening for
    /// ScanSync network packets.
    /// </summary>
    public ScanSyncReceiver() => timer = new Timer(_ => Tick(), null, 500, 500);

    public event EventHandler<ScanSyncUpdateEvent> ScanSyncUpdate;

    private void Tick()
    {
        var file = string.IsNullOrEmpty(ScanHead.Folder) ? null : Path.Combine(ScanHead.Folder, "scansync.json");
        if (!File.Exists(file)) return;
        using var doc = JsonDocument.Parse(File.ReadAllText(file));
        var elapsed = Stopwatch.GetElapsedTime(start);
        ScanSyncUpdate?.Invoke(this, new ScanSyncUpdateEvent(new ScanSyncData
        {
            SerialNumber = doc.RootElement.GetProperty("SerialNumber").GetUInt32(),
            LastTimestampNs = (ulong)elapsed.Ticks * 100,
            EncoderValue = (long)elapsed.TotalMilliseconds,
            Flags = doc.RootElement.TryGetProperty("SyncInputHigh", out var high) && high.GetBoolean() ? EncoderFlags.SYNC_INPUT_HIGH : EncoderFlags.None
        }));
    }

    public void Dispose() => timer.Dispose();
}
