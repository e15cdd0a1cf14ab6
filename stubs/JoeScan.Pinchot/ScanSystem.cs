// Stand-in for the scan-head API (JoeScan.Pinchot): a system of scan heads with a phase table; scanning replays the heads' profiles
using System.Diagnostics;

namespace JoeScan.Pinchot;

public class ScanSystem : IDisposable
{
    private readonly List<ScanHead> heads = new();
    private readonly List<List<(ScanHead Head, (Camera, Laser) Key)>> phases = new();
    private List<(ScanHead Head, (Camera, Laser) Key)> order = new();
    private long start;
    private uint period;
    private long nextFrame;

    public ScanSystem(ScanSystemUnits units) => Units = units;

    internal ScanSystemUnits Units { get; }
    public IReadOnlyList<ScanHead> ScanHeads => heads;
    public bool IsConnected { get; private set; }
    public bool IsScanning { get; private set; }

    public ScanHead CreateScanHead(uint serialNumber, uint id, ProductType productType)
    {
        var head = new ScanHead(this, serialNumber, id, productType);
        heads.Add(head);
        return head;
    }

    public ScanHead GetScanHeadByID(uint id) => heads.First(h => h.ID == id);

    /// <summary>
    /// Marks the system connected and returns the heads whose simulated file is missing, without
    /// any network connection.
    /// </summary>
    public List<ScanHead> Connect(TimeSpan timeout)
    {
        IsConnected = true;
        return heads.Where(h => !h.Connect()).ToList();
    }

    public void Disconnect()
    {
        StopScanning();
        heads.ForEach(h => h.Disconnect());
        IsConnected = false;
    }

    public void Dispose() => Disconnect();

    public void AddPhase() => phases.Add(new());
    public void AddPhaseElement(uint id, Camera camera) => phases[^1].Add((GetScanHeadByID(id), GetScanHeadByID(id).Key(camera)));
    public void AddPhaseElement(uint id, Laser laser) => phases[^1].Add((GetScanHeadByID(id), GetScanHeadByID(id).Key(laser)));

    // sum over phases of each phase's longest laser-on time
    public uint GetMinScanPeriod() => (uint)phases.Sum(p => p.Select(e => (long)e.Head.Configuration.MaxLaserOnTimeUs).DefaultIfEmpty().Max());

    /// <summary>
    /// format and mode are ignored: every profile carries the same full X, Y and brightness points.
    /// </summary>
    public void StartScanning(uint periodUs, DataFormat format, ScanningMode mode) => Start(periodUs);
    public void StartScanningSubpixel(uint periodUs, SubpixelDataFormat format) => Start(periodUs);

    private void Start(uint periodUs)
    {
        if (!IsConnected) throw new InvalidOperationException("Scan system is not connected");
        if (phases.Count == 0) throw new InvalidOperationException("Phase table is empty");
        order = phases.SelectMany(p => p).Where(e => e.Head.IsConnected).ToList();
        heads.ForEach(h => h.NextProfile = 0);
        nextFrame = 0;
        period = periodUs;
        start = Stopwatch.GetTimestamp();
        IsScanning = true;
    }

    public void StopScanning() => IsScanning = false;

    // waits until scan period n has begun; false when the timeout ends first
    private bool WaitForPeriod(long n, TimeSpan timeout, CancellationToken token)
    {
        var due = TimeSpan.FromMicroseconds((double)n * period) - Stopwatch.GetElapsedTime(start);
        var wait = timeout != Timeout.InfiniteTimeSpan && due > timeout ? timeout : due;
        if (wait > TimeSpan.Zero) token.WaitHandle.WaitOne(wait);
        token.ThrowIfCancellationRequested();
        return wait == due || due <= TimeSpan.Zero;
    }

    private Profile Replay(ScanHead head, (Camera, Laser) key, long n) =>
        head.MakeProfile(key, (uint)(n + 1), (ulong)(n * period * 1000), n * 100);

    /// <summary>
    /// Each call replays this head's next phase element; with two elements, calls 0 and 1 both fall
    /// in period 0 and call 2 waits for period 1.
    /// </summary>
    internal IProfile TakeProfile(ScanHead head, TimeSpan timeout, CancellationToken token)
    {
        var mine = order.Where(e => e.Head == head).ToList();
        if (!IsScanning || mine.Count == 0) return null;
        var n = head.NextProfile / mine.Count;
        if (!WaitForPeriod(n, timeout, token)) return null;
        return Replay(head, mine[(int)(head.NextProfile++ % mine.Count)].Key, n);
    }

    public Frame TakeFrame(CancellationToken token)
    {
        if (!IsScanning) throw new InvalidOperationException("Scan system is not scanning");
        var n = nextFrame++;
        WaitForPeriod(n, Timeout.InfiniteTimeSpan, token);
        return new Frame((uint)(n + 1), order.Select(e => (IProfile)Replay(e.Head, e.Key, n)).ToArray());
    }
}
