// Stand-in for the scan-head API (JoeScan.Pinchot): a scan head, simulated from <serial>.json in PINCHOT_SIMULATED_HEADS
using System.Text.Json;

namespace JoeScan.Pinchot;

public class ScanHead
{
    private record Alignment(double RollDeg, double ShiftX, double ShiftY, bool Mirror);

    private readonly ScanSystem system;
    private readonly ScanHeadSpecification spec;
    private readonly Dictionary<(Camera, Laser), Alignment> alignments = new();
    private readonly Dictionary<(Camera, Laser), ScanWindow> windows = new();
    private readonly Dictionary<(Camera, Laser), ExclusionMask> masks = new();
    private Dictionary<(Camera, Laser), Point2D[]> points;
    internal ScanHeadConfiguration Configuration = new();
    internal long NextProfile;

    internal ScanHead(ScanSystem system, uint serialNumber, uint id, ProductType productType)
    {
        this.system = system;
        SerialNumber = serialNumber;
        ID = id;
        spec = ScanHeadSpecification.Get(productType);
    }

    public uint ID { get; }
    internal uint SerialNumber { get; }
    internal bool IsConnected => points != null;

    internal static string Folder => Environment.GetEnvironmentVariable("PINCHOT_SIMULATED_HEADS");
    internal static string HeadFile(uint serial) => string.IsNullOrEmpty(Folder) ? null : Path.Combine(Folder, serial + ".json");

    /// <summary>
    /// Restarts nothing in this stub: it only throws when the head's simulated JSON file is
    /// missing.
    /// </summary>
    public static void Reboot(uint serialNumber)
    {
        if (!File.Exists(HeadFile(serialNumber))) throw new InvalidOperationException($"Scan head {serialNumber} not found");
    }

    internal (Camera, Laser) Key(Camera camera) => (camera, Laser.L1);
    internal (Camera, Laser) Key(Laser laser) => (spec.CameraOf(laser), laser);

    private IEnumerable<(Camera, Laser)> Elements => spec.IsLaserDriven
        ? Enumerable.Range(1, (int)spec.NumberOfLasers).Select(i => Key((Laser)i))
        : Enumerable.Range(1, (int)spec.NumberOfCameras).Select(i => Key((Camera)i));

    /// <summary>
    /// Connects by reading the head's JSON file from the folder named in PINCHOT_SIMULATED_HEADS,
    /// not over the network; a missing file gives false instead of an exception.
    /// </summary>
    internal bool Connect()
    {
        var file = HeadFile(SerialNumber);
        if (!File.Exists(file)) return false;
        using var doc = JsonDocument.Parse(File.ReadAllText(file));
        points = doc.RootElement.GetProperty("Profiles").EnumerateObject().ToDictionary(
            e => spec.IsLaserDriven ? Key(Enum.Parse<Laser>(e.Name)) : Key(Enum.Parse<Camera>(e.Name)),
            e => e.Value.EnumerateArray().Select(p => new Point2D(p[0].GetDouble(), p[1].GetDouble(), (int)p[2].GetDouble())).ToArray());
        return true;
    }

    internal void Disconnect() => points = null;

    public void SetAlignment(Camera camera, double rollDeg, double shiftX, double shiftY, ScanHeadOrientation orientation) =>
        alignments[Key(camera)] = new(rollDeg, shiftX, shiftY, orientation == ScanHeadOrientation.CABLE_DOWNSTREAM);

    public void SetAlignment(Laser laser, double rollDeg, double shiftX, double shiftY, ScanHeadOrientation orientation) =>
        alignments[Key(laser)] = new(rollDeg, shiftX, shiftY, orientation == ScanHeadOrientation.CABLE_DOWNSTREAM);

    public void SetWindow(Camera camera, ScanWindow window) => windows[Key(camera)] = window;
    public void SetWindow(Laser laser, ScanWindow window) => windows[Key(laser)] = window;

    public void SetWindow(ScanWindow window)
    {
        foreach (var key in Elements) windows[key] = window;
    }

    public ExclusionMask CreateExclusionMask() => new();
    public void SetExclusionMask(Camera camera, ExclusionMask mask) => masks[Key(camera)] = mask;
    public void SetExclusionMask(Laser laser, ExclusionMask mask) => masks[Key(laser)] = mask;

    public void Configure(ScanHeadConfiguration configuration) => Configuration = configuration;

    public IProfile GetDiagnosticProfile(Camera camera) => Diagnostic(Key(camera));
    public IProfile GetDiagnosticProfile(Laser laser) => Diagnostic(Key(laser));

