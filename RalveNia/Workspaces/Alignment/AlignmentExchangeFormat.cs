/*
 * Carries one alignment (head id, camera, laser, shift X, shift Y and roll) as JSON through
 * Newtonsoft.Json in both directions.
 */
using JoeScan.Pinchot;
using Newtonsoft.Json;

namespace RalveNia.Workspaces.Alignment;

/// <summary>
/// Exchange format with ZeroMQ messages from ConfigApp
/// </summary>
public class AlignmentExchangeFormat
{
    public uint Head { get; set; }
    public Camera Camera { get; set; }
    public Laser Laser { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public double Roll { get; set; }

    /// <summary>
    /// Json.NET builds instances through this constructor, matching JSON property names to the
    /// parameter names.
    /// </summary>
    public AlignmentExchangeFormat(uint head, Camera camera, Laser laser, double x, double y, double roll)
    {
        Head = head;
        Camera = camera;
        Laser = laser;
        X = x;
        Y = y;
        Roll = roll;
    }

    public string ToJson()
    {
        return JsonConvert.SerializeObject(this);
    }

    public static AlignmentExchangeFormat FromJson(string json)
    {
        return JsonConvert.DeserializeObject<AlignmentExchangeFormat>(json);
    }
}
