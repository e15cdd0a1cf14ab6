// Stand-in for the scan-head API (JoeScan.Pinchot): scan window (polygon in aligned system coordinates)
namespace JoeScan.Pinchot;

public class ScanWindow
{
    private readonly Point2D[] vertices;
    private ScanWindow(Point2D[] vertices) => this.vertices = vertices;

    public static ScanWindow CreateScanWindowPolygonal(IEnumerable<Point2D> vertices) => new(vertices.ToArray());
    public static ScanWindow CreateScanWindowUnconstrained() => new(null);

    internal bool Contains(Point2D p)
    {
        if (vertices == null) return true;
        var inside = false;
        for (int i = 0, j = vertices.Length - 1; i < vertices.Length; j = i++)
        {
            var a = vertices[i];
            var b = vertices[j];
            if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X) inside = !inside;
        }
        return inside;
    }
}
