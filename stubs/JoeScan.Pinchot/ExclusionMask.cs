// Stand-in for the scan-head API (JoeScan.Pinchot): exclusion mask of sensor pixels
namespace JoeScan.Pinchot;

public class ExclusionMask
{
    internal const int Width = 1456;
    internal const int Height = 1088;
    private readonly bool[] pixels = new bool[Width * Height];

    internal ExclusionMask() { }

    public void SetRect(int left, int top, int width, int height)
    {
        for (var y = Math.Max(top, 0); y < Math.Min(top + height, Height); y++)
            for (var x = Math.Max(left, 0); x < Math.Min(left + width, Width); x++)
                pixels[y * Width + x] = true;
    }

    internal bool IsSet(int column, int row) => pixels[row * Width + column];
}