    private IProfile Diagnostic((Camera, Laser) key)
    {
        var profile = MakeProfile(key, 0, 0, 0);
        return profile.ValidPointCount == 0 ? null : profile;
    }

    /// <summary>
    /// Profiles are built on request from the file's points and paced by the scan period, rather
    /// than received from a head that streams them.
    /// </summary>
    public bool TryTakeNextProfile(out IProfile profile, TimeSpan timeout, CancellationToken token)
    {
        profile = system.TakeProfile(this, timeout, token);
        return profile != null;
    }

    // linear map of head coordinates (x -30..30, y 0..60 inches; mm x25.4) onto the 1456x1088 sensor: (column, row)
    private (int, double)? ToSensor(Point2D p)
    {
        var scale = system.Units == ScanSystemUnits.MILLIMETERS ? 25.4 : 1;
        var col = (int)Math.Round((p.X / scale + 30) / 60 * (ExclusionMask.Width - 1));
        var row = p.Y / scale / 60 * (ExclusionMask.Height - 1);
        if (col < 0 || col >= ExclusionMask.Width || row < 0 || row > ExclusionMask.Height - 1) return null;
        return (col, row);
    }

    internal Profile MakeProfile((Camera, Laser) key, uint sequence, ulong timestampNs, long encoder)
    {
        if (!IsConnected) throw new InvalidOperationException($"Scan head {SerialNumber} is not connected");
        var raw = points.GetValueOrDefault(key) ?? [];
        var a = alignments.GetValueOrDefault(key) ?? new Alignment(0, 0, 0, false);
        var window = windows.GetValueOrDefault(key);
        var mask = masks.GetValueOrDefault(key);
        var (sin, cos) = Math.SinCos(a.RollDeg * Math.PI / 180);
        var camera = new Point2D[raw.Length];
        var xy = new List<Point2D>();
        for (var i = 0; i < raw.Length; i++)
        {
            var p = raw[i];
            var x = a.Mirror ? -p.X : p.X;
            var q = new Point2D(x * cos - p.Y * sin + a.ShiftX, x * sin + p.Y * cos + a.ShiftY, p.Brightness);
            var s = ToSensor(p);
            var ok = s != null && mask?.IsSet(s.Value.Item1, (int)Math.Round(s.Value.Item2)) != true && window?.Contains(q) != false;
            camera[i] = ok ? new Point2D(s.Value.Item2 * 32, s.Value.Item1, p.Brightness) : Point2D.InvalidCoordinate;
            if (ok) xy.Add(q);
        }
        return new Profile
        {
            ScanHeadID = ID, Camera = key.Item1, Laser = key.Item2, SequenceNumber = sequence, TimestampNs = timestampNs,
            EncoderValues = new Dictionary<Encoder, long> { { Encoder.Main, encoder } },
            LaserOnTimeUs = (ushort)Configuration.DefaultLaserOnTimeUs, Points = xy.ToArray(), CameraCoordinates = camera
        };
    }

    // background brightness follows the exposure; pixel low bit: 1 = free, 0 = masked; peaks from the element's profile
    public CameraImage GetDiagnosticCameraImage(Camera camera, uint exposureUs, Laser laser, uint laserOnUs)
    {
        // The image is synthesized, not read from a sensor: a 64-pixel checkerboard scaled by
        // exposure and capped at 255, a 255 pixel at each peak's row, and the low bit marking
        // masked pixels.
        const int w = ExclusionMask.Width, h = ExclusionMask.Height;
        var mask = masks.GetValueOrDefault((camera, laser));
        var data = new byte[w * h];
        var peaks = new PeakData?[w];
        if (laserOnUs > 0)
            foreach (var p in MakeProfile((camera, laser), 0, 0, 0).CameraCoordinates.Where(q => q != Point2D.InvalidCoordinate))
                peaks[(int)p.Y] = new PeakData { Subpixel = (int)p.X, Brightness = Math.Max(1, p.Brightness) };
        for (var row = 0; row < h; row++)
            for (var col = 0; col < w; col++)
            {
                var v = (int)Math.Min(255, exposureUs * (60 + 60 * ((col / 64 + row / 64) % 2)) / 1000);
                if (peaks[col] is { } pk && (int)Math.Round(pk.Subpixel / 32.0) == row) v = 255;
                data[row * w + col] = (byte)(mask?.IsSet(col, row) == true ? v & ~1 : v | 1);
            }
        return new CameraImage { Width = w, Height = h, Data = data, Peaks = peaks };
    }
}
