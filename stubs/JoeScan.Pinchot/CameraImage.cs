// Stand-in for the scan-head API (JoeScan.Pinchot): a diagnostic camera image with its laser peaks
namespace JoeScan.Pinchot;

public struct PeakData
{
    public int Subpixel { get; init; }
    public int Brightness { get; init; }
}

public class CameraImage
{
    internal PeakData?[] Peaks;
    public uint Width { get; internal init; }
    public uint Height { get; internal init; }
    public byte[] Data { get; internal init; }
    public int PeaksLength => Peaks.Length;
    public PeakData? GetPeak(int column) => Peaks[column];
}
