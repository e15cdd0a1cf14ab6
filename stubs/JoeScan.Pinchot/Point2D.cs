// Stand-in for the scan-head API (JoeScan.Pinchot): a profile point (X, Y in system units; camera points: X = row * 32, Y = column)
namespace JoeScan.Pinchot;

public readonly record struct Point2D(double X, double Y, int Brightness = 0)
{
    public static readonly Point2D InvalidCoordinate = new(double.MinValue, double.MinValue);

    public double Distance(double x, double y) => Math.Sqrt((X - x) * (X - x) + (Y - y) * (Y - y));
}
