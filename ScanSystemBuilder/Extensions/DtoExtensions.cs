using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ScanSystemBuilder.Dto;

namespace ScanSystemBuilder.Extensions
{
    public static class DtoExtensions
    {
        /// <summary>
        /// Serialize scan system to JSON
        /// </summary>
        /// <param name="scanSystem"></param>
        /// <returns>JSOn that can be deserialized back into a <see cref="ScanSystemDto"/></returns>
        public static string SerializeToString(this ScanSystemDto scanSystem) =>
            JsonConvert.SerializeObject(scanSystem,
                new JsonSerializerSettings
                {
                    Formatting = Formatting.Indented,
                    NullValueHandling = NullValueHandling.Ignore,
                    Converters = new List<JsonConverter> { new StringEnumConverter() }
                });
        
        /// <summary>
        /// JSOn to <see cref="ScanSystemDto"/>
        /// </summary>
        /// <param name="json"></param>
        /// <returns><see cref="ScanSystemDto"/> liek the one that was serialized</returns>
        public static ScanSystemDto DeserializeFromString(string json) =>
            JsonConvert.DeserializeObject<ScanSystemDto>(json);

    }
}
