// Stand-in for the scan-head tools (JoeScan.Tooling): discovery of the heads simulated in PINCHOT_SIMULATED_HEADS
using System.Text.Json;
using JoeScan.Pinchot;

namespace JoeScan.Tooling;

public class JSDeviceInfo
{
    public string SerialNumber { get; init; }
    public ProductType Product { get; init; }
}

public static class Discovery
{
    public static IEnumerable<JSDeviceInfo> Discover()
    {
        // Lists serial-numbered JSON files in the simulated-heads folder instead of searching the
        // network.
        var folder = ScanHead.Folder;
        if (!Directory.Exists(folder)) return [];
        return Directory.GetFiles(folder, "*.json").Where(f => uint.TryParse(Path.GetFileNameWithoutExtension(f), out _)).Select(f =>
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(f));
            return new JSDeviceInfo
            {
                SerialNumber = Path.GetFileNameWithoutExtension(f),
                Product = Enum.Parse<ProductType>(doc.RootElement.GetProperty("ProductType").GetString())
            };
        }).ToList();
    }
}
