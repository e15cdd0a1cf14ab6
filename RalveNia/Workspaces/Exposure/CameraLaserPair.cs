/*
 * An immutable pairing of one camera and one laser, compared by value.
 */
using JoeScan.Pinchot;

namespace RalveNia.Workspaces.Exposure
{
    public record CameraLaserPair(Camera Camera, Laser Laser);
}
