/*
 * Carries a single plot position as the data of a mouse-position event.
 */
using JoeScan.Pinchot;
using System;

namespace RalveNia.Models
{
  public class MousePositionEventArgs : EventArgs
  {
    public MousePositionEventArgs(Point2D pt)
    {
      this.Point = pt;
    }

    public Point2D Point { get; }
  }
}
