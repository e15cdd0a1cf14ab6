/*
 * Holds one head's exposure limits and thresholds for saving. A new instance starts from the
 * values of a default device ScanHeadConfiguration, the copy constructor duplicates another
 * instance, and ToConfiguration maps the values back into a device configuration. The serialized
 * name DefLaserOnTimeUs maps to the device property DefaultLaserOnTimeUs in both directions.
 */
using JoeScan.Pinchot;
using Newtonsoft.Json;

namespace ScanSystemBuilder.Dto
{
    /// <summary>
    /// Exposure settings of one scan head
    /// </summary>
    [JsonObject(MemberSerialization.OptIn, Title = "Exposure")]
    public class ScanHeadConfigurationDto
    {
        [JsonProperty] public uint MinLaserOnTimeUs { get; set; }
        [JsonProperty] public uint DefLaserOnTimeUs { get; set; }
        [JsonProperty] public uint MaxLaserOnTimeUs { get; set; }
        [JsonProperty] public uint LaserDetectionThreshold { get; set; }
        [JsonProperty] public uint SaturationThreshold { get; set; }
        [JsonProperty] public uint SaturationPercentage { get; set; }

        public ScanHeadConfigurationDto()
        {
            // A throwaway default configuration supplies the starting values, so a file that omits
            // a property keeps the device default.
            var d = new ScanHeadConfiguration();
            MinLaserOnTimeUs = d.MinLaserOnTimeUs;
            DefLaserOnTimeUs = d.DefaultLaserOnTimeUs;
            MaxLaserOnTimeUs = d.MaxLaserOnTimeUs;
            LaserDetectionThreshold = d.LaserDetectionThreshold;
            SaturationThreshold = d.SaturationThreshold;
            SaturationPercentage = d.SaturationPercentage;
        }

        public ScanHeadConfigurationDto(ScanHeadConfigurationDto other)
        {
            MinLaserOnTimeUs = other.MinLaserOnTimeUs;
            DefLaserOnTimeUs = other.DefLaserOnTimeUs;
            MaxLaserOnTimeUs = other.MaxLaserOnTimeUs;
            LaserDetectionThreshold = other.LaserDetectionThreshold;
            SaturationThreshold = other.SaturationThreshold;
            SaturationPercentage = other.SaturationPercentage;
        }

        /// <summary>
        /// Builds a new device configuration on each call, so callers never share one instance.
        /// </summary>
        internal ScanHeadConfiguration ToConfiguration() => new()
        {
            MinLaserOnTimeUs = MinLaserOnTimeUs,
            DefaultLaserOnTimeUs = DefLaserOnTimeUs,
            MaxLaserOnTimeUs = MaxLaserOnTimeUs,
            LaserDetectionThreshold = LaserDetectionThreshold,
            SaturationThreshold = SaturationThreshold,
            SaturationPercentage = SaturationPercentage
        };
    }
}
