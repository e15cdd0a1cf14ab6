// Stand-in for the scan-head API (JoeScan.Pinchot): product facts of each ProductType
namespace JoeScan.Pinchot;

public class ScanHeadSpecification
{
    public bool IsLaserDriven { get; private init; }
    public uint NumberOfCameras { get; private init; }
    public uint NumberOfLasers { get; private init; }
    public uint MinLaserOnTimeUs => 15;
    public uint MaxLaserOnTimeUs => 2000;
    public uint MinCameraExposureUs => 15;
    public uint MaxCameraExposureUs => 10000;

    public static ScanHeadSpecification Get(ProductType product) => product switch
    {
        ProductType.JS50WX => new() { NumberOfCameras = 2, NumberOfLasers = 1 },
        ProductType.JS50X6B20 or ProductType.JS50X6B30 => new() { IsLaserDriven = true, NumberOfCameras = 2, NumberOfLasers = 6 },
        ProductType.JS50Z820 or ProductType.JS50Z830 => new() { IsLaserDriven = true, NumberOfCameras = 2, NumberOfLasers = 8 },
        _ => new() { NumberOfCameras = 1, NumberOfLasers = 1 }
    };

    // laser-driven heads: the first half of the lasers is seen by camera A, the rest by camera B
    public Camera CameraOf(Laser laser) => (uint)laser <= NumberOfLasers / 2 || !IsLaserDriven ? Camera.A : Camera.B;
}
