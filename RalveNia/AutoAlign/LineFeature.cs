/*
 * A line-segment feature that scores a point by its perpendicular distance to the line, counting
 * only points near the segment. It also reports its bounding box and scaled copies.
 */
using JoeScan.Pinchot;
using System;

namespace RalveNia.AutoAlign
{
    public class LineFeature : IAlignmentFeature
    {
        public string Type { get => "LineFeature"; }

        public double X1 { get => x1; }

        public double Y1 { get => y1; }

        public double X2 { get => x2; }

        public double Y2 { get => y2; }
        
        private double x1, y1, x2, y2, lengthSquared;

        /// <summary>
        /// Default constructor for LineFeature
        /// </summary>
        /// <param name="X1"></param>
        /// <param name="Y1"></param>
        /// <param name="X2"></param>
        /// <param name="Y2"></param>
        public LineFeature(double X1, double Y1, double X2, double Y2)
        {
            x1 = X1;
            y1 = Y1;
            x2 = X2;
            y2 = Y2;
            lengthSquared = (X1 - x2) * (X1 - x2) + (y1 - y2) * (y1 - y2);
        }

        public double AlignmentError(Point2D pt)
        {
            // A point counts only if it is closer than the segment's length to both ends;
            // otherwise the result is MaxValue, which never passes the threshold. For (0, 0)-(10,
            // 0), point (5, 0.3) gives 0.3 and point (12, 0) is rejected. A zero-length segment
            // rejects every point, so the division below never sees zero.
            if (((x1 - pt.X) * (x1 - pt.X)+ (y1 - pt.Y) * (y1 - pt.Y)) < lengthSquared && ((x2 - pt.X) * (x2 - pt.X) + (y2 - pt.Y) * (y2 - pt.Y)) < lengthSquared)
            {
                return PointLineDistance(x1, y1, x2, y2, pt.X, pt.Y);
            }
            return double.MaxValue;
        }

        private static double PointLineDistance(double x1, double y1, double x2, double y2, double px, double py)
        {
            x2 -= x1;
            y2 -= y1;
            px -= x1;
            py -= y1;

            double dot = px * x2 + py * y2;
            // Pythagoras: the squared projection on the segment direction is taken from the
            // squared distance to the first end, and any rounding below zero is clamped to zero.
            double projLenSq = dot * dot / (x2 * x2 + y2 * y2);
            double d2 = px * px + py * py - projLenSq;

            if (d2 < 0)
            {
                d2 = 0;
            }

            return Math.Sqrt(d2);
        }

        public Rect GetBounds()
        {
            return new Rect(Math.Min(x1, x2), Math.Min(y1, y2), Math.Abs(x2 - x1), Math.Abs(y2 - y1));
        }
        public IAlignmentFeature Scale(double scale)
        {
            return new LineFeature(X1 * scale, Y1 * scale, X2 * scale, Y2 * scale);
        }
    }
}
