/*
 * Holds one element's masked rectangles in camera pixels. Only MaskRects is serialized, and
 * SetRects swaps the whole list and announces it. RasterizeTo writes the rectangles into a device
 * mask, and equality compares the rectangle lists.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using JoeScan.Pinchot;
using Newtonsoft.Json;

namespace ScanSystemBuilder.Dto
{
    /// <summary>
    /// Masked sensor rectangles of one camera/laser element
    /// </summary>
    [JsonObject(MemberSerialization.OptIn, Title = "Mask")]
    public class ExclusionMaskDto : INotifyPropertyChanged
    {
        /// <summary>
        /// Replace makes a loaded list replace the initial empty one instead of being appended to
        /// it.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<MaskRect> MaskRects { get; private set; } = new();

        public bool IsEmpty => MaskRects.Count == 0;

        public ExclusionMaskDto()
        {
        }

        public ExclusionMaskDto(ExclusionMaskDto other)
        {
            // The copy gets its own list, so later SetRects calls on either object leave the other
            // unchanged.
            MaskRects = other.MaskRects.ToList();
        }

        public void SetRects(IEnumerable<MaskRect> rects)
        {
            MaskRects = rects.ToList();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MaskRects)));
        }

        /// <summary>
        /// Marks the masked pixels in a head's exclusion mask
        /// </summary>
        public void RasterizeTo(ExclusionMask mask)
        {
            foreach (var r in MaskRects)
            {
                // Each rectangle is written in list order; overlapping rectangles simply mark the
                // same pixels again.
                mask.SetRect(r.Left, r.Top, r.Width, r.Height);
            }
        }

        /// <summary>
        /// Order matters: the same rectangles in a different order compare unequal. The records
        /// themselves compare by value.
        /// </summary>
        public override bool Equals(object obj) => obj is ExclusionMaskDto other && MaskRects.SequenceEqual(other.MaskRects);

        /// <summary>
        /// Equal masks always have equal counts, so this hash stays consistent with Equals.
        /// </summary>
        public override int GetHashCode() => MaskRects.Count;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
