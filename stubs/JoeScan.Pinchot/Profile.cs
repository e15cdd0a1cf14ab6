// Stand-in for the scan-head API (JoeScan.Pinchot): profiles and frames
namespace JoeScan.Pinchot;

public interface IProfile
{
    uint ScanHeadID { get; }
    Camera Camera { get; }
    Laser Laser { get; }
    ulong TimestampNs { get; }
    IDictionary<Encoder, long> EncoderValues { get; }
    ushort LaserOnTimeUs { get; }
    uint ValidPointCount { get; }
    uint SequenceNumber { get; }
    IEnumerable<Point2D> GetValidXYPoints();
}

public class Profile : IProfile
{
    internal Point2D[] Points;
    public uint ScanHeadID { get; internal init; }
    public Camera Camera { get; internal init; }
    public Laser Laser { get; internal init; }
    public ulong TimestampNs { get; internal init; }
    public IDictionary<Encoder, long> EncoderValues { get; internal init; }
    public ushort LaserOnTimeUs { get; internal init; }
    public uint ValidPointCount => (uint)Points.Length;
    public uint SequenceNumber { get; internal init; }
    public Point2D[] CameraCoordinates { get; internal init; }
    /// <summary>
    /// This stub returns Points as stored, with no filtering; the library's profile returns only
    /// its valid points from this method.
    /// </summary>
    public IEnumerable<Point2D> GetValidXYPoints() => Points;
}

public class Frame
{
    private readonly IProfile[] profiles;
    internal Frame(uint sequenceNumber, IProfile[] profiles) { SequenceNumber = sequenceNumber; this.profiles = profiles; }
    public uint SequenceNumber { get; }
    public int Count => profiles.Length;
    public IProfile this[int index] => profiles[index];
}
