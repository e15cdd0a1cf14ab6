/*
 * Builds synthetic profiles for display and debugging without hardware. MakeProfile lays out a
 * 400-point arc, starts it 120 degrees further round for each head Id, and tags it with the item's
 * head, camera and laser. DemoProfile implements IProfile with plain settable properties and
 * serves its points array through GetValidXYPoints.
 */
using System;
using System.Collections.Generic;
using JoeScan.Pinchot;

namespace ScanSystemBuilder.Extensions
{
    /// <summary>
    /// Generate fake data for visualizers
    /// </summary>
    public static class DemoData
    {
        /// <summary>
        /// Degrees per radian; dividing a degree value by it gives radians.
        /// </summary>
        const double RHO = 180.0 / Math.PI;

        /// <summary>
        /// Create a fake profile for display / debug
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static IProfile MakeProfile(this AlignableItem item)
        {
            // Centre (-3, 1) and radius 1.1 become (-3000, 1000) and 1100 after scaling; length
            // 2π/3.6 is 100 degrees, and head 2 starts at 240 degrees (about 4.19 rad).
            var profile = DemoProfile.CreateSemiCircle(-3, 1, 1.1, (120.0 * item.Head.Id) / RHO, (Math.PI * 2) / 3.6, 400);

            profile.ScanHeadID = item.Head.Id;
            profile.Laser = item.Laser;
            profile.Camera = item.Camera;
            profile.EncoderValues = new Dictionary<Encoder, long>()
            {
                { Encoder.Main, 0}
            };
            profile.LaserOnTimeUs = 500;
            profile.DataFormat = DataFormat.XYBrightnessFull;
            return profile;
        }
    }

    public class DemoProfile : IProfile
    {
        public uint ScanHeadID { get; set; }
        public Camera Camera { get; set; }
        public Laser Laser { get; set; }
        public ulong TimestampNs { get; set; }
        public IDictionary<Encoder, long> EncoderValues { get; set; }
        public ushort LaserOnTimeUs { get; set; }

        public Span<Point2D> RawPoints => Span<Point2D>.Empty;

        public uint ValidPointCount { get; set; }
        /// <summary>
        /// CreateSemiCircle replaces this 1200-element default with an array sized to its point
        /// count.
        /// </summary>
        public Point2D[] points = new Point2D[1200];

        public IEnumerable<Point2D> GetValidXYPoints() => points;

        public void GetValidXYPoints(Span<Point2D> validPoints)
        {
        }

        public DataFormat DataFormat { get; set; }
        public uint PacketsExpected { get; set; }
        public uint PacketsReceived { get; set; }
        public uint SequenceNumber { get; set; }
        public ProfileFlags Flags { get; set; }

        private DemoProfile()
        {
        }

        public static DemoProfile CreateSemiCircle(double x, double y, double radius, double startAngleRad,
            double lengthRad, int pointCount)
        {
            var p = new DemoProfile();
            p.points = new Point2D[pointCount];
            for (int i = 0; i < pointCount; i++)
            {
                // Step is lengthRad / pointCount, so the end angle is excluded: 400 points over
                // 100 degrees step 0.25 degrees and stop at start plus 99.75.
                var angle = startAngleRad + i * lengthRad / pointCount;
                p.points[i] = new Point2D(
                    (float)(x + Math.Cos(angle) * radius) * 1000,
                    (float)(y + Math.Sin(angle) * radius) * 1000
                );
            }

            return p;
        }
    }
}
