// Stand-in for the scan-head API (JoeScan.Pinchot): exposure configuration of a head, with factory defaults
namespace JoeScan.Pinchot;

public class ScanHeadConfiguration
{
    public uint MinLaserOnTimeUs { get; set; } = 100;
    public uint DefaultLaserOnTimeUs { get; set; } = 500;
    public uint MaxLaserOnTimeUs { get; set; } = 1000;
    public uint LaserDetectionThreshold { get; set; } = 120;
    public uint SaturationThreshold { get; set; } = 800;
    public uint SaturationPercentage { get; set; } = 30;
}
