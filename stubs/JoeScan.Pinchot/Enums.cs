// Stand-in for the scan-head API (JoeScan.Pinchot): enums
using System.ComponentModel;

namespace JoeScan.Pinchot;

public enum Camera
{
    [Description("None")] NONE = 0,
    [Description("None")] None = 0,
    [Description("Camera A")] C1 = 1,
    [Description("Camera A")] A = 1,
    [Description("Camera A")] CameraA = 1,
    [Description("Camera B")] C2 = 2,
    [Description("Camera B")] B = 2
}

public enum Laser
{
    [Description("None")] NONE = 0,
    [Description("Laser 1")] L1 = 1,
    [Description("Laser 2")] L2 = 2,
    [Description("Laser 3")] L3 = 3,
    [Description("Laser 4")] L4 = 4,
    [Description("Laser 5")] L5 = 5,
    [Description("Laser 6")] L6 = 6,
    [Description("Laser 7")] L7 = 7,
    [Description("Laser 8")] L8 = 8
}

public enum ScanSystemUnits
{
    [Description("unknown")] Unknown = 0,
    [Description("in")] Inches = 1,
    [Description("in")] INCHES = 1,
    [Description("mm")] MILLIMETERS = 2
}

public enum ProductType { UNKNOWN, JS50WX, JS50WSC, JS50MX, JS50X6B20, JS50X6B30, JS50Z820, JS50Z830 }

public enum Encoder { Main }

public enum DataFormat { XYBrightnessFull }

[Flags]
public enum ProfileFlags { None = 0 }

public enum ScanHeadOrientation { CABLE_DOWNSTREAM, SENSOR_DOWNSTREAM }

[Flags]
public enum EncoderFlags { None = 0, SYNC_INPUT_HIGH = 1 }

public enum ScanningMode { Profile, Frame }

public enum SubpixelDataFormat { AllSubpixelData }
