/*
 * Holds the lines and circles of an alignment fixture and scores how well profile points fit them.
 * Each added feature grows a bounding area, which is rebuilt after JSON loading and whose middle
 * serves as the aligner's pivot. The score adds an RMS distance over points near a line to an RMS
 * distance over interior points near a circle. Points that are at least the unit-dependent
 * threshold away from every feature are ignored.
 */
using JoeScan.Pinchot;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace RalveNia.AutoAlign
{
    /// <summary>
    /// Contains the valid area for alignment features.
    /// </summary>
    public class AlignmentFixture
    {
        public List<IAlignmentFeature> Features { get; set; } = new List<IAlignmentFeature>();

        public string Name { get; set; } = "Fixture";

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ScanSystemUnits Units { get; private set; } = ScanSystemUnits.Inches;

        [JsonIgnore]
        public double ErrorDistanceThreshold { get; set; } = ErrorDistanceThresholdInches;

        public const double ErrorDistanceThresholdInches = 0.5;

        public const double ErrorDistanceThresholdMillimeters = 12;

        [JsonConstructor]
        public AlignmentFixture(ScanSystemUnits units)
        {
            Units = units;
            validArea = Rect.Empty;
            // A point whose feature error is not below this threshold is left out of the score;
            // when no point is left, the score is NaN.
            ErrorDistanceThreshold = Units == ScanSystemUnits.Inches ? ErrorDistanceThresholdInches : ErrorDistanceThresholdMillimeters;
        }

        public AlignmentFixture(AlignmentFixture other, ScanSystemUnits units) : this(units)
        {
            Name = other.Name;
            double s = 1.0;
            // Features are scaled when the units differ: by 25.4 from inches to millimetres and by
            // its inverse the other way. For example, a circle of radius 2 in becomes one of 50.8
            // mm.
            if(other.Units != units)
            {
                if(other.Units == ScanSystemUnits.Inches)
                {
                    s = 25.4;
                }
                else
                {
                    s = 1.0 / 25.4;
                }
            }

            foreach(IAlignmentFeature feature in other.Features.Select(q => q.Scale(s)))
            {
                Add(feature);
            }
        }

        public void Add(IAlignmentFeature feature)
        {
            if(feature == null)
            {
                throw new ArgumentNullException("feature");
            }

            Features.Add(feature);
            if(validArea == Rect.Empty)
            {
                validArea = feature.GetBounds();
            }
            else
            {
                validArea = Rect.Union(validArea, feature.GetBounds());
            }
        }

        /// <summary>
        /// Newtonsoft calls this after deserializing. Loaded features fill the Features list
        /// without passing through Add, so without this call the area would stay empty.
        /// </summary>
        [OnDeserialized]
        public void UpdateValidArea(StreamingContext context)
        {
            validArea = Rect.Empty;
            foreach (IAlignmentFeature feature in Features)
            {
                validArea = Rect.Union(validArea, feature.GetBounds());
            }
        }

        public Point2D Center()
        {
            // With no features, the center is the default point rather than the middle of a
            // rectangle.
            return validArea == Rect.Empty ? default : validArea.Center;
        }

        private Rect validArea;

        private const int Begin = 3;
        private const int End = 3;

        public double GetError(IEnumerable<Point2D> pts)
        {
            if(pts == null)
            {
                throw new ArgumentNullException("pts");
            }

            // If either part is NaN, the sum is NaN. A fixture with no lines, or with no circles,
            // contributes 0 for that part.
            return GetLineError(pts) + GetCircleError(pts.ToArray());
        }

        private double GetLineError(IEnumerable<Point2D> pts)
        {
            double error = 0;
            int count = 0;

            IAlignmentFeature[] features = Features.Where(q => q is LineFeature).ToArray();

            if (features.Length == 0)
            {
                return 0;
            }

            foreach (Point2D pt in pts)
            {
                foreach (var feature in features)
                {
                    double dist = feature.AlignmentError(pt);

                    // Each point is charged only to the first line under the threshold, and its
                    // squared distance is added. For example, distances 0.1 and 0.3 give
                    // sqrt((0.01 + 0.09) / 2) ≈ 0.224.
                    if (dist < ErrorDistanceThreshold)
                    {
                        error += dist * dist;
                        count++;
                        break;
                    }
                }
            }

            if (count == 0)
            {
                return double.NaN;
            }

            return Math.Sqrt(error / count);
        }

        private double GetCircleError(Point2D[] pts)
        {
            double error = 0;
            int count = 0;
            int index = 0;

            if (pts == null)
            {
                throw new ArgumentNullException("pts");
            }

            // Fewer than Begin + End (six) points gives NaN.
            if (pts.Length < (Begin + End))
            {
                return double.NaN;
            }

            IAlignmentFeature[] features = Features.Where(q => q is CircleFeature).ToArray();
            if (features.Length == 0)
            {
                return 0;
            }

            // The first three and last three points are never scored. With ten points, only
            // indices 3 to 6 are checked, and only those that lie inside the valid area.
            for (int i = Begin; i < pts.Length - End; ++i)
            {
                if (IsWithinRange(pts[i].X, pts[i].Y))
                {
                    for (int j = 0; j < features.Length; j++)
                    {
                        // index is kept across points. A match breaks before advancing, so the
                        // next point tries that same circle first. A point that matches no circle
                        // walks the full cycle and leaves index where it was.
                        double dist = features[index].AlignmentError(pts[i]);

                        if (dist < ErrorDistanceThreshold)
                        {
                            error += dist * dist;
                            count++;
                            break;
                        }

                        index = (index + 1) % features.Length;
                    }
                }
            }

            if (count == 0)
            {
                return double.NaN;
            }
            else
            {
                return Math.Sqrt(error / count);
            }
        }

        private bool IsWithinRange(double x, double y)
        {
            // Contains is half-open, so points on the right or top edge of the area count as
            // outside.
            return validArea.Contains(x, y);
        }

        public static AlignmentFixture DeserializeFromJsonString(string json)
        {
            return JsonConvert.DeserializeObject<AlignmentFixture>(json);
        }

        public static AlignmentFixture DeserializeFromJsonFile(string file)
        {
            return DeserializeFromJsonString(File.ReadAllText(file));
        }
    }
}
