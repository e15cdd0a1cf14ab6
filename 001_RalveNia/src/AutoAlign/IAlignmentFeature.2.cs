using JoeScan.Pinchot;
using JsonSubTypes;
using Newtonsoft.Json;

namespace RalveNia.AutoAlign
{
    [JsonConverter(typeof(JsonSubtypes), "Type")]
    public interface IAlignmentFeature
    {
        public string Type { get; }

        public double AlignmentError(Point2D pt);

        public Rect GetBounds();

        /// <summary>
        /// Returns a shallow <see cref="IAlignmentFeature"/> scaled
        /// by the given <paramref name="scale"/> factor.
        /// </summary>
        public IAlignmentFeature Scale(double scale);

    }
}
