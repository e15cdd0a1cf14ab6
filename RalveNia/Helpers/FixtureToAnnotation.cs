/*
 * Converts an alignment fixture's features into OxyPlot annotations drawn in one color: circles
 * become ellipses and lines become two-point polygons.
 */
using RalveNia.AutoAlign;
using OxyPlot;
using OxyPlot.Annotations;
using System.Collections.Generic;

namespace RalveNia.Helpers
{
  public static class FixtureToAnnotation
  {
    public static IEnumerable<Annotation> ToAnnotation(this AlignmentFixture f, OxyColor color)
    {
      IList<Annotation> annotations = new List<Annotation>();

      foreach (var featureObj in f.Features)
      {
        switch (featureObj)
        {
          case CircleFeature cf:
            annotations.Add(cf.ToAnnotation(color));
            break;
          case LineFeature lf:
            annotations.Add(lf.ToAnnotation(color));
            break;
          // Features of any other type produce no annotation, so the result can be shorter than
          // Features or empty.
          default:
            break;
        }
      }

      return annotations;
    }

    public static Annotation ToAnnotation(this CircleFeature cf, OxyColor color)
    {
      // Width and height equal the diameter and are centered on the circle's center. A radius of
      // 1.5 at (2, 0) spans 0.5 to 3.5 horizontally.
      EllipseAnnotation ellipseAnnotation = new EllipseAnnotation()
      {
        X = cf.CenterX,
        Y = cf.CenterY,
        Width = (2 * cf.Radius),
        Height = (2 * cf.Radius),
        StrokeThickness = 1,
        Stroke = color,
        Fill = OxyColors.Transparent
      };

      return ellipseAnnotation;
    }

    public static Annotation ToAnnotation(this LineFeature lf, OxyColor color)
    {
      PolygonAnnotation skewLine = new PolygonAnnotation()
      {
        StrokeThickness = 1,
        LineJoin = LineJoin.Round,
        LineStyle = LineStyle.Solid,
        Stroke = color
      };
      // A polygon with only these two points draws the straight segment between the endpoints.
      skewLine.Points.Add(new DataPoint(lf.X1, lf.Y1));
      skewLine.Points.Add(new DataPoint(lf.X2, lf.Y2));

      return skewLine;
    }
  }
}
