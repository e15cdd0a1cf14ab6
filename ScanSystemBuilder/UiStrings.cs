/*
 * Display strings for units, cameras and lasers come from their Description attribute through
 * GetDescription. UiAbbrev shortens Camera.CameraA to "A" and any other camera to "B", and gives a
 * laser as its numeric enum value.
 */
using JoeScan.Pinchot;

namespace ScanSystemBuilder
{
    /// <summary>
    /// Display strings for views to use
    /// </summary>
    public static class UiStrings
    {
        public static string UiString(this ScanSystemUnits units)
        {
            return units.GetDescription();
        }

        public static string UiString(this Camera cam)
        {
            return cam.GetDescription();
        }

        public static string UiString(this Laser laser)
        {
            return laser.GetDescription();
        }

        public static string UiAbbrev(this Camera cam)
        {
            return cam == Camera.CameraA ? "A" : "B";
        }

        public static string UiAbbrev(this Laser laser)
        {
            return ((int)laser).ToString();
        }
    }
}
