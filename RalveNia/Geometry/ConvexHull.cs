using System.Collections.Generic;
using System.Linq;
using OxyPlot;

namespace RalveNia.Geometry
{
    /// <summary>
    /// Convex hull by Andrew's monotone chain; the points come back counter-clockwise, in polygon order.
    /// </summary>
    public static class ConvexHull
    {
        public static List<DataPoint> GetConvexHull(IEnumerable<DataPoint> points)
        {
            var pts = points.Distinct().OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            if (pts.Count < 3)
            {
                return pts;
            }

            var hull = new List<DataPoint>();
            // Lower chain left to right, then upper chain right to left; each drops points that
            // do not make a left turn.
            for (var pass = 0; pass < 2; pass++)
            {
                var start = hull.Count;
                foreach (var p in pts)
                {
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0)
                    {
                        hull.RemoveAt(hull.Count - 1);
                    }

                    hull.Add(p);
                }

                hull.RemoveAt(hull.Count - 1);
                pts.Reverse();
            }

            return hull;
        }

        private static double Cross(DataPoint o, DataPoint a, DataPoint b)
        {
            return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        }
    }
}
