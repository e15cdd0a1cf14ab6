/*
 * Contract for a fixture feature: a per-point error that is compared against the fixture
 * threshold, bounds that build the fixture's valid area, and scaling for unit changes.
 */
using JoeScan.Pinchot;
using JsonSubTypes;
using Newtonsoft.Json;

namespace RalveNia.AutoAlign
{
    /// <summary>
    /// An alignment feature is a line or circle that can be used in a fixture.
    /// </summary>
    [JsonConverter(typeof(JsonSubtypes), "Type")]
    public interface IAlignmentFeature
    {
        /// <summary>
        /// The type of the feature. "CircleFeature" or "LineFeature"
        /// </summary>
        public string Type { get; }

        double AlignmentError(Point2D pt);

        Rect GetBounds();

        IAlignmentFeature Scale(double scale);
    }
}
