/*
 * Adds the Euclidean distance from a profile point to a given point.
 */
using System;
using JoeScan.Pinchot;

namespace RalveNia.Helpers
{
  public static class Point2DExtensions
  {
    public static double Distance(this Point2D point, double x, double y)
    {
      return Math.Sqrt((point.X - x) * (point.X - x) + (point.Y - y) * (point.Y - y));
    }
  }
}
