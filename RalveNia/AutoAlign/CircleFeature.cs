/*
 * A circle feature of a fixture. It scores points by signed radial distance and can report
 * whole-number bounds and a scaled copy.
 */
using JoeScan.Pinchot;
using RalveNia.Helpers;
using System;

namespace RalveNia.AutoAlign
{
    public class CircleFeature: IAlignmentFeature
    {
        public string Type { get => "CircleFeature"; }

        public double CenterX { get; set; }

        public double CenterY { get; set; }

        public double Radius { get; set; }

        /// <summary>
        /// Default constructor for CircleFeature. 
        /// </summary>
        /// <param name="centerX"></param>
        /// <param name="centerY"></param>
        /// <param name="radius"></param>
        public CircleFeature(double centerX, double centerY, double radius)
        {
            CenterX = centerX;
            CenterY = centerY;
            Radius = radius;
        }

        /// <summary>
        /// Required parameterless constructor to avoid exception when deserializing.
        /// </summary>
        public CircleFeature() { }

        /// <summary>
        /// The distance from the point to the center, less Radius: positive outside, zero on the
        /// circle, negative inside. For example, center (0, 0), radius 2 and point (3, 4) give 3.
        /// </summary>
        public double AlignmentError(Point2D pt) => pt.Distance( CenterX, CenterY) - Radius;

        public Rect GetBounds()
        {
            // The edges snap to whole numbers. For example, center (10, 20) and radius 2.5 give x
            // 7, y 17, and width and height 5.
            return new Rect((int) Math.Floor(CenterX - Radius), (int)Math.Floor(CenterY - Radius), (int)Math.Ceiling(2 * Radius), (int)Math.Ceiling(2 * Radius));
        }

        public IAlignmentFeature Scale(double scale)
        {
            return new CircleFeature(CenterX * scale, CenterY * scale, Radius * scale);
        }
    }
}
